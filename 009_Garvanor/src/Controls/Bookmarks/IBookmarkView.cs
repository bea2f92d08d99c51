/*
 * Bookmark view with a name and a settable parent controller, updated through BookmarkUpdateArgs.
 */
namespace Garvanor.Controls.Bookmarks
{
    public interface IBookmarkView
    {
        string Name { get; }
        BookmarkMgmtController ParentController { get; set; }

        void Update(BookmarkUpdateArgs args);
    }
}
