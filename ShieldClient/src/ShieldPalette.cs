/*
 * Maps palette indexes to colour strings, and colour strings back to indexes.
 */
namespace Stronghold.ShieldClient
{
	public class ShieldPalette
	{
		/// <summary>
		/// The match is exact and case-sensitive against both arrays. "rgb(0,0,0)" returns 1, but
		/// "rgb(0, 0, 0)" or any unknown string returns 0, the same as white.
		/// </summary>
		public static int getPaletteIdFromString(string s)
		{
			for (int i = 0; i < hash.Length; i++)
			{
				if ((hash[i] == s) || (rgb[i] == s))
				{
					return i;
				}
			}

			return 0; // default
		}

		/// <summary>
		/// These are the hex forms of the palette. Shield.parse uses this array to bound-check and
		/// apply the base colour index.
		/// </summary>
		public static string[] hash = new string[]{"#FFFFFF","#000000","#9a6600","#cc9900","#ffd800","#feff99","#ffdb9d","#ffcc66","#ff9a32","#ff0c00",
											        "#db1208","#9a0000","#d22642","#ed2b54","#003399","#005aff","#0099ff","#b5e2ff","#dffeff","#feccff",
											        "#ccccff","#9a99ff","#6766cc","#9999cd","#e800bf","#7b00c1","#481167","#006600","#20a900","#67cb33",
											        "#9afe66","#cdffcc","#cccccc","#666666","#A98E79","#422A00","#403F4C"};

		/// <summary>
		/// Both arrays hold 37 entries, and the same index gives the same colour in either form.
		/// </summary>
		public static string[] rgb = new string[]{"rgb(255,255,255)","rgb(0,0,0)","rgb(154,102,0)","rgb(204,153,0)","rgb(255,216,0)","rgb(254,255,153)",
													"rgb(255,219,157)","rgb(255,204,102)","rgb(255,154,50)","rgb(255,12,0)","rgb(219,18,8)","rgb(154,0,0)",
													"rgb(210,38,66)","rgb(237,43,84)","rgb(0,51,153)","rgb(0,90,255)","rgb(0,153,255)","rgb(181,226,255)",
													"rgb(223,254,255)","rgb(254,204,255)","rgb(204,204,255)","rgb(154,153,255)","rgb(103,102,204)","rgb(153,153,205)",
													"rgb(232,0,191)","rgb(123,0,193)","rgb(72,17,103)","rgb(0,102,0)","rgb(32,169,0)","rgb(103,203,51)",
													"rgb(154,254,102)","rgb(205,255,204)","rgb(204,204,204)","rgb(102,102,102)","rgb(169,142,121)","rgb(66,42,0)","rgb(64,63,76)"};
	}
}
