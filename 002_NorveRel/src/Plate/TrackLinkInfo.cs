/*
 * Describes a link between two map items, with the clicked one first, and keys it by a token built
 * from both map ids. The token puts the smaller id first, so a link compares and hashes the same
 * whichever of the two items was clicked.
 */
using System;
using NorveRel.CommonModels;

namespace NorveRel.Plate {
    public class TrackLinkInfo
    {
        public readonly IMapItem ClickedMapItem1, MapItem2;
        public string Token { get; private set; }
        public  TrackLinkInfo(MapItem clickedMapItemmapItem1, MapItem mapItem2)
        {
            ClickedMapItem1 = clickedMapItemmapItem1;
            MapItem2 = mapItem2;
            Token = CreateToken(clickedMapItemmapItem1.MapId, mapItem2.MapId);
        }


        /// <summary>
        /// Example: ids 7 and 3 give "3_7", and ids 3 and 7 give "3_7" as well; equal ids fall to
        /// the second branch and give that id twice.
        /// </summary>
        string CreateToken(Qualara.Db.NumId plateId1, Qualara.Db.NumId plateId2)
        {
            Qualara.Db.NumId value;
            if ( plateId1 < plateId2) {
                value = plateId1;
                return value.ToString() + "_" + plateId2.ToString();
            }
            value = plateId2;
            return value.ToString() + "_" + plateId1.ToString();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a derived type never equals an
            // instance of this type.
            if (obj.GetType() != GetType()) return false;
            return Equals((TrackLinkInfo)obj);
        }

        protected bool Equals(TrackLinkInfo other)
        {
            return string.Equals(Token, other.Token);
        }

        public override int GetHashCode()
        {
            return Token?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return "Clicked:"+ClickedMapItem1.MapId+" "+ClickedMapItem1.MapName+"  " +MapItem2.MapId +" "+ MapItem2.MapName;
        }
    }
}
