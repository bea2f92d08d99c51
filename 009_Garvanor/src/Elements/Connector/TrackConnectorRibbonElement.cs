/*
 * Handles hover and right-click for a connector ribbon that draws nothing itself, and holds the
 * static ribbon transparency that the static constructor reads from settings. IsHit passes a point
 * to the base hit test only on the first check after the right mouse button is released; every
 * other check reports no hit. The balloon shows the ribbon's display name. Entering highlights the
 * element and sets status text, and leaving clears both.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using NorveRel.Plate;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;

namespace Garvanor.Elements.Connector;

using Balloon = LandaNor.Balloon.Balloon;

[Obsolete("Is now only used for static methods/properties")]
public class TrackConnectorRibbonElement : AbstractBaseElement, IBalloonEnabled
{
    private static Color HighlightColor;
    private static int _alpha;

    public const int MAX_ALPHA = 220;
    public const int MIN_ALPHA = 10;

    public static int Alpha
    {
        get => _alpha;
        // Stores value * 8 / MIN_ALPHA in integer math; a setting of 100 gives 80, and 5 gives 4.
        set => _alpha = value * 8 / MIN_ALPHA;
    }

    static TrackConnectorRibbonElement()
    {
        HighlightColor = Color.Yellow;
        Alpha = Properties.Settings.Default.ConnectorTransparency;
    }

    [NotNull]
    internal readonly TrackConnectorRibbon Model;

    private int lastAlpha = 255;
    /// <summary>
    /// Set when a hit test runs while the right button is held; cleared by the next hit test or on
    /// mouse leave.
    /// </summary>
    private bool lastRmb;

    public TrackConnectorRibbonElement(TrackConnectorRibbon model)
    {
        Model = model;
        HitType = HitTypes.MouseOver | HitTypes.RightClick;
    }

    public override void RaiseRightClicks(object sender, MouseEventArgs args)
    {
        var stageControl = Parent;
    }

    internal void HandleMouseEnter()
    {
        IsHighlighted = true;

        // Below MIN_ALPHA the element stays highlighted but shows no status text and does not
        // repaint.
        if (lastAlpha < MIN_ALPHA)
        {
            return;
        }

        MainForm.SetStatusText(Model.DisplayName + " (right-click for details)");
        Invalidate();
    }

    internal void HandleMouseLeave()
    {
        lastRmb = false;

        if (!IsHighlighted)
        {
            return;
        }

        IsHighlighted = false;
        MainForm.SetStatusText(string.Empty);
        Invalidate();
    }

    #region IBalloonEnabled Members

    public Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
    {
        return BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto { Message = GetBalloonText() }, balloon);
    }

    private string GetBalloonText()
    {
        // Returns null for a missing name; otherwise the name followed by a line break.
        if (string.IsNullOrEmpty(Model.DisplayName)) return null;

        var sb = new StringBuilder();
        sb.AppendLine(Model.DisplayName);
        return sb.ToString();
    }

    #endregion

    public override bool ContainsPoint(Point p)
    {
        return false;
    }

    public override bool IsChildHit(Point p, ChildHitArgs args)
    {
        return false;
    }

    public override bool IsHit(Point p)
    {
        // While the right button is down, the hit is deferred and recorded for the next check.
        if ((Control.MouseButtons & MouseButtons.Right) != 0)
        {
            lastRmb = true;
            return false;
        }

        if (lastRmb)
        {
            lastRmb = false;
        }
        else
        {
            return false;
        }

        return base.IsHit(p);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override void Render(PaintEventArgs args)
    {
    }

    /// <summary>
    /// The name comes from the model, and the setters of these overrides ignore their value.
    /// </summary>
    public override string Name
    {
        get => Model.DisplayName;
        set { }
    }

    public override Brush BackBrush
    {
        get => null;
        set { }
    }

    public override Brush HighlightBrush
    {
        get => null;
        set { }
    }

    public override Control DrawingControl
    {
        get => Parent.DrawingControl;
        set { }
    }

    public override int ZIndex
    {
        get => 0;
        set { }
    }
}
