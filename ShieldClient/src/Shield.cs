/*
 * Turns a shield description into an SVG string and then into a bitmap. A shield comes either from
 * a binary record or from a ready SVG string. For a binary record, parse decodes it into field,
 * ordinary, subordinary and charge elements and wraps their text between constant base and mask
 * fragments. The Render overloads load that text as XML, open it with the Svg library, add a scale
 * transform, set the target size and draw. The four-int overload also makes some pixels
 * transparent, and it returns RenderDummyShield's result on any exception.
 */
using System;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace Stronghold.ShieldClient
{
	public class Shield
	{
		private string xmlSource = "";
		public Svg.SvgDocument Document;
		public XmlDocument XML;
		public Bitmap Bitmap;
		/// <summary>
		/// When this is non-null, parse builds the SVG from it; otherwise xmlSource is used.
		/// </summary>
		private byte[] BISON;

		public static Svg.SvgDocument DummyDocument;
		public static XmlDocument DummyXML;

		public Shield(byte[] data)
		{
			BISON = data;
		}

		public Shield(string xmlString)
		{
			xmlSource = xmlString;
		}


		private StringBuilder parse()
		{
			// The record is read as follows. Bytes 0-3 are skipped. Then come one byte each for
			// the field, ordinary and subordinary ids, one byte for the charge count, and a flag
			// byte where 255 means every charge also carries a rotation. Next come the charges,
			// then a count-prefixed list of colour bytes for each of field, ordinary and
			// subordinary, and finally an optional base colour index.
			int cursor = 4;
			bool extended = false;
			Field field = new Field(BISON[cursor++]);
			Ordinary ordinary = new Ordinary(BISON[cursor++]);
			Subordinary subordinary = new Subordinary(BISON[cursor++]);
			Charge[] charges = new Charge[BISON[cursor++]];
			if (BISON[cursor++] == 255) extended = true;

			for (int i = 0; i < charges.Length; i++)
			{
				charges[i] = new Charge(BISON[cursor]);
				charges[i].x = BitConverter.ToInt16(BISON, cursor + 1);
				charges[i].y = BitConverter.ToInt16(BISON, cursor + 3);

				int pWr = BitConverter.ToInt16(BISON, cursor + 5);
				int mantisa = BitConverter.ToInt16(BISON, cursor + 7);
				// The scale is the mantissa times ten to the power; for example, power -2 and
				// mantissa 150 give 1.5. BitConverter reads both values in the machine's byte
				// order.
				charges[i].scale = (float)(mantisa * Math.Pow(10, pWr));
				charges[i].colours = new int[BISON[cursor + 9]];
				for (int j = 0; j < charges[i].colours.Length; j++)
				{
				    charges[i].colours[j] = BISON[cursor + 10 + j];
				}
				if (extended)
				{
					int rot_pWr = BitConverter.ToInt16(BISON, cursor + 10 + charges[i].colours.Length);
					int rot_mantisa = BitConverter.ToInt16(BISON, cursor + 10 + charges[i].colours.Length + 2);
					charges[i].rotation = (float)(rot_mantisa * Math.Pow(10, rot_pWr));

					// Each charge takes 10 bytes plus its colours, plus 4 more for rotation. With
					// 3 colours that is 13 bytes, or 17 when extended.
					cursor += 10 + charges[i].colours.Length + 4;
				}else
				{
					cursor += 10 + charges[i].colours.Length;
				}
			}
			
			field.colours = new int[BISON[cursor++]];
			for (int i = 0; i < field.colours.Length; i++)
			{
			    field.colours[i] = BISON[cursor++];
			}
			
			ordinary.colours = new int[BISON[cursor++]];
			for (int i = 0; i < ordinary.colours.Length; i++)
			{
			    ordinary.colours[i] = BISON[cursor++];
			}
			
			subordinary.colours = new int[BISON[cursor++]];
			for (int i = 0; i < subordinary.colours.Length; i++)
			{
			    subordinary.colours[i] = BISON[cursor++];
			}

			string baseSvg = constants.BASE_SVG;
			// The trailing byte is optional. When it is present and indexes the palette, each
			// "#000000" in the base SVG takes that palette colour.
			if (cursor < BISON.Length)
			{
				int baseColour_index = BISON[cursor];
				if (baseColour_index < ShieldPalette.hash.Length)
				{
					baseSvg = baseSvg.Replace("#000000", ShieldPalette.hash[baseColour_index]);
				}
			}

			StringBuilder result = new StringBuilder();

			// Parts are appended in this order, so later ones are painted over earlier ones.
			// Charges whose scale is zero are left out.
			result.Append(constants.SVG_TAG_BIG);
			result.Append(baseSvg);
			result.Append(field.ToString());
			result.Append(ordinary.ToString());
			result.Append(subordinary.ToString());

			for (int j = 0; j < charges.Length; j++)
			{
			    if (Math.Abs(charges[j].scale) > 0)
			        result.Append(charges[j].ToString());
			}

			result.Append(constants.MASK_SVG);
			result.Append(constants.SVG_TAG_CLOSE);

			field = null;
			ordinary = null;
			subordinary = null;
			charges = null;

			return result;
		}

		public override string ToString()
		{
			return parse().ToString();
		}

		public Bitmap Render(float scaleX, float scaleY, float multX, float multY)
		{
			// Once Bitmap is set, later calls return it unchanged and ignore their arguments.
			if (Bitmap == null)
			{
				if (XML == null)
				{
					XML = new XmlDocument();
					XML.LoadXml(BISON != null ? parse().ToString() : xmlSource);
				}

				Document = Svg.SvgDocument.Open(XML);
				Document.Transforms = new Svg.Transforms.SvgTransformCollection();
				Document.Transforms.Add(new Svg.Transforms.SvgScale(scaleX, scaleY));
				Document.Width = new Svg.SvgUnit(Document.Width.Type, Document.Width * multX);
				Document.Height = new Svg.SvgUnit(Document.Height.Type, Document.Height * multY);

				Bitmap = Document.Draw();
			}
			return Bitmap;
		}

		/// <summary>
		/// Integer arguments pick the four-int overload, so both scales are 1.
		/// </summary>
		public Bitmap Render(int width, int height)
		{
			return Render(width, height, width, height);
		}
		public string getString()
		{
			return parse().ToString();
		}


		public Bitmap Render(int width, int height, int bmapWidth, int bmpHeight)
		{
			try
			{
				if (XML == null)
				{
					XML = new XmlDocument();
					if (BISON != null)
					{
						XML.LoadXml(parse().ToString());
					}else
					if (xmlSource.Length > 0)
					{
						XML.LoadXml(xmlSource);
					}
				}

				Document = Svg.SvgDocument.Open(XML);
				Document.Transforms = new Svg.Transforms.SvgTransformCollection();
				float scaleX = (float)width / bmapWidth;
				float scaleY = (float)height / bmpHeight;


				Document.Transforms.Add(new Svg.Transforms.SvgScale(scaleX, scaleY));
				Document.Width = new Svg.SvgUnit(Document.Width.Type, bmapWidth);
				Document.Height = new Svg.SvgUnit(Document.Height.Type, bmpHeight);

				Bitmap bmp = Document.Draw();

				Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
				System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);

				IntPtr Scan0 = bmpData.Scan0;
				// This assumes four bytes per pixel with no row padding.
				int size = bmp.Width * bmp.Height * 4;


				byte[] rgbValues = new byte[size];
				Marshal.Copy(Scan0, rgbValues, 0, size);

				for (int i = 0; i < rgbValues.Length; i += 4)
				{
					// The fourth byte of a pixel is set to 0 when its first and third bytes exceed
					// 200 and its second is below 125. It is also set to 0 when the pixel lies at
					// column width-1 or beyond, or at row height-1 or beyond. For example, with
					// width 100 and bmapWidth 120, columns 99 to 119 are cleared.
					if (((rgbValues[i] > 200) && (rgbValues[i + 1] < 125) && (rgbValues[i + 2] > 200)) || ((i / 4 % bmapWidth >= width - 1) || ((i / 4 / bmapWidth) >= height - 1)))
					{
						rgbValues[i + 3] = 0;
					}
				}

				Marshal.Copy(rgbValues, 0, Scan0, size);

				bmp.UnlockBits(bmpData);
				return bmp;
			}catch(Exception ex)
			{
				// Any failure, including a malformed record, yields the placeholder shield
				// instead.
				return RenderDummyShield(width,height,bmapWidth,bmpHeight);
			}
		}

		public static Bitmap RenderDummyShield(int width, int height)
		{
			return RenderDummyShield(width,height,width,height);
 
		}

		public static Bitmap RenderDummyShield(int width, int height, int bmapWidth, int bmpHeight)
		{
			try
			{
				// DummyXML is parsed once and shared by all callers, but DummyDocument is reopened
				// and resized on every call.
				if (DummyXML == null)
				{
					DummyXML = new XmlDocument();
					DummyXML.LoadXml(constants.GetEmptyShield());
				}
				DummyDocument = Svg.SvgDocument.Open(DummyXML);
				if (DummyDocument == null)
				{
					return null;
				}
				DummyDocument.Transforms = new Svg.Transforms.SvgTransformCollection();
				float scaleX = (float)width / bmapWidth;
				float scaleY = (float)height / bmpHeight;


				DummyDocument.Transforms.Add(new Svg.Transforms.SvgScale(scaleX, scaleY));
				DummyDocument.Width = new Svg.SvgUnit(DummyDocument.Width.Type, bmapWidth);
				DummyDocument.Height = new Svg.SvgUnit(DummyDocument.Height.Type, bmpHeight);

				return DummyDocument.Draw();
			}catch(Exception ex)
			{
				return null;
			}
		}
	}
}
