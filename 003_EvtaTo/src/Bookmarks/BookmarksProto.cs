/*
 * Registers the bookmark types with a protobuf-net runtime model, giving each member an explicit
 * field number so serializing them does not depend on attributes on those types. IBookmark is
 * mapped with Bookmark as subtype 1, so a value declared as the interface, as in UpdateBookmark,
 * round-trips as a Bookmark.
 */
using NorveRel.Bookmarks;
using EvtaTo.Util;
using ProtoBuf.Meta;

namespace EvtaTo.Bookmarks
{
    public class BookmarksProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            var bookmarkMetaType = model.Add(typeof(Bookmark), true);
            // Field numbers identify members in serialized data, so renumbering or reusing one
            // makes data already written with this model read differently.
            bookmarkMetaType.AddField(1, "BookmarkFullHashId").IsRequired = false;
            bookmarkMetaType.AddField(2, "CreationTime").IsRequired = true;
            bookmarkMetaType.AddField(3, "Label").IsRequired = true;
            bookmarkMetaType.AddField(4, "Description").IsRequired = false;
            bookmarkMetaType.AddField(5, "Category").IsRequired = false;
            bookmarkMetaType.AddField(6, "StateVersion").IsRequired = false;
            bookmarkMetaType.AddField(7, "ModifiedTime").IsRequired = false;

            var iBookmarkMetaType = model.Add(typeof(IBookmark), true);
            iBookmarkMetaType.AddSubType(1, typeof(Bookmark));
            var bookmarkDataMetaType = model.Add(typeof(BookmarkData), true);
            bookmarkDataMetaType.AddField(1, "Bookmark").IsRequired = false;
            bookmarkDataMetaType.AddField(2, "StateData").IsRequired = false;
            bookmarkDataMetaType.AddField(3, "ImageData").IsRequired = false;

            var bookmarkDaoStatusMetaType = model.Add(typeof(BookmarkDaoStatus), true);
            bookmarkDaoStatusMetaType.AddField(1, "Available").IsRequired = true;
        }
    }
}
