/*
 * The element kinds passed to load by each shield element constructor.
 */
namespace Stronghold.ShieldClient
{
	public enum categories
	{
		field,
		ordinary,
		subordinary,
		charge
	}
}
