/*
 * Binds a color list to a GraphicsDX device and hands out Direct2D pen and brush sets for it.
 * ColorListDX takes its device from the parent control when that control is a GraphicsDXControl,
 * or else from the first GetColorAssets call. ColorAssetsDX records the window handle and factory
 * pointer of the 2D render target when it is built. GetAssets checks those values through
 * CheckTarget and drops a stale set before calling the base class again. Equality and hashing use
 * the colors, default color, alpha level count and minimum alpha, but not the device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using SharpDX.Direct2D1;
using Qualara.GUI;
using Qualara.Collections.Generic;

namespace TorleNex.GraphicsDX;

public class ColorListDX : AbstractColorList<IColorAssetsDX>, IColorListDX, IEquatable<ColorListDX>
{
    private GraphicsDX gdx = null;

    public ColorListDX(IList<Color> colors,
                     Color? defaultColor = null,
                     System.Windows.Forms.Control parentControl = null,
                     int alphaLevels = 32,
                     int minAlpha = 5) : base(colors, defaultColor, parentControl, alphaLevels, minAlpha) =>
        gdx = (parentControl as GraphicsDXControl)?.GraphicsDX;

    #region Equality comparer
    public bool Equals(ColorListDX other)
    {
        if (other is null)
            return false;

        // Two lists match when both are null, or when both hold the same colors in the same order;
        // a null list never matches a non-null one.
        if ((Colors == null && other.Colors == null ||
           (Colors != null && other.Colors != null && Colors.SequenceEqual(other.Colors))) &&
           DefaultColor.Equals(other.DefaultColor) &&
           AlphaLevels == other.AlphaLevels &&
           MinAlpha == other.MinAlpha)
            return true;

        return false;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        return obj is ColorListDX && Equals((ColorListDX)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // The ordered hash makes a reordered color list hash differently, which agrees with
            // the SequenceEqual test in Equals; unchecked lets the 397 products wrap instead of
            // throwing.
            int result = Colors != null ? Colors.GetOrderedHashCode() : 0;
            result = (result * 397) ^ DefaultColor.GetHashCode();
            result = (result * 397) ^ AlphaLevels.GetHashCode();
            result = (result * 397) ^ MinAlpha.GetHashCode();
            return result;
        }
    }
    #endregion

    protected override void DisposeLocalAssets(IColorAssetsDX assets) => ((ColorAssetsDX)assets).DisposeAssets();

    public override IColorAssetsDX GetAssets()
    {
        ColorAssetsDX assets = (ColorAssetsDX)base.GetAssets();

        // A set built for an earlier window or factory is released, together with LocalAssets when
        // that is a different object, and LocalAssets is cleared before the second base call.
        if (assets != null && !assets.CheckTarget())
        {
            assets.DisposeAssets();
            if (LocalAssets != assets)
                ((ColorAssetsDX)LocalAssets).DisposeAssets();
            LocalAssets = null;

            return base.GetAssets();
        }

        return assets;
    }

    protected override IColorAssetsDX CreateAssets(Color[] colors, Color defaultColor, int minAlpha, int alphaLevels, bool alwaysDispose) =>
        new ColorAssetsDX(gdx, colors, defaultColor, minAlpha, alphaLevels, alwaysDispose);

    public IColorAssetsDX GetColorAssets(GraphicsDX newGdx)
    {
        // Double-checked lock: the first caller's GraphicsDX becomes the bound device, and the
        // inner test stops a racing caller from overwriting it.
        if (gdx == null)
        {
            lock (this)
            {
                if (gdx == null)
                    gdx = newGdx;
            }
        }
        // Any other device gets an uncached set created with disposeAssets true; Colors is passed
        // as is when it is already an array, and copied with ToArray otherwise.
        if (gdx != newGdx)
            return new ColorAssetsDX(newGdx, (Colors as Color[]) ?? Colors?.ToArray(), DefaultColor, MinAlpha, AlphaLevels, true);
        else
            return GetAssets();
    }

    IList<Color> IColorListDX.Colors => Colors;

    int IColorListDX.Count => Count;

    Color IColorListDX.DefaultColor => DefaultColor;

    int IColorListDX.AlphaLevels => AlphaLevels;

    int IColorListDX.MinAlpha => MinAlpha;
}

public class ColorAssetsDX : AbstractAssets<IPenDX, IBrushDX>, IColorAssetsDX
{
    internal readonly GraphicsDX Gdx;
    private System.IntPtr targetHwnd;
    private System.IntPtr factory2DHwnd;

    public ColorAssetsDX(GraphicsDX gdx, Color[] colors, Color defaultColor, int minAlpha, int alphaLevels, bool disposeAssets) : base(colors, defaultColor, minAlpha, alphaLevels, disposeAssets)
    {
        Gdx = gdx;

        // Handles are recorded only for a GraphicsDX2D; for any other device both stay zero.
        if (Gdx is GraphicsDX2D gdx2D)
        {
            targetHwnd = (gdx2D.Target as WindowRenderTarget)?.Hwnd ?? System.IntPtr.Zero;
            factory2DHwnd = gdx2D.Target.Factory.NativePointer;
        }
    }

    #region Brush creation
    protected override IBrushDX CreateBrush(Color color) => Gdx.CreateBrush(color);

    protected override IPenDX CreatePen(Color color, int width = 1) => Gdx.CreatePen(color, width);
    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int ResolveColorIndex(int colorIndex) => GetColorIndex(colorIndex);

    /// <summary>
    /// True means the set can still be used. A target that is not a window render target, or no 2D
    /// device at all, passes; a window target passes only while its Hwnd and factory pointer equal
    /// those recorded in the constructor.
    /// </summary>
    public bool CheckTarget()
    {
        RenderTarget target = ((Gdx as GraphicsDX2D)?.Target);
        WindowRenderTarget window = target as WindowRenderTarget;
        if (window == null)
            return true;

        if (window.Hwnd != targetHwnd ||
            factory2DHwnd != target.Factory.NativePointer)
            return false;

        return true;
    }
}
