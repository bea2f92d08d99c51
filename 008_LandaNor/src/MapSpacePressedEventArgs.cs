using NorveRel.Tree;

using System;
using System.Windows.Forms;

namespace LandaNor
{
  /// <summary>
  /// EventArgs for space key pressed event on a map row
  /// </summary>
  public class MapSpacePressedEventArgs : EventArgs
  {
    /// <summary>
    /// Readonly fields fix the map item and row at construction; handlers cannot swap them.
    /// </summary>
    public readonly MapGridViewItem Map;
    public readonly DataGridViewRow Row;

    /// <summary>
    /// No null checks, so either argument may arrive null.
    /// </summary>
    public MapSpacePressedEventArgs ( MapGridViewItem map, DataGridViewRow row )
    {
      Map = map;
      Row = row;
    }
  }
}
