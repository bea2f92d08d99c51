using Qualara.Common;
using Qualara.Common.ByteString;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EvvoLia.Features
{
	/// <summary>
	/// GTF Item implemented by 
	/// extending GffItem class (inheriting all its fields)
	/// adding new fields specific for GTF
	/// sample of a single column's data:
	/// gene_id "E46.1"; transcript_id "E46.1"; gene_id "E57.1"; transcript_id "E57.1";
	/// </summary>
	public class GtfItem : GffItem
	{
		/// <summary>
		/// Attribute gene id.
		/// </summary>
		public static readonly PosLenLink ATTR_GENE_ID = new PosLenLink(ATTR_GENE_ID_STR);

		/// <summary>
		/// Attribute transcript id.
		/// </summary>
		public static readonly PosLenLink ATTR_TRANSCRIPT_ID = new PosLenLink(ATTR_TRANSCRIPT_ID_STR);
		/// <summary>
		/// These are compile-time constants, so the static fields above can use them even though
		/// they are declared later.
		/// </summary>
		public const string ATTR_GENE_ID_STR = "gene_id";
		public const string ATTR_TRANSCRIPT_ID_STR = "transcript_id";

		/// <summary>
		/// Gene id.
		/// </summary>
		public PosLenLink GeneId { get; private set; }
		/// <summary>
		/// Transcript id.
		/// </summary>
		public PosLenLink TranscriptId { get; private set; }

		/// <summary>
		/// Only the first space in an attribute splits the key from its value. Later spaces stay in
		/// the value.
		/// </summary>
		private const char GTF_ATTRIBUTE_KEYVALUE_SEPARATOR = ' ';

		/// <summary>
		/// Creates item from supplied data.
		/// </summary>
		/// <param name="mapName"></param>
		/// <param name="source"></param>
		/// <param name="type"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="score"></param>
		/// <param name="strand"></param>
		/// <param name="phase"></param>
		/// <param name="attributes"></param>
		public GtfItem(
			PosLenLink mapName, PosLenLink source, PosLenLink type,
			int start, int end, double? score, StrandType strand, FrameMode phase,
			IEnumerable<KeyValuePair<PosLenLink, PosLenLink>> attributes = null
		) : base(mapName, source, type, start, end, score, strand, phase, attributes)
		{
		}

		/// <summary>
		/// Creates item from supplied data.
		/// </summary>
		/// <param name="mapName"></param>
		/// <param name="source"></param>
		/// <param name="type"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="score"></param>
		/// <param name="strand"></param>
		/// <param name="phase"></param>
		/// <param name="attributes"></param>
		public GtfItem(
			PosLenLink mapName, PosLenLink source, PosLenLink type,
			int start, int end, double? score, StrandType strand, FrameMode phase,
			IEnumerable<KeyValuePair<string, string>> attributes
		) : base(mapName, source, type, start, end, score, strand, phase, attributes)
		{
		}

		/// <summary>
		/// Creates item from supplied data.
		/// </summary>
		/// <param name="mapName"></param>
		/// <param name="source"></param>
		/// <param name="type"></param>
		/// <param name="interval">Lightweight immutable interval class.</param>
		/// <param name="score"></param>
		/// <param name="strand">Encoded into a char as + or - (else '.').</param>
		/// <param name="phase">Between 0 and 2, or '.'</param>
		/// <param name="attributes"></param>
		public GtfItem(
			string mapName, string source, string type, IntLightInterval interval, double? score, string strand, int? phase,
			IEnumerable<KeyValuePair<string, string>> attributes = null
		) : base(mapName, source, type, interval, score, strand, phase, attributes)
		{
		}

		/// <summary>
		/// The most effecient constructor, as this one uses byte arrays.
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		public static GtfItem CreateGtfFromLine(ByteString line)
		{
			// Columns 0 to 7 hold the fixed fields and column 8 holds the attributes. Indexing
			// columns[8] requires the line to have at least nine columns.
			var columns = SplitToColumns(line);
			ParseColumns07(columns, out var mapName, out var source, out var type, out var start, out var end, out var score, out var strand, out var phase);
			// The null is cast to pick the PosLenLink overload, because an untyped null would
			// match both IEnumerable constructors. Attributes are parsed afterwards, and that
			// parse also sets Id and Parents.
			var gtf = new GtfItem(mapName, source, type, start, end, score, strand, phase, (IEnumerable<KeyValuePair<PosLenLink, PosLenLink>>)null);
			gtf.ParseAttributes(columns[8]);
			return gtf;
		}

		/// <summary>
		/// Parses the atributes to keyValueAttributes and updates 
		/// Id and Parents fields.
		/// </summary>
		/// <param name="column8"></param>
		protected override void ParseAttributes(PosLenLink column8)
		{
			// These tables are indexed by byte value, so they need all 256 entries. True marks a
			// byte to trim.
			var trim = new bool[256]; trim[' '] = true;
			// Values also lose their surrounding quotes, so "E46.1" with quotes is stored as
			// E46.1.
			var innerTrim = new bool[256]; innerTrim[' '] = true; innerTrim['\"'] = true;
			bool multiple = false;
			// parse all attributes to a Dictionary<PosLenLink, PosLenLink> instance, multiple values of the same key
			// are joined by a space into a single value
			var attrDict = new Dictionary<PosLenLink, PosLenLink>();
			foreach (var attribute in column8.Split(';'))
			{
				var attr = attribute.Trim(trim);
				// A fragment is dropped when it has no space or starts with one, since the key
				// must be at least one byte. This covers the empty piece after a trailing ';'.
				int tagSep = attr.IndexOf(GTF_ATTRIBUTE_KEYVALUE_SEPARATOR, 0, -1);
				if (tagSep >= 1)
				{
					// Key and value are slices of the same byte array as column 8, not copies.
					var tag = new PosLenLink(column8.Data, new PosLen(attr.PosLen.Pos, tagSep));
					var val = new PosLenLink(column8.Data, new PosLen(attr.PosLen.Pos + tagSep + 1, attr.PosLen.Length - tagSep - 1)).Trim(innerTrim);
					if (attrDict.TryGetValue(tag, out var prevValue))
					{
						// A repeated key joins its values with a space. For example, tag "x" then
						// tag "y" on the same key gives "x y". The result is a new string with its
						// own bytes, so the attributes must be rebuilt on a new byte array.
						attrDict[tag] = new PosLenLink((string)prevValue + " " + (string)val);
						multiple = true;
					}
					else
					{
						attrDict.Add(tag, val);
					}
				}
			}

			// create keyValueAttributes out of attrDict
			// store all data in the attributesByteString field
			// store all keyValueAttributes indexes in positions in the keyValueAttributesArray

			if (multiple)
			{
				// "dangerous" code, pasting in a whole new byte[] array root in case of multiple values for the same key
				CreateAttributesAndBuildNewString(attrDict);
			}
			else
			{
				// add everything to the array of keyValueAttributes
				// the same root byte[] array of bytes will be used
				CreateAttributeArray(attrDict);
			}

			// fills in Id and Parents fields
			UpdateIdAndParents();
		}

		/// <summary>
		/// Sets GeneId and TranscriptId; the transcript id is used as the Id and as the only parent.
		/// </summary>
		protected override void UpdateIdAndParents()
		{
			// id, GeneId
			if (!TryGetAttribute(ATTR_GENE_ID, out var geneId, false))
				geneId = default;
			// A missing gene_id leaves GeneId at its default value.
			GeneId = geneId;

			if (!TryGetAttribute(ATTR_TRANSCRIPT_ID, out var transcriptId, false))
				transcriptId = default;
			TranscriptId = transcriptId;

			// Both Id and the single parent are the transcript id, so features are grouped by
			// transcript rather than by gene. Without transcript_id, both hold the default value.
			Id = TranscriptId;
			Parents = new PosLenLink[] { TranscriptId };
		}

		/// <summary>
		/// Override for GTF
		/// </summary>
		/// <returns></returns>
		protected override string AttributesToString()
		{
			// An item with no attributes writes an empty attribute column.
			if (keyValueAttributesArray.Length == 0)
			{
				return string.Empty;
			}
			var builder = new System.Text.StringBuilder();
			// Even slots hold key positions and odd slots hold value positions. For example, 6
			// entries give 3 attributes.
			int valuesCount = keyValueAttributesArray.Length / 2;
			for (int valuesInd = 0; valuesInd < valuesCount; valuesInd++)  // the array holds key and value positions in pairs
			{
				// add attribute key
				builder.Append((string)new PosLenLink(attributesByteString, keyValueAttributesArray[valuesInd * 2]));
				builder.Append(GTF_ATTRIBUTE_KEYVALUE_SEPARATOR);
				// add attribute value (quote it if needed)
				var attributeVal = (string)new PosLenLink(attributesByteString, keyValueAttributesArray[valuesInd * 2 + 1]);
				// Values of zero or one character are written without quotes.
				if (attributeVal.Length > 1)
				{
					builder.Append('"');
				}
				builder.Append(attributeVal);
				if (attributeVal.Length > 1)
				{
					builder.Append('"');
				}
				// seperator for attributes
				builder.Append("; ");
			}
			return builder.ToString();
		}
	}
}
