/*
 * One line of balloon text. It has an optional brush and font; when these are null, the defaults
 * passed in at measure or draw time are used. The subclass draws a colored LED beside the text,
 * either before or after it. It keeps the text width from the last Measure call to place that LED.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;

namespace LandaNor.Balloon
{
	public class BalloonMessage : IEquatable<BalloonMessage>
	{
		protected string _text;
		protected Font _font;
		public string Text
		{
			get => _text;
			set
			{
				_text = value;
				_updateMeasures = true;
			}
		}
		public Brush Brush { get; set; }
		public Font Font
		{
			get => _font;
			set
			{
				_font = value;
				_updateMeasures = true;
			}
		}

		/// <summary>
		/// Set by the Text and Font setters and cleared by Measure. The bubble subclass re-measures
		/// before drawing while it is set, so its cached text width follows text or font changes.
		/// </summary>
		protected bool _updateMeasures = true;
		public BalloonMessage(string text, Brush brush = null)
		{
			Text = text;
			Brush = brush;
		}
		public virtual SizeF Measure(Graphics graphics, Font defaultFont)
		{
			_updateMeasures = false;
			return Balloon.MeasureString(graphics, Text, Font ?? defaultFont);
		}
		public virtual void Render(Graphics graphics, Point location, Brush defaultBrush, Font defaultFont)
		{
			graphics.DrawString(Text, Font ?? defaultFont, Brush ?? defaultBrush, location.X, location.Y);
		}
		public virtual bool Equals(BalloonMessage other)
		{
			if (other == null)
				return false;
			// The static Object.Equals accepts null text, brush or font on either side.
			return Object.Equals(Text, other.Text) && Object.Equals(Brush, other.Brush) && Object.Equals(Font, other.Font);
		}
	}

	public class BalloonMessageWithColoredBubble : BalloonMessage
	{
		public const int LED_SIZE = 8;
		public const int LED_PADDING_X = 2;
		public const int LED_PADDING_Y = 2;
		public Color BubbleColor { get; set; }
		public bool IsBubbleAfterText { get; set; }

		private float _textWidth;

		public BalloonMessageWithColoredBubble(string text, Color color) : base(text)
		{
			BubbleColor = color;
		}

		public override SizeF Measure(Graphics graphics, Font defaultFont)
		{
			var res = base.Measure(graphics, defaultFont);
			_textWidth = res.Width;
			// Worked example: text measuring 50 by 12 becomes 50 + 8 + 2·2 = 62 wide, and max(12,
			// 8 + 2·2) = 12 high.
			res.Width += LED_SIZE + LED_PADDING_X * 2;
			res.Height = Math.Max(res.Height, LED_SIZE + LED_PADDING_Y * 2);
			return res;
		}

		public override void Render(Graphics graphics, Point location, Brush defaultBrush, Font defaultFont)
		{
			if (_updateMeasures)
				Measure(graphics, defaultFont);

			// With location X = 10 and the bubble first, the text starts at 22 and the LED at 12.
			// With the bubble after text 50 wide, the text starts at 10 and the LED at 62.
			var textX = location.X + (IsBubbleAfterText ? 0 : LED_SIZE + LED_PADDING_X * 2);
			var bubbleX = location.X + (IsBubbleAfterText ? (int)_textWidth : 0) + LED_PADDING_X;

			graphics.DrawString(Text, Font ?? defaultFont, Brush ?? defaultBrush, textX, location.Y);

			GraphicsExtension.DrawSimpleLed(graphics, new Rectangle(bubbleX, location.Y + LED_PADDING_Y, LED_SIZE, LED_SIZE), BubbleColor, 1, CheckState.Checked);
		}

		public override bool Equals(BalloonMessage other)
		{
			if (other == null)
				return false;
			// Only another bubbled message can be equal here; the color is compared on top of the
			// base fields.
			if (!(other is BalloonMessageWithColoredBubble otherWithBubble))
				return false;

			return base.Equals(other) && Object.Equals(BubbleColor, otherWithBubble.BubbleColor);
		}
	}
}
