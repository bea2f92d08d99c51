/*
 * Static helpers for the bookmark screens. Two methods open ManageBookmarksForm, one to create a
 * bookmark from a host and one to preview a bookmark by its hash; each uses
 * Hades.Get<BookmarkMgmtController>() when no controller is passed. The other two methods work on
 * images: one resizes an image into a box, and one shows a thumbnail whose background matches its
 * corner pixels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Qualara.Collections.Generic;
using Qualara.Common;

using NorveRel.Bookmarks;

using TorleNex.ErrorMessageController;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using Garvanor.Forms.Bookmarks;
using Garvanor.IoC;
using Garvanor.Properties;
using System.Drawing.Drawing2D;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Drawing.Text;
using System.Drawing.Imaging;

namespace Garvanor.Controls.Bookmarks {
	public static class BookmarkUtilities {
	    /// <summary>
	    /// The host supplies the new bookmark and any errors. A null result means there is nothing
	    /// to create, so no dialog opens. Otherwise an edit-mode form is shown modally, owned by
	    /// the host only if the host is a Control.
	    /// </summary>
	    public static void ShowCreateBookmarkForm(IBookmarkHost host, BookmarkMgmtController controller = null) {
	        var params_ = host.CreateBookmark();
	        if (params_ is null) {
	            return;
	        }

	        var newBookmark = params_?.Bookmark;

	        using (var mainForm = ManageBookmarksForm.CreateInEditMode(controller ?? Hades.Get<BookmarkMgmtController>(), newBookmark)) {
	            mainForm.Text = @"Create Bookmark";
	            mainForm.PropertiesTitle = @"New Bookmark Properties";
	            mainForm.ConfirmButtonText = @"Create";
	            mainForm.Icon = Resources.bookmark_add_ico;
	            mainForm.BookmarkCategory = host.BookmarkCategory;
	            // Errors reported by the host are handed to the form so it can show them with the
	            // new bookmark.
	            if (params_?.Errors != null) {
	                mainForm.AddSingleBookmarkRelatedErrors(params_.Errors);
	            }

	            mainForm.ShowDialog(host as Control);
	        }
	    }

	    /// <summary>
	    /// Opens the bookmark identified by bookmarkHash in a preview-mode form, which offers Open
	    /// and Cancel buttons.
	    /// </summary>
	    public static void ShowOpenBookmarkForm(Control control, string bookmarkHash, BookmarkMgmtController controller = null) {
	        var mainForm = ManageBookmarksForm.CreateInPreviewMode(controller ?? Hades.Get<BookmarkMgmtController>(), bookmarkHash);
	        mainForm.Text = @"Open Bookmark";
	        mainForm.ConfirmButtonText = @"&Open";
	        mainForm.CloseButtonText = @"&Cancel";


	        // We intentionally make this non-modal. It's not meant to be a user experience
	        // in which a task is performed, but rather a way to merely peep and optionally
	        // apply a saved state.
#pragma warning disable IDE0067
	        mainForm.Show(control);
#pragma warning restore IDE0067
	    }

	    /// <summary>
	    /// When keepAspectRatio is false, the image is stretched to exactly width x height.
	    /// Otherwise the returned bitmap takes the fitted size, which can be smaller than width x
	    /// height in one dimension.
	    /// </summary>
	    public static Image ResizeImage(Image image, int width, int height, bool keepAspectRatio = true) {
	        var destRect = new Rectangle(0, 0, width, height);
	        Bitmap destImage;
	        if (keepAspectRatio) {
	            var destExpectedRatio = (float) width / height;
	            var srcExpectedRatio = (float) image.Width / image.Height;
	            // For a 100x100 target and a 200x100 source, 1 > 2 is false, so the result is
	            // 100x50. For a 100x200 source, 1 > 0.5 is true, so the result is 50x100.
	            destRect.Size = destExpectedRatio > srcExpectedRatio ? new Size((int) (srcExpectedRatio * height), height) : new Size(width, (int) (width / srcExpectedRatio));
	        }

	        destImage = new Bitmap(destRect.Width, destRect.Height);

	        // Mono's GDI+ gives a new bitmap no resolution (0 dpi), which SetResolution refuses.
	        if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
	            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

	        using (var graphics = Graphics.FromImage(destImage))
	        {
	            // SourceCopy writes source pixels, including alpha, straight over the destination.
	            // The HighSpeed settings trade quality for speed.
	            graphics.CompositingMode = CompositingMode.SourceCopy;
	            graphics.CompositingQuality = CompositingQuality.HighSpeed;
	            graphics.SmoothingMode = SmoothingMode.HighSpeed;
	            graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;

	            using (var wrapMode = new ImageAttributes())
	            {
	                // Mirrored wrapping keeps edge sampling inside the source image, so no outside
	                // colour is blended into the border pixels.
	                wrapMode.SetWrapMode(WrapMode.TileFlipXY);
	                graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
	            }
	        }

	        return destImage;
	    }

	    /// <summary>
	    /// For a Bitmap, the method tallies the four corner colours. If at least two corners share
	    /// a colour, the most frequent one becomes the box background. For example, three white
	    /// corners and one black give two distinct colours, so the background becomes white. If all
	    /// four corners differ, the background is not changed.
	    /// </summary>
	    public static void ShowThumbnail(PictureEdit imageBox, Image image) {
	        imageBox.Image = image;
	        if (image != null && image.Width > 0 && image.Height > 0) {
	            if (image is Bitmap bmp) {
	                var scalarDict = new SafeDictionary<Color, int>();
	                scalarDict[bmp.GetPixel(0, 0)]++;
	                scalarDict[bmp.GetPixel(bmp.Width - 1, 0)]++;
	                scalarDict[bmp.GetPixel(bmp.Width - 1, bmp.Height - 1)]++;
	                scalarDict[bmp.GetPixel(0, bmp.Height - 1)]++;

	                if (scalarDict.Count < 4) {
	                    imageBox.BackColor = scalarDict.ArgMax(kvp => kvp.Value).Key;
	                }
	            }
	        }
	    }
	}
}
