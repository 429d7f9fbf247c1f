/*
 * Builds SVG markup for one shield element. An element starts with a numeric id, load turns that
 * id into a name through the ShieldEnum singleton, and a subclass sets sourceElements before
 * buildDocument runs. buildDocument picks the source whose key matches the name, parses it, gives
 * the root and its direct children unique ids, sets fill colours from the palette in order, and
 * adds a transform, which for a Charge carries position, scale and rotation. ToString returns the
 * same markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;

namespace Stronghold.ShieldClient
{

    public class ShieldElement
    {
        public const bool USE_XMLDOCUMENT = false;
        public const bool CACHE_TEXT = false;

        /// <summary>
        /// Palette indices used in order on the children that have a fill attribute.
        /// </summary>
        public int[] colours;

        // numeric ID number this element reports
        public int id;

        // name string derived from ShieldEnum
        public string name;

        // XMLDocument of element source SVG file
        public XmlDocument sourceDocument;

        // contents of element SVG files, keyed by element name
        public Dictionary<string, byte[]> sourceElements;

        public string XmlString;
        /// <summary>
        /// Invariant number format, set the first time a Charge is built, so scale and rotation
        /// always print with a dot as the decimal separator.
        /// </summary>
        private static NumberFormatInfo nfi;

        public ShieldElement(int i)
        {
            this.id = i;
        }

        // fills this element's fields with values from the ShieldEnum singleton
        public void load(categories category)
        {
            this.name = ShieldEnum.Instance.getStringByID(category, id);
        }

        // returns SVG "latent" representation of this element as a string
        public virtual string buildDocument()
        {
            XmlNode sourceElement = null;
            XmlDocument doc;
            // Keys and name are both trimmed and lower-cased, so " Cross " matches "cross"; the
            // first match wins, and when nothing matches, sourceElement stays null.
            foreach (string s in sourceElements.Keys)
            {
                if (s.Trim().ToLowerInvariant() == name.Trim().ToLowerInvariant())
                {
                    doc = new XmlDocument();
                    // A null resolver stops the parser from loading external resources named in
                    // the source.
                    doc.XmlResolver = null;
                    doc.LoadXml(Encoding.UTF8.GetString(sourceElements[s]));
                    sourceElement = doc.DocumentElement;
                    break;
                }
            }
            // A fresh GUID is added to the root id and to each direct child id, so the same source
            // can appear several times in one document without id clashes; the root is expected to
            // have an id.
            if (sourceElement != null)
            {
                (sourceElement as XmlElement).SetAttribute("id", sourceElement.Attributes["id"].Value + "_" + Guid.NewGuid().ToString());
                foreach (XmlNode child in sourceElement.ChildNodes)
                {
                    if (child.Attributes != null && child.Attributes["id"] != null)
                    {
                        (child as XmlElement).SetAttribute("id", child.Attributes["id"].Value + "_" + Guid.NewGuid().ToString());
                    }
                }
            }

            // The counter rises for every filled child, so with colours {3,7} and three filled
            // children the first two get rgb[3] and rgb[7] and the third keeps its own fill.
            int colourIndex = 0;
            if (sourceElement != null)
            {
                foreach (XmlNode child in sourceElement.ChildNodes)
                {
                    if (child.Attributes != null && child.Attributes["fill"] != null)
                    {
                        if (colourIndex < colours.Length)
                        {
                            child.Attributes["fill"].Value = ShieldPalette.rgb[colours[colourIndex]];
                        }
                        colourIndex++;
                    }
                }
                // since we want to draw FROM 400,400, we need to reduce the size of our scaled-up elements for
                // them to fit.
                XmlElement el = (XmlElement)sourceElement;
                el.SetAttribute("transform", "scale(0.5,0.5)");
                
                // This is an exact type check, so only Charge itself gets this transform and
                // classes derived from it do not.
                if (GetType() == typeof(Charge))
                {
                    if (nfi == null)
                    {
                     nfi = CultureInfo.InvariantCulture.NumberFormat;                   
                    }

                    if (el != null && el.HasAttributes)
                     {
                        Charge charge = (Charge)this;
                        // For x=10, y=20, scale=-0.5, rotation=90 this gives matrix(1,0,0,1,10,20)
                        // scale(-0.5 0.5) rotate(90 398 439); the absolute vertical factor means a
                        // negative scale mirrors only horizontally.
                        el.SetAttribute("transform", "matrix(1,0,0,1," + charge.x.ToString() + "," + charge.y.ToString() + ") scale("+ charge.scale.ToString(nfi) +" " + Math.Abs(charge.scale).ToString(nfi) +") rotate("+charge.rotation.ToString(nfi) + " 398 439)");


                    }
                }            
                var output = new StringBuilder();
                var writer = XmlWriter.Create(output);

                sourceElement.WriteTo(writer);
                // The writer is flushed and closed before the builder is read, so the text is
                // complete.
                writer.Flush();
                writer.Close();
                string temp = output.ToString();
                // Writing to a StringBuilder adds a utf-16 declaration, and removing it leaves a
                // bare fragment that can go inside a larger SVG.
                temp = temp.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                return temp;
            }
            // When no source matches, an empty group is stored in XmlString and returned.
            return XmlString = "<g></g>";
        }

        public override string ToString()
        {
            // Each call builds the markup again, so every call gives new GUID ids.
            return buildDocument();
        }

    }
}
