/*
 * Extension factories that turn a mouse point and a DTO into a balloon. Each one reuses the
 * current balloon when it already shows the same content: it only moves the balloon and swaps in a
 * non-null item. Otherwise it builds a new balloon 20 pixels right of and below the point, or
 * returns null when there is nothing to show.
 */
using System.Drawing;

namespace LandaNor.Balloon
{
    public static class BalloonExtensions
    {
        public const int X_BALLOON_OFFSET = 20;
        public const int Y_BALLOON_OFFSET = 20;

        public static readonly Font FontLabel = new Font("Verdana", 7f);
        public static readonly Font FontTitleBold = new Font("Verdana", 8f, FontStyle.Bold);
        public static readonly Font FontMonospace = new Font(FontFamily.GenericMonospace.Name, 8f);

        private static readonly Font DEFAULT_TITLE_FONT = FontTitleBold;
        private static readonly Font DEFAULT_MESSAGE_FONT = FontLabel;

        public static void SetLocation(this Balloon balloon, Point mouseLocation)
        {
            // Worked example: a mouse at (100, 50) places the balloon at (120, 70).
            balloon.SetLocation(mouseLocation.X + X_BALLOON_OFFSET, mouseLocation.Y + Y_BALLOON_OFFSET);
        }

        public static Balloon CreateTitleBalloon(this Point mouseLocation, object dto, Balloon currentBalloon)
        {
            string title = null;
            RenderableItem.IRenderable item = null;

            // A MessageBalloonDto also matches the BalloonDto case here, so its Message is
            // ignored. Any type other than BalloonDto or string leaves both title and item null.
            switch (dto)
            {
                case BalloonDto dto2:
                    title = dto2.Title;
                    item = dto2.Item;
                    break;
                case string s:
                    title = s;
                    break;
            }

            // Reuse needs an existing MessageBalloon whose content matches this title with no
            // message. The caller should keep the returned instance, because it may be the one it
            // passed in.
            if (currentBalloon is MessageBalloon oldMsgBalloon && oldMsgBalloon.Matches(title, null))
            {
                currentBalloon.SetLocation(mouseLocation);
                if (item != null)
                {
                    // A null item leaves the reused balloon's current item in place rather than
                    // clearing it.
                    currentBalloon.RenderableItem = item;
                }
                return currentBalloon;
            }

            // A title is required. A DTO with only an item gives null, and so does the case where
            // a non-matching balloon was passed.
            if (title != null)
            {
                return new MessageBalloon(mouseLocation.X + X_BALLOON_OFFSET, mouseLocation.Y + Y_BALLOON_OFFSET, title, null, item) { TitleFont = DEFAULT_TITLE_FONT };
            }
            return null;
        }

        public static Balloon CreateMessageBalloon(this Point mouseLocation, object dto, Balloon currentBalloon)
        {
            // Only MessageBalloonDto is accepted. Any other object, including a plain BalloonDto
            // or a string, gives null.
            if (dto is MessageBalloonDto dto2)
            {
                if (currentBalloon is MessageBalloon oldMsgBalloon && oldMsgBalloon.Matches(dto2.Title, dto2.Message))
                {
                    currentBalloon.SetLocation(mouseLocation);
                    if (dto2.Item != null)
                    {
                        currentBalloon.RenderableItem = dto2.Item;
                    }
                    return currentBalloon;
                }
                // Either a title or a message is enough. A null Font falls back to the small label
                // font, and the title always uses the bold default.
                if (dto2.Title != null || dto2.Message != null)
                {
                    return new MessageBalloon(mouseLocation.X + X_BALLOON_OFFSET, mouseLocation.Y + Y_BALLOON_OFFSET, dto2.Title, dto2.Message, dto2.Item)
                    {
                        TitleFont = DEFAULT_TITLE_FONT,
                        MessageFont = dto2.Font ?? DEFAULT_MESSAGE_FONT,
                        NoShift = dto2.NoShift
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Convenience overload: no item, default message font, and shifting left on.
        /// </summary>
        public static Balloon CreateMessageBalloon(this Point mouseLocation, string title, string message, Balloon currentBalloon)
        {
            return CreateMessageBalloon(mouseLocation, new MessageBalloonDto() { Title = title, Message = message }, currentBalloon);
        }

        public static Balloon CreateMultiLineMessageBalloon(this Point mouseLocation, object dto, Balloon currentBalloon)
        {
            if (dto is MultiLineMessageBalloonDto dto2)
            {
                // Matches is given the messages list itself, so reuse depends on how
                // MultiLineBalloon compares the lists.
                if (currentBalloon is MultiLineBalloon oldMsgBalloon && oldMsgBalloon.Matches(dto2.Title, dto2.Messages))
                {
                    currentBalloon.SetLocation(mouseLocation);
                    if (dto2.Item != null)
                    {
                        currentBalloon.RenderableItem = dto2.Item;
                    }
                    return currentBalloon;
                }
                // A non-null but empty Messages list still builds a balloon.
                if (dto2.Title != null || dto2.Messages != null)
                {
                    return new MultiLineBalloon(mouseLocation.X + X_BALLOON_OFFSET, mouseLocation.Y + Y_BALLOON_OFFSET, dto2.Title, dto2.Messages, dto2.Item)
                    {
                        TitleFont = DEFAULT_TITLE_FONT,
                        MessageFont = dto2.Font ?? DEFAULT_MESSAGE_FONT,
                        NoShift = dto2.NoShift
                    };
                }
            }
            return null;
        }
    }
}
