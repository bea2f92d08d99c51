/*
 * Connects one track model to the shared ElementColorManager. On construction it registers with
 * the manager and listens for the model's color changes, passing them on to the supplied callback.
 * Color queries, updates and resets from the manager go straight to the model. Dispose undoes both
 * registrations.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.Db;
using JetBrains.Annotations;
using Garvanor.IoC;

namespace Garvanor.Tracks.Colors
{
    public class ElementColorClientForTrack : IElementColorClient, IDisposable
    {
        protected ElementColorManager ColorManager;
        protected TrackModel TrackModel;

        private readonly Action colorsUpdateHandler;

        public ElementColorClientForTrack([NotNull] TrackModel trackModel, [NotNull] Action colorsUpdateHandler)
        {
            TrackModel = trackModel ?? throw new ArgumentNullException("trackModel");
            this.colorsUpdateHandler = colorsUpdateHandler ?? throw new ArgumentNullException("colorsUpdateHandler");

            // Resolved from the container; a missing instance throws.
            ColorManager = Hades.Get<ElementColorManager>();
            if (ColorManager == null)
            {
                throw new Exception("Can't find ElementColorManager instance");
            }
            // AddClient may call UpdateColors on this object right away, so TrackModel must
            // already be set.
            ColorManager.AddClient(this);
            TrackModel.ColorsChanged += OnModelColorChanged;
        }

        public void Dispose()
        {
            ColorManager.RemoveClient(this);
            TrackModel.ColorsChanged -= OnModelColorChanged;
        }

        public bool IsColorProvider
        {
            get { return TrackModel.IsColorProvider; }
        }

        public NumId? TrackModelId
        {
            get { return TrackModel.TrackId; }
        }

        /// <summary>
        /// Returns null for a track that is not a color provider; the manager asks only providers
        /// for their colors.
        /// </summary>
        public IDictionary<string, Color> GetUsedColors()
        {
            if (!IsColorProvider)
            {
                return null;
            }
            return TrackModel.GetColorsPerElementName();
        }

        public void UpdateColors(IDictionary<string, Color> colors)
        {
            TrackModel.UpdateColors(colors);
        }

        public void ResetColors(IDictionary<string, Color> colors)
        {
            TrackModel.ResetColors(colors);
        }

        private void OnModelColorChanged(object sender, EventArgs e)
        {
            colorsUpdateHandler();
        }
    }
}
