using NorveRel.Bookmarks;
using EvtaTo.Util;
using ProtoBuf.Meta;

namespace EvtaTo.Bookmarks
{
    /// <summary>
    /// Field numbers are the wire identity of bookmark members; renumbering one breaks data already
    /// serialized with this model.
    /// </summary>
    public class BookmarksProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            var metaType = model.Add(typeof(Bookmark), true);
            metaType.AddField(1, "BookmarkFullHashId").IsRequired = false;
            // CreationTime and Label are required: protobuf-net always writes them and will not
            // read data that lacks them.
            metaType.AddField(2, "CreationTime").IsRequired = true;
            metaType.AddField(3, "Label").IsRequired = true;
            metaType.AddField(4, "Description").IsRequired = false;
            metaType.AddField(5, "Category").IsRequired = false;
            metaType.AddField(6, "StateVersion").IsRequired = false;
            metaType.AddField(7, "ModifiedTime").IsRequired = false;

            // Registers Bookmark as the subtype of the interface, so values typed as IBookmark, as
            // in UpdateBookmark, serialize and deserialize as Bookmark.
            var metaType2 = model.Add(typeof(IBookmark), true);
            metaType2.AddSubType(1, typeof(Bookmark));
            var metaType3 = model.Add(typeof(BookmarkData), true);
            metaType3.AddField(1, "Bookmark").IsRequired = false;
            metaType3.AddField(2, "StateData").IsRequired = false;
            metaType3.AddField(3, "ImageData").IsRequired = false;

            var metaType4 = model.Add(typeof(BookmarkDaoStatus), true);
            // Required, so a status is never read without this flag.
            metaType4.AddField(1, "Available").IsRequired = true;
        }
    }
}
