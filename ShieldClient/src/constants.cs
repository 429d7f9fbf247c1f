using System.IO;

namespace Stronghold.ShieldClient
{
	/// <summary>
	/// Shared texts and settings. The heraldic art is missing, so the SVG sources are blank
	/// placeholders: each named element is a g in an 800 by 880 space that ShieldElement scales by
	/// 0.5 into the 400 by 440 shield.
	/// </summary>
	public static class constants
	{
		/// <summary>
		/// Address prefixes of the shield file server, set by the caller; the world id or the md5
		/// and ".bin" are appended. The URLX_ ones are used when ShieldFactory.HTTP_only is set.
		/// </summary>
		public static string URL_worldbin = "";
		public static string URLX_worldbin = "";
		public static string URL_bin = "";
		public static string URLX_bin = "";

		/// <summary>
		/// The element names and numbers that ShieldEnum reads, shipped beside the assembly.
		/// </summary>
		public static string JSON_path = Path.Combine(Path.GetDirectoryName(typeof(constants).Assembly.Location), "shields.json");

		private const string SVG_OPEN = "<svg xmlns=\"http://www.w3.org/2000/svg\">";
		private const string SHIELD_PATH = "M20,20 H380 V240 Q380,420 200,420 Q20,420 20,240 Z";

		public static string fieldsText = SVG_OPEN +
			"<g id=\"blank\"></g>" +
			"<g id=\"plain\"><rect x=\"0\" y=\"0\" width=\"800\" height=\"880\" fill=\"#ffffff\"/></g>" +
			"<g id=\"perpale\"><rect x=\"0\" y=\"0\" width=\"400\" height=\"880\" fill=\"#ffffff\"/><rect x=\"400\" y=\"0\" width=\"400\" height=\"880\" fill=\"#000000\"/></g>" +
			SVG_TAG_CLOSE;
		public static string ordinariesText = SVG_OPEN +
			"<g id=\"blank\"></g>" +
			"<g id=\"pale\"><rect x=\"320\" y=\"0\" width=\"160\" height=\"880\" fill=\"#ffffff\"/></g>" +
			"<g id=\"fess\"><rect x=\"0\" y=\"320\" width=\"800\" height=\"160\" fill=\"#ffffff\"/></g>" +
			SVG_TAG_CLOSE;
		public static string subordinariesText = SVG_OPEN +
			"<g id=\"blank\"></g>" +
			"<g id=\"canton\"><rect x=\"40\" y=\"40\" width=\"240\" height=\"240\" fill=\"#ffffff\"/></g>" +
			SVG_TAG_CLOSE;
		public static string chargesText = SVG_OPEN +
			"<g id=\"blank\"></g>" +
			"<g id=\"roundel\"><circle cx=\"398\" cy=\"439\" r=\"100\" fill=\"#ffffff\"/></g>" +
			"<g id=\"lozenge\"><path d=\"M398,319 L478,439 L398,559 L318,439 Z\" fill=\"#ffffff\"/></g>" +
			SVG_TAG_CLOSE;

		/// <summary>
		/// The shield's ground, drawn first; Shield.parse may replace its #000000.
		/// </summary>
		public const string BASE_SVG = "<path d=\"" + SHIELD_PATH + "\" fill=\"#000000\"/>";

		/// <summary>
		/// Drawn last over the area outside the shield, in the colour that Shield.Render keys out.
		/// </summary>
		public const string MASK_SVG = "<path d=\"M0,0 H400 V440 H0 Z " + SHIELD_PATH + "\" fill=\"#ff00ff\" fill-rule=\"evenodd\"/>";

		public const string SVG_TAG_BIG = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"440\" viewBox=\"0 0 400 440\">";
		public const string SVG_TAG_CLOSE = "</svg>";

		public static string GetEmptyShield()
		{
			return SVG_TAG_BIG + BASE_SVG + SVG_TAG_CLOSE;
		}
	}
}
