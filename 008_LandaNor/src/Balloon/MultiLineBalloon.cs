using System.Collections.Generic;
using System.Drawing;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace LandaNor.Balloon
{
    /// <summary>
    /// Balloon which displays a title and then many lines of balloon text, each with a separate onloc and color
    /// </summary>
    public class MultiLineBalloon : GarvanorBalloon
    {
        /// <summary>
        /// Each entry measures and draws itself. A null list takes up no space and draws nothing.
        /// </summary>
        public IList<BalloonMessage> Messages { get; protected set; }

        /// <summary>
        /// Per-line sizes from the last measurement, indexed in the same order as Messages;
        /// RenderMessage depends on this order.
        /// </summary>
        protected List<SizeF> MessageMeasures;

        public MultiLineBalloon(int x, int y, string title, IList<BalloonMessage> messages, RenderableItem.IRenderable renderableItem = null)
            : base(x, y, title, renderableItem)
        {
            Messages = messages;
            // Gives an estimated size straight away using the default letter sizes; Measured stays
            // false, so the first render measures again.
            UpdateBalloonSize(null);
        }
        
        /// <summary>
        /// Get the MessageSize via graphics
        /// </summary>
        /// <param name="graphics">If non-<c>null</c>, will be used to get the measurements, if <c>null</c>, will go off of the default
        /// sizes derived from other objects rendering in that container.</param>
        /// <returns>The dimensions of the message as rendered in grahopics</returns>
        protected override SizeF GetMessageMeasurements(Graphics graphics)
        {
            if (Messages == null)
                return SizeF.Empty;

            MessageMeasures = new List<SizeF>();
            float height = 0;
            float width = 0;

            // The lines are stacked, so their heights add up while the width is that of the widest
            // line. Example: line sizes 40x12 and 60x14 give 60x26.
            foreach(BalloonMessage message in Messages)
            {
                var currentSize = message.Measure(graphics, MessageFont);
                MessageMeasures.Add(currentSize);
                height += currentSize.Height;
                if (currentSize.Width > width)
                    width = currentSize.Width;
            }

            return new SizeF(width, height);
        }

        /// <summary>
        /// Render the string part of this balloon
        /// </summary>
        /// <param name="graphics">If non-<c>null</c>, will be used to get the measurements, if <c>null</c>, will go off of the default
        /// sizes derived from other objects rendering in that container.</param>
        /// <param name="xLoc">Upper left x coordinate of the balloon</param>
        /// <param name="yLoc">Y coordinate of where we should start rendering; incremented or decremented as appropriate for accurate rendering of next element</param>
        protected override void RenderMessage(Graphics graphics, int xLoc, ref int yLoc)
        {
            if (Messages == null)
                return;
            int index = 0;
            foreach (BalloonMessage message in Messages)
            {
                // Every line is drawn with the default message brush.
                message.Render(graphics, new Point(xLoc, yLoc), DEFAULT_MESSAGE_BRUSH, MessageFont);
                // Advances by the cached height of each line, which assumes Messages has not
                // changed since the last measurement.
                yLoc += (int)MessageMeasures[index++].Height;
            }
        }

        public override bool Equals(Balloon other)
        {
            if (other == null)
                return false;

            // Equal only to another MultiLineBalloon with the same title and the same message
            // elements.
            return other is MultiLineBalloon m && Matches(m.Title, m.Messages);
        }

        public bool Matches(string title, IList<BalloonMessage> messages) => Title == title && Messages.ContainsSameElements(messages);
    }
}
