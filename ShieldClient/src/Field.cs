/*
 * Sets up a field element using field SVG sources and its field-category name.
 */
namespace Stronghold.ShieldClient
{
    public class Field : ShieldElement
    {
        public Field(int i): base(i)
        {
            sourceElements = SVG_Source.FieldsDictionary;
            load(categories.field);
        }
    }
}
