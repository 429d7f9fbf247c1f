/*
 * Lazily builds, once, four lookup tables of SVG fragments for fields, ordinaries, subordinaries
 * and charges. The XML text for each comes from constants. Shield elements read these tables
 * through the static dictionary properties, and the first such read triggers construction. Each
 * table maps an element id to the UTF-8 bytes of its SVG group. After indexing, the parsed
 * documents and the constants' source text are discarded, so the tables are all that remain.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace Stronghold.ShieldClient
{
	/// <summary>
	/// Singleton class for shared data
	/// </summary>
	public class SVG_Source
	{
		XmlDocument fields = null;
		XmlDocument ordinaries = null;
		XmlDocument subordinaries = null;
		XmlDocument charges = null;

		Dictionary<string, byte[]> chargesDictionary= null;
		Dictionary<string, byte[]> subordinariesDictionary = null;
		Dictionary<string, byte[]> ordinariesDictionary = null;
		Dictionary<string, byte[]> fieldsDictionary = null;

		/// <summary>
		/// Each of these properties goes through Instance, so reading any of them first builds the
		/// shared tables.
		/// </summary>
		public static Dictionary<String, Byte[]> FieldsDictionary { get { return SVG_Source.Instance.fieldsDictionary; } }
		public static Dictionary<String, Byte[]> OrdinariesDictionary { get { return SVG_Source.Instance.ordinariesDictionary; } }
		public static Dictionary<String, Byte[]> ChargesDictionary { get { return SVG_Source.Instance.chargesDictionary; } }
		public static Dictionary<String, Byte[]> SubordinariesDictionary { get { return SVG_Source.Instance.subordinariesDictionary; } }

		private SVG_Source()
		{
			fields = new XmlDocument();
			ordinaries = new XmlDocument();
			subordinaries = new XmlDocument();
			charges = new XmlDocument();

			fields.LoadXml(constants.fieldsText);
			ordinaries.LoadXml(constants.ordinariesText);
			subordinaries.LoadXml(constants.subordinariesText);
			charges.LoadXml(constants.chargesText);

			fieldsDictionary = new Dictionary<string, byte[]>();
			ordinariesDictionary = new Dictionary<string, byte[]>();
			chargesDictionary = new Dictionary<string, byte[]>();
			subordinariesDictionary = new Dictionary<string, byte[]>();
			
			// GetElementsByTagName returns nested g elements too, so an inner group gets its own
			// entry and also stays inside its parent's bytes. Keys are trimmed and lowercased, and
			// groups without an id are skipped. If two ids are equal after that, Add throws, the
			// constructor fails and instance stays null.
			foreach (XmlNode node in fields.GetElementsByTagName("g"))
			{
				if ((node.Attributes != null) && (node.Attributes["id"] != null ))
				{
					fieldsDictionary.Add(node.Attributes["id"].Value.Trim().ToLowerInvariant(), Encoding.UTF8.GetBytes(node.OuterXml));
				}
			}
			
			foreach (XmlNode node in ordinaries.GetElementsByTagName("g"))
			{
				if ((node.Attributes != null) && (node.Attributes["id"] != null ))
				{
					ordinariesDictionary.Add(node.Attributes["id"].Value.Trim().ToLowerInvariant(), Encoding.UTF8.GetBytes(node.OuterXml));
				}
			}

			foreach (XmlNode node in subordinaries.GetElementsByTagName("g"))
			{
				if ((node.Attributes != null) && (node.Attributes["id"] != null ))
				{
					subordinariesDictionary.Add(node.Attributes["id"].Value.Trim().ToLowerInvariant(), Encoding.UTF8.GetBytes(node.OuterXml));
				}
			}

			foreach (XmlNode node in charges.GetElementsByTagName("g"))
			{
				if ((node.Attributes != null) && (node.Attributes["id"] != null ))
				{
					chargesDictionary.Add(node.Attributes["id"].Value.Trim().ToLowerInvariant(), Encoding.UTF8.GetBytes(node.OuterXml));
				}
			}
			
			// After this point the source text in constants is null, so the dictionaries are the
			// only copy of the SVG data.
			fields = null;
			ordinaries = null;
			subordinaries = null;
			charges = null;
			constants.fieldsText = null;
			constants.ordinariesText = null;
			constants.subordinariesText = null;
			constants.chargesText = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}


		#region Singleton stuff

		/// <summary>
		/// The constructor nulls these documents, so these four properties return null once
		/// Instance exists.
		/// </summary>
		public static XmlDocument Fields { get { return Instance.fields; } }

		public static XmlDocument Ordinaries { get { return Instance.ordinaries; } }

		public static XmlDocument Subordinaries { get { return Instance.subordinaries; } }

		public static XmlDocument Charges { get { return Instance.charges; } }

		private static SVG_Source instance;

		public static SVG_Source Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SVG_Source();
				}
				return instance;
			}
		}
		#endregion

	}
}
