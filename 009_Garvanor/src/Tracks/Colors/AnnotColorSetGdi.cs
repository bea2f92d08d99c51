/*
 * Draws exons with GDI texture brushes cached by color. The constructor registers four builders,
 * one for each mix of vertical or horizontal orientation and direct or reverse direction; vertical
 * textures use size 15 and horizontal ones 31. GetExonBrush maps its two flags to one of the
 * stored builder indices and fetches the brush for a color. Each texture is drawn with a darker
 * contrast pen.
 */
using System.Drawing;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;
using Garvanor.Elements.Tracks;

namespace Garvanor.Tracks.Colors
{
    public class AnnotColorSetGdi : ColorSetGdi
    {
        /// <summary>
        /// Indices returned by RegisterAssetBuilder; GetExonBrush uses them to pick a builder.
        /// </summary>
        private readonly int verDirBuilderIndex;
        private readonly int verRevBuilderIndex;

        private readonly int horDirBuilderIndex;
        private readonly int horRevBuilderIndex;
        private const int BRUSH_SIZE = 15;

        public AnnotColorSetGdi(int maxAssetCount = 512) : base(maxAssetCount)
        {
            verDirBuilderIndex = RegisterAssetBuilder(color =>
            {
                return CreateExonTexture(color, BRUSH_SIZE, true, true);
            });

            verRevBuilderIndex = RegisterAssetBuilder(color =>
            {
                return CreateExonTexture(color, BRUSH_SIZE, true, false);
            });

            horDirBuilderIndex = RegisterAssetBuilder(color =>
            {
                return CreateExonTexture(color, 31, false, true);
            });

            horRevBuilderIndex = RegisterAssetBuilder(color =>
            {
                return CreateExonTexture(color, 31, false, false);
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TextureBrush GetExonBrush([NotNull] System.IDisposable borrowedAssets, Color color, bool vertical, bool direct)
        {
            int index;
            if (vertical)
            {
                index = direct ? verDirBuilderIndex : verRevBuilderIndex;
            }
            else
            {
                index = direct ? horDirBuilderIndex : horRevBuilderIndex;
            }

            return GetAsset<TextureBrush>(borrowedAssets, color, index);
        }

        public static TextureBrush CreateExonTexture(Color color, int brushSize, bool isVertical, bool isDirect)
        {
            // The pen exists only for the CreateTexture call.
            using (var pen = new Pen(GetContrastColor(color)))
            {
                return GuiUtils.CreateTexture(brushSize, color, pen, isVertical, isDirect, false);
            }
        }

        /// <summary>
        /// Uses the same darker shade GenericBpTrack uses for elements, so exon patterns match
        /// those elements.
        /// </summary>
        public static Color GetContrastColor(Color color)
        {
            return GenericBpTrack.GetDarkerColorForElement(color);
        }
    }
}
