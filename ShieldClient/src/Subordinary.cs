/*
 * Subordinary is a shield element loaded from the subordinaries dictionary.
 */
namespace Stronghold.ShieldClient
{
	public class Subordinary : ShieldElement
	{
		public Subordinary(int i)
			: base(i)
		{
			sourceElements = SVG_Source.SubordinariesDictionary;
			load(categories.subordinary);
		}
	}
}
