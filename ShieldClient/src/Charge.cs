/*
 * Charge is a shield element loaded from the charge dictionary, with position, scale and rotation.
 */
namespace Stronghold.ShieldClient
{
	public class Charge : ShieldElement
	{
		public float scale;
		public float rotation;
		public int x;
		public int y;
		public Charge(int i) : base(i)
		{
			sourceElements = SVG_Source.ChargesDictionary;
			load(categories.charge);
		}
	}
}
