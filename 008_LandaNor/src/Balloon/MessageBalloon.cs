using System.Drawing;

namespace LandaNor.Balloon
{
    /// <summary>
    /// Balloon which only displays both a title and a message
    /// </summary>
    public class MessageBalloon : GarvanorBalloon
    {
        private string message;
        /// <summary>
        /// Setting a new message forces a fresh measurement.
        /// </summary>
        public string Message 
        {
            get { return message; }
            protected set
            {
                message = value;
                // If this is changed, we should re-measure
                Measured = false;
            }
        }

        public Brush MessageBrush { get; set; }

        public MessageBalloon(int x, int y, string title, string message = null, RenderableItem.IRenderable renderableItem = null)
            : base(x, y, title, renderableItem)
        {
            MessageBrush = DEFAULT_MESSAGE_BRUSH;
            Message = message;
        }

        /// <summary>
        /// Get the MessageSize via graphics
        /// </summary>
        /// <param name="graphics">If non-<c>null</c>, will be used to get the measurements, if <c>null</c>, will go off of the default
        /// sizes derived from other objects rendering in that container.</param>
        /// <returns>The dimensions of the message as rendered in graphics</returns>
        protected override SizeF GetMessageMeasurements(Graphics graphics)
        {
            return MeasureString(graphics, Message, MessageFont);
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
            if (Message == null)
                return;

            graphics.DrawString(Message, MessageFont, MessageBrush, xLoc, yLoc);
            yLoc += (int)MessageSize.Height;
        }

        /// <summary>
        /// Plain string equality, so two null messages match each other.
        /// </summary>
        public virtual bool Matches(string title, string newMessage) => Title == title && Message == newMessage;

        /// <summary>
        /// Equal only to another MessageBalloon with the same title and message; the renderable
        /// item is not compared.
        /// </summary>
        public override bool Equals(Balloon other)
        {
            if (other == null)
                return false;

            return other is MessageBalloon m && Matches(m.Title, m.Message);
        }
    }
}
