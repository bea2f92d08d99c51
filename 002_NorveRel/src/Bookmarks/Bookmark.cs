/*
 * Holds one bookmark's metadata, image and state, and supports copying and value comparison. Clone
 * gives a copy with its own image and state, while Equals and GetHashCode both use the same three
 * members, so equal bookmarks hash alike.
 */
using System;
using System.Drawing;
using Qualara.Common;

namespace NorveRel.Bookmarks
{
    public class Bookmark : IBookmark, ICloneable
    {
        private string _description = string.Empty;

        public string BookmarkFullHashId { get; set; }

        public string Category { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime? ModifiedTime { get; set; }

        public string Label { get; set; }

        public string Description
        {
            get { return _description; }
            set
            {
                // A null description is stored as an empty string.
                var safeVal = value ?? string.Empty;
                if(!safeVal.Equals(_description)) _description = safeVal;
            }
        }

        public Image Image { get; set; }

        public IBookmarkState BookmarkState { get; set; }

        public int StateVersion { get; set; }

        public object Clone()
        {
            // MemberwiseClone is shallow, so the image and state would be shared without the two
            // clones below.
            var clonedBkm = (Bookmark) MemberwiseClone();
            if(Image != null) clonedBkm.Image = (Image) Image.Clone();
            // The state's Clone must return an IBookmarkState, or this cast throws InvalidCastException.
            if(BookmarkState != null) clonedBkm.BookmarkState = (IBookmarkState) BookmarkState.Clone();
            return clonedBkm;
        }

        public override bool Equals(object obj)
        {
            if(obj == null) return false;
            if(ReferenceEquals(this, obj)) return true;
            // Exact type match is required, so a subclass instance never equals a base Bookmark.
            return obj.GetType() == GetType() && Equals((Bookmark) obj);
        }

        protected bool Equals(Bookmark other)
        {
            // Label, Category, Description, Image, ModifiedTime and StateVersion play no part in
            // equality.
            return Equals(BookmarkFullHashId, other.BookmarkFullHashId) &&
                   Equals(CreationTime, other.CreationTime) &&
                   Equals(BookmarkState, other.BookmarkState);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = QualaraUtil.GetHashCode(BookmarkFullHashId);
                // Unchecked lets the multiply by 397 wrap on overflow.
                hashCode = (hashCode * 397) ^ CreationTime.GetHashCode();
                hashCode = (hashCode * 397) ^ QualaraUtil.GetHashCode(BookmarkState);
                return hashCode;
            }
        }
    }
}
