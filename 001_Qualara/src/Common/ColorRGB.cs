/*
 * Stores a color as three bytes plus an optional lowercase name, and converts it to and from
 * names, "#RRGGBB" strings, comma-separated triples and packed ARGB integers. A static table of
 * named colors fills a shared dictionary keyed by lowercase name. FromRGB searches that dictionary
 * by value and adds an entry for each unnamed combination it is given. FromARGB and FromHtml end
 * in FromRGB, and FromString ends in FromRGB, FromHtml or FromName. Every read or write of the
 * dictionary takes colorLock, and a value with no name counts as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common
{
	public struct ColorRGB
	{
		/// <summary>
		/// Default value with a null name, so IsEmpty is true; Equals ignores the name, so it still
		/// equals any color whose components are 0,0,0.
		/// </summary>
		public static ColorRGB Empty;
		public byte R;
		public byte G;
		public byte B;
		/// <summary>
		/// The constructor stores this lowercased; it is null only in default instances, which is
		/// what IsEmpty detects.
		/// </summary>
		private string _name;

		private static readonly object colorLock = new object();
		private static readonly List<ColorRGB> staticColors;
		/// <summary>
		/// Shared cache keyed by name that FromRGB adds to at runtime, so every access goes through
		/// colorLock.
		/// </summary>
		private static readonly Dictionary<string, ColorRGB> lookup;

		public string LowerName { get { return _name; } }
		public string Name
		{
			get
			{
				if (string.IsNullOrEmpty(_name))
				{ 
					return string.Empty;
				}

				// Uppercases only the first character, so "aliceblue" becomes "Aliceblue" and a
				// generated name such as "#ff8000" comes back unchanged.
				return char.ToUpper(_name[0]) + (_name.Length > 1 ? _name.Substring(1) : "");
			}
		}

		static ColorRGB()
		{
			Empty = new ColorRGB();

			staticColors = new List<ColorRGB>
			{
				new ColorRGB("aliceblue", 240, 248, 255),
				new ColorRGB("antiquewhite", 250, 235, 215),
				new ColorRGB("aqua", 0, 255, 255),
				new ColorRGB("aquamarine", 127, 255, 212),
				new ColorRGB("azure", 240, 255, 255),
				new ColorRGB("beige", 245, 245, 220),
				new ColorRGB("bisque", 255, 228, 196),
				new ColorRGB("black", 0, 0, 0),
				new ColorRGB("blanchedalmond", 255, 235, 205),
				new ColorRGB("blue", 0, 0, 255),
				new ColorRGB("blueviolet", 138, 43, 226),
				new ColorRGB("brown", 165, 42, 42),
				new ColorRGB("burlywood", 222, 184, 135),
				new ColorRGB("cadetblue", 95, 158, 160),
				new ColorRGB("chartreuse", 127, 255, 0),
				new ColorRGB("chocolate", 210, 105, 30),
				new ColorRGB("coral", 255, 127, 80),
				new ColorRGB("cornflowerblue", 100, 149, 237),
				new ColorRGB("cornsilk", 255, 248, 220),
				new ColorRGB("crimson", 220, 20, 60),
				new ColorRGB("cyan", 0, 255, 255),
				new ColorRGB("darkblue", 0, 0, 139),
				new ColorRGB("darkcyan", 0, 139, 139),
				new ColorRGB("darkgoldenrod", 184, 134, 11),
				new ColorRGB("darkgray", 169, 169, 169),
				new ColorRGB("darkgreen", 0, 100, 0),
				new ColorRGB("darkkhaki", 189, 183, 107),
				new ColorRGB("darkmagena", 139, 0, 139),
				new ColorRGB("darkmagenta", 139, 0, 139),
				new ColorRGB("darkolivegreen", 85, 107, 47),
				new ColorRGB("darkorange", 255, 140, 0),
				new ColorRGB("darkorchid", 153, 50, 204),
				new ColorRGB("darkred", 139, 0, 0),
				new ColorRGB("darksalmon", 233, 150, 122),
				new ColorRGB("darkseagreen", 143, 188, 143),
				new ColorRGB("darkslateblue", 72, 61, 139),
				new ColorRGB("darkslategray", 40, 79, 79),
				new ColorRGB("darkturquoise", 0, 206, 209),
				new ColorRGB("darkviolet", 148, 0, 211),
				new ColorRGB("deeppink", 255, 20, 147),
				new ColorRGB("deepskyblue", 0, 191, 255),
				new ColorRGB("dimgray", 105, 105, 105),
				new ColorRGB("dodgerblue", 30, 144, 255),
				new ColorRGB("firebrick", 178, 34, 34),
				new ColorRGB("floralwhite", 255, 250, 240),
				new ColorRGB("forestgreen", 34, 139, 34),
				new ColorRGB("fuschia", 255, 0, 255),
				new ColorRGB("fuchsia", 255, 0, 255),
				new ColorRGB("gainsboro", 220, 220, 220),
				new ColorRGB("ghostwhite", 248, 248, 255),
				new ColorRGB("gold", 255, 215, 0),
				new ColorRGB("goldenrod", 218, 165, 32),
				new ColorRGB("gray", 128, 128, 128),
				new ColorRGB("green", 0, 128, 0),
				new ColorRGB("greenyellow", 173, 255, 47),
				new ColorRGB("honeydew", 240, 255, 240),
				new ColorRGB("hotpink", 255, 105, 180),
				new ColorRGB("indianred", 205, 92, 92),
				new ColorRGB("indigo", 75, 0, 130),
				new ColorRGB("ivory", 255, 255, 240),
				new ColorRGB("khaki", 240, 230, 140),
				new ColorRGB("lavender", 230, 230, 250),
				new ColorRGB("lavenderblush", 255, 240, 245),
				new ColorRGB("lawngreen", 124, 252, 0),
				new ColorRGB("lemonchiffon", 255, 250, 205),
				new ColorRGB("lightblue", 173, 216, 230),
				new ColorRGB("lightcoral", 240, 128, 128),
				new ColorRGB("lightcyan", 224, 255, 255),
				new ColorRGB("lightgoldenrodyellow", 250, 250, 210),
				new ColorRGB("lightgreen", 144, 238, 144),
				new ColorRGB("lightgray", 211, 211, 211),
				new ColorRGB("lightpink", 255, 182, 193),
				new ColorRGB("lightsalmon", 255, 160, 122),
				new ColorRGB("lightseagreen", 32, 178, 170),
				new ColorRGB("lightskyblue", 135, 206, 250),
				new ColorRGB("lightslategray", 119, 136, 153),
				new ColorRGB("lightsteelblue", 176, 196, 222),
				new ColorRGB("lightyellow", 255, 255, 224),
				new ColorRGB("lime", 0, 255, 0),
				new ColorRGB("limegreen", 50, 205, 50),
				new ColorRGB("linen", 250, 240, 230),
				new ColorRGB("magenta", 255, 0, 255),
				new ColorRGB("maroon", 128, 0, 0),
				new ColorRGB("mediumaquamarine", 102, 205, 170),
				new ColorRGB("mediumblue", 0, 0, 205),
				new ColorRGB("mediumorchid", 186, 85, 211),
				new ColorRGB("mediumpurple", 147, 112, 219),
				new ColorRGB("mediumseagreen", 60, 179, 113),
				new ColorRGB("mediumslateblue", 123, 104, 238),
				new ColorRGB("mediumspringgreen", 0, 250, 154),
				new ColorRGB("mediumturquoise", 72, 209, 204),
				new ColorRGB("mediumvioletred", 199, 21, 133),
				new ColorRGB("midnightblue", 25, 25, 112),
				new ColorRGB("mintcream", 245, 255, 250),
				new ColorRGB("mistyrose", 255, 228, 225),
				new ColorRGB("moccasin", 255, 228, 181),
				new ColorRGB("navajowhite", 255, 222, 173),
				new ColorRGB("navy", 0, 0, 128),
				new ColorRGB("oldlace", 253, 245, 230),
				new ColorRGB("olive", 128, 128, 0),
				new ColorRGB("olivedrab", 107, 142, 45),
				new ColorRGB("orange", 255, 165, 0),
				new ColorRGB("orangered", 255, 69, 0),
				new ColorRGB("orchid", 218, 112, 214),
				new ColorRGB("palegoldenrod", 238, 232, 170),
				new ColorRGB("palegreen", 152, 251, 152),
				new ColorRGB("paleturquoise", 175, 238, 238),
				new ColorRGB("palevioletred", 219, 112, 147),
				new ColorRGB("papayawhip", 255, 239, 213),
				new ColorRGB("peachpuff", 255, 218, 185),
				new ColorRGB("peru", 205, 133, 63),
				new ColorRGB("pink", 255, 192, 203),
				new ColorRGB("plum", 221, 160, 221),
				new ColorRGB("powderblue", 176, 224, 230),
				new ColorRGB("purple", 128, 0, 128),
				new ColorRGB("red", 255, 0, 0),
				new ColorRGB("rosybrown", 188, 143, 143),
				new ColorRGB("royalblue", 65, 105, 225),
				new ColorRGB("saddlebrown", 139, 69, 19),
				new ColorRGB("salmon", 250, 128, 114),
				new ColorRGB("sandybrown", 244, 164, 96),
				new ColorRGB("seagreen", 46, 139, 87),
				new ColorRGB("seashell", 255, 245, 238),
				new ColorRGB("sienna", 160, 82, 45),
				new ColorRGB("silver", 192, 192, 192),
				new ColorRGB("skyblue", 135, 206, 235),
				new ColorRGB("slateblue", 106, 90, 205),
				new ColorRGB("slategray", 112, 128, 144),
				new ColorRGB("snow", 255, 250, 250),
				new ColorRGB("springgreen", 0, 255, 127),
				new ColorRGB("steelblue", 70, 130, 180),
				new ColorRGB("tan", 210, 180, 140),
				new ColorRGB("teal", 0, 128, 128),
				new ColorRGB("thistle", 216, 191, 216),
				new ColorRGB("tomato", 253, 99, 71),
				new ColorRGB("turquoise", 64, 224, 208),
				new ColorRGB("violet", 238, 130, 238),
				new ColorRGB("wheat", 245, 222, 179),
				new ColorRGB("white", 255, 255, 255),
				new ColorRGB("whitesmoke", 245, 245, 245),
				new ColorRGB("yellow", 255, 255, 0),
				new ColorRGB("yellowgreen", 154, 205, 50)
			};

			lock (colorLock)
			{
				// ToDictionary throws on a repeated key, so each name in the table must appear
				// once; different names with the same components are allowed.
				lookup = staticColors.ToDictionary(x => x.LowerName, x => x);
			}
		}

		public ColorRGB(string name, byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
			// Lowercasing is what makes FromName case-insensitive; a null name throws here.
			_name = name.ToLower();
		}

		/// <summary>
		/// True for default instances, including Empty and the default value returned when a lookup
		/// misses.
		/// </summary>
		public bool IsEmpty()
		{
			return string.IsNullOrEmpty(this.Name);
		}

		public static ColorRGB FromRGB(byte r, byte g, byte b)
		{
			ColorRGB res;
			lock (colorLock)
			{
				// When several names share the same components, such as "aqua" and "cyan" at
				// 0,255,255, the dictionary's enumeration order decides which one is returned.
				res = lookup.Values.FirstOrDefault(c => c.R == r && c.G == g && c.B == b);
			}
			// When nothing matches, FirstOrDefault yields default(ColorRGB), whose null name makes
			// IsEmpty true.
			if (!res.IsEmpty())
			{
				return res;
			}
			// Components that match no entry get a hex name: 255,128,0 becomes "#FF8000" (stored
			// lowercased inside the value). It is cached, so later calls with the same components
			// find it through the value scan above.
			string n = string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);
			ColorRGB c2 = new ColorRGB(n, r, g, b);
			lock (colorLock)
			{
				lookup[n] = c2;
			}
			return c2;
		}

		public static ColorRGB FromARGB(int argb)
		{
			// Reads the low three bytes as blue, green and red in that order and drops the top
			// byte; for the bits 0x80FF8040 this gives r=0xFF, g=0x80, b=0x40, and the 0x80 alpha
			// is ignored.
			byte b = (byte)(argb & 0xff);
			argb >>= 8;
			byte g = (byte)(argb & 0xff);
			argb >>= 8;
			return FromRGB((byte)(argb & 0xff), g, b);
		}

		public static ColorRGB FromName(string name)
		{
			// Matches the lowercase table keys regardless of the input's case; a null name throws
			// here, and an unknown name returns Empty.
			name = name.ToLower();
			ColorRGB rgb;
			bool found;
			lock (colorLock)
			{
				found = lookup.TryGetValue(name, out rgb);
			}
			if (found)
			{
				if (!rgb.IsEmpty())
				{
					return rgb;
				}
				return ColorRGB.Empty;
			}
			return ColorRGB.Empty;
		}

		/// <param name="html">Formatted as "#RRGGBB"</param>
		public static ColorRGB FromHtml(string html)
		{
			if (string.IsNullOrEmpty(html))
			{
				return ColorRGB.Empty;
			}
			// Only the exact seven-character form is accepted; a shorthand such as "#F80" or a
			// string with an alpha byte returns Empty.
			if (!html.StartsWith("#") || html.Length != 7)
			{
				return ColorRGB.Empty;
			}
			try
			{
				// Convert.ToByte with base 16 throws on non-hex digits such as "#GG0000", and the
				// catch below turns that into Empty.
				byte r = Convert.ToByte(html.Substring(1, 2), 16);
				byte g = Convert.ToByte(html.Substring(3, 2), 16);
				byte b = Convert.ToByte(html.Substring(5, 2), 16);
				return FromRGB(r, g, b);
			}
			catch (Exception)
			{
				return ColorRGB.Empty;
			}
		}

		public static ColorRGB FromString(string colorString)
		{
			if (string.IsNullOrEmpty(colorString))
			{
				return Empty;
			}

			try
			{
				string[] split = colorString.Split(',');
				// Three or more parts are read as decimal red, green and blue, and any parts after
				// the third are ignored; a value above 255 or a non-number makes byte.Parse throw,
				// and the catch below rewraps that exception.
				if (split.Length > 2)
				{
					return FromRGB(byte.Parse(split[0].Trim()),byte.Parse(split[1].Trim()),byte.Parse(split[2].Trim()));
				}
				// With fewer than three parts only the first is used, so "1,2" is looked up as the
				// name "1".
				string iter = split[0];
				if (iter.StartsWith("#"))
				{
					return FromHtml(iter);
				}
				// A six-character string may be bare hex or a name: "FF8000" parses as hex, while
				// "orchid" fails the hex parse, yields Empty and falls through to FromName.
				if (iter.Length == 6)
				{
					var c = FromHtml("#"+iter);
					if (!c.IsEmpty())
					{
						return c;
					}
				}
				return FromName(iter);
			}
			catch (Exception e)
			{
				// A parse failure is rethrown as a general Exception whose message quotes the
				// input and whose inner exception is the original.
				throw new Exception("Color value \"" + colorString + "\" is incorrectly formatted.", e);
			}
		}

		public int ToArgb(int alpha = 0xff)
		{
			// Packs alpha into the top byte; with the default 0xff, components 255,128,0 give
			// 0xFFFF8000, which is negative as an int.
			return alpha << 24 | R << 16 | G << 8 | B;
		}

		public bool Equals(ColorRGB color)
		{
			// Compares only the components and ignores names, so "aqua" equals "cyan" and Empty
			// equals black.
			return R == color.R && G == color.G && B == color.B;
		}

		public override string ToString()
		{
			// Otherwise prints the capitalized name and the components, for example "Orchid
			// 218,112,214".
			if (IsEmpty()) return "<empty>";
			return string.Format("{0} {1},{2},{3}", Name, R, G, B);
		}
	}
}
