/*
 * Ordinary is a shield element loaded from the ordinaries dictionary.
 */
namespace Stronghold.ShieldClient
{
	public class Ordinary : ShieldElement
	{
		public Ordinary(int i)
			: base(i)
		{
			sourceElements = SVG_Source.OrdinariesDictionary;
			load(categories.ordinary);
		}
	}
}
