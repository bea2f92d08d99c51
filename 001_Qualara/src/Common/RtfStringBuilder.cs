/*
 * Collects a title, a body and lists of style runs, and turns them into one RTF string through
 * GuiUtils. BuildRtfString joins title and body, so body styles, positioned relative to the body,
 * are copied with the title length as offset, while title styles are added unshifted. Fixed-width
 * line breaks are added as zero-width Newline styles, and GuiUtils then condenses everything
 * against DefaultStyle.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.GUI;

namespace Qualara.Common
{
	public class RtfStringBuilder
	{
		public IList<GuiUtils.RtfStyle> RtfTitleStyles;
		public IList<GuiUtils.RtfStyle> RtfBodyStyles;

		public string Title { get; set; }
		public GuiUtils.RtfStyle DefaultTitleStyle { get; set; }

		public string TextBody { get; set; }
		public GuiUtils.RtfStyle DefaultStyle { get; set; }

		public int LineLength { get; set; }

		public RtfStringBuilder()
		{
			RtfBodyStyles = new List<GuiUtils.RtfStyle>();
			RtfTitleStyles = new List<GuiUtils.RtfStyle>();
		}

		public void AddStyle(GuiUtils.RtfStyle newStyle) => RtfBodyStyles.Add(newStyle);

		public void AddStyles(IEnumerable<GuiUtils.RtfStyle> newStyles)
		{
			foreach (var style in newStyles) { RtfBodyStyles.Add(style); }
		}

		public void AddTitleStyle(GuiUtils.RtfStyle newStyle) => RtfTitleStyles.Add(newStyle);

		public void AddTitleStyles(IEnumerable<GuiUtils.RtfStyle> newStyles)
		{
			foreach (var style in newStyles) { RtfTitleStyles.Add(style); }
		}

		public void Underline(int start, int end) =>
			RtfBodyStyles.Add(new GuiUtils.RtfStyle(start, end) { Underlined = true });

		public void UnderlineTitle(int start, int end)
		{
			RtfTitleStyles.Add(new GuiUtils.RtfStyle(start, end) { Underlined = true });
		}

		public string BuildRtfString()
		{
			var styles = PrepareStyles();
			return GuiUtils.CreateRtf(Title + TextBody, styles);
		}

		private List<GuiUtils.RtfStyle> PrepareStyles()
		{
			// The body follows the title in the combined text, hence the title-length offset. With
			// no title the offset is 0.
			IList<GuiUtils.RtfStyle> styles = RtfBodyStyles
				.Select(style => GuiUtils.CopyRtfStyle(style, Title?.Length ?? 0))
				.ToList();
			AddTitleStyles(styles);
			InsertLineBreaks(styles);
			return GuiUtils.BuildCondensedStyles(DefaultStyle, styles);
		}

		private void AddTitleStyles(IList<GuiUtils.RtfStyle> styles)
		{
			if (Title != null)
			{
				if (DefaultTitleStyle != null)
				{
					var titleStyle = GuiUtils.CopyRtfStyle(DefaultTitleStyle, 0);
					// A Start of -1 is replaced by the full title span: for "Report" the style
					// becomes 0 to 5.
					if (titleStyle.Start == -1)
					{
						titleStyle.Start = 0;
						titleStyle.End = Title.Length - 1;
					}

					styles.Add(titleStyle);
				}

				foreach (var style in RtfTitleStyles) { styles.Add(GuiUtils.CopyRtfStyle(style, 0)); }
			}
		}

		private void InsertLineBreaks(IList<GuiUtils.RtfStyle> styles)
		{
			// Zero turns wrapping off and also keeps the loops below from never advancing.
			if (LineLength == 0)
				return;
			// Body breaks use combined positions starting at the body's first character: title
			// length 5, body length 12 and LineLength 4 give breaks at 5, 9 and 13. The title loop
			// then adds 4, skipping position 0.
			if (TextBody != null)
				for (var ind = Title == null ? 0 : Title.Length;
					ind < (Title == null ? 0 : Title.Length) + TextBody.Length;
					ind += LineLength)
					styles.Add(new GuiUtils.RtfStyle(ind, ind) { Newline = true });
			if (Title != null)
				for (var ind = LineLength; ind < Title.Length; ind += LineLength)
					styles.Add(new GuiUtils.RtfStyle(ind, ind) { Newline = true });
		}
	}
}
