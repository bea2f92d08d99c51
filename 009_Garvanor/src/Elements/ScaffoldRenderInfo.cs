/*
 * Holds the pens and brushes that scaffold elements paint with, in two colour sets for direct and
 * opposite orientation plus a background brush. The instance owns these objects and releases them
 * in Dispose.
 */
using System;
using System.Drawing;

namespace Garvanor.Elements
{
  /// <summary>
  /// The fields are readonly, so the set is fixed at construction; to change colours, build a new
  /// instance and dispose the old one.
  /// </summary>
  public class ScaffoldRenderInfo : IDisposable
  {
    #region Properties

    public readonly Brush HighlightDirBrush;
    public readonly Brush HighlightOppBrush;
    public readonly Brush DirBrush;
    public readonly Brush OppBrush;
    public readonly Pen DirPen;
    public readonly Pen OppPen;
    public readonly Brush BackBrush;

    #endregion

    #region Constructor

    public ScaffoldRenderInfo(Brush highlightDirBrush, Brush highlightOppBrush, Brush dirBrush, Brush oppBrush, Pen dirPen, Pen oppPen, Brush backBrush)
    {
      HighlightDirBrush = highlightDirBrush;
      HighlightOppBrush = highlightOppBrush;
      DirBrush = dirBrush;
      OppBrush = oppBrush;
      DirPen = dirPen;
      OppPen = oppPen;
      BackBrush = backBrush;
    }
    #endregion

    /// <summary>
    /// Every non-null pen and brush is disposed, so elements still holding this instance must not
    /// paint with it afterwards.
    /// </summary>
    public void Dispose()
    {
      if (HighlightDirBrush != null) HighlightDirBrush.Dispose();
      if (HighlightOppBrush != null) HighlightOppBrush.Dispose();
      if (DirBrush != null) DirBrush.Dispose();
      if (OppBrush != null) OppBrush.Dispose();
      if (DirPen != null) DirPen.Dispose();
      if (OppPen != null) OppPen.Dispose();
      if (BackBrush != null) BackBrush.Dispose();
    }
  }
}
