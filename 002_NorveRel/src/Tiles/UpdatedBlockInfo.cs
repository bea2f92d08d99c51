using System;

namespace NorveRel.Tiles
{
    /// <summary>
    /// Names a tile block that a builder has written: the map and the tile's start. Two infos are
    /// equal when both agree, so a block swapped out twice is recorded once.
    /// </summary>
    public class UpdatedBlockInfo : IEquatable<UpdatedBlockInfo>
    {
        public int TileStart { get; }
        public string MapName { get; }

        public UpdatedBlockInfo(int tileStart, string mapName)
        {
            TileStart = tileStart;
            MapName = mapName;
        }

        public bool Equals(UpdatedBlockInfo other)
        {
            return other != null && TileStart == other.TileStart && string.Equals(MapName, other.MapName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UpdatedBlockInfo);
        }

        public override int GetHashCode()
        {
            return TileStart * 397 ^ (MapName?.GetHashCode() ?? 0);
        }
    }
}
