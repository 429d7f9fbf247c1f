/*
 * Reads the JSON file at constants.JSON_path on first access to Instance and parses its fields,
 * ordinaries, subordinaries and charges sections into number-to-name dictionaries. getStringByID
 * then finds a name by category and number. All later lookups share the one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Stronghold.ShieldClient
{
    public class ShieldEnum
    {
        string JSONstring;
        public IDictionary<int, string> Fields;
        public IDictionary<int, string> Ordinaries;
        public IDictionary<int, string> Subordinaries;
        public IDictionary<int, string> Charges;

        private static ShieldEnum instance;

        public string getStringByID(categories category, int numericID)
        {
            // This value is returned when the number is missing or the category matches no case.
            string result = "blank";
            switch (category)
            {
                case categories.field:
                    if (Fields.ContainsKey(numericID))
                    {
                        result = Fields[numericID];
                    }
                    break;
                case categories.ordinary:
                    if (Ordinaries.ContainsKey(numericID))
                    {
                        result = Ordinaries[numericID];
                    }
                    break;
                case categories.subordinary:
                    if (Subordinaries.ContainsKey(numericID))
                    {
                        result = Subordinaries[numericID];
                    }
                    break;
                case categories.charge:
                    if (Charges.ContainsKey(numericID))
                    {
                        result = Charges[numericID];
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// The constructor is private, so an instance comes only through Instance; a missing file
        /// or a badly formed section raises its exception on that first access.
        /// </summary>
        private ShieldEnum()
        {
            this.JSONstring = File.ReadAllText(constants.JSON_path);
            Fields = new Dictionary<int, string>();
            Ordinaries = new Dictionary<int, string>();
            Subordinaries = new Dictionary<int, string>();
            Charges = new Dictionary<int, string>();

            buildDictionary(Fields, this.JSONstring, "fields");
            buildDictionary(Ordinaries, this.JSONstring, "ordinaries");
            buildDictionary(Subordinaries, this.JSONstring, "subordinaries");
            buildDictionary(Charges, this.JSONstring, "charges");
        }

        // simple parser for flat JSON name-to-number sections
        private void buildDictionary(IDictionary<int, string> dict, string data, string type)
        {
            int start = data.IndexOf(type);
            // Skips the section name plus its closing quote, colon and opening brace (3
            // characters) and reads up to the next closing brace, so "fields":{"a":1,"b":2} yields
            // "a":1,"b":2; whitespace between these characters would shift the cut.
            string heraldryData = data.Substring(start + type.Length + 3, data.IndexOf('}',start) - start - type.Length - 3);
            string[] splitString = heraldryData.Split(",".ToCharArray());
            foreach (string item in splitString)
            {
                // Each pair splits at the colon into name and number; Int32.Parse allows
                // whitespace around the number, but the name is trimmed of quotes only.
                string[] splitItem = item.Split(":".ToCharArray());
                // The numbers become keys, so a repeated number makes Add throw; an empty section
                // gives one item with no colon, and then splitItem[1] throws.
                dict.Add(Int32.Parse(splitItem[1]), splitItem[0].Trim("\"".ToCharArray()));
            }
        }

        public static ShieldEnum Instance
        {
            get
            {
                // The instance is made on first access, and later calls reuse it without reading
                // the file again.
                if (instance == null)
                {
                    instance = new ShieldEnum();
                }
                return instance;
            }
        }
    }
}
