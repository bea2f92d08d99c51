/*
 * Builds the pens and brushes that a transcript view draws with, taking them from one GraphicsDX
 * instance. Most colours come in a strong form and a "Light" form, made from the same base colour
 * with a lower alpha. Colours come from the caller's pen and exon colours, TranscriptView
 * constants and a few fixed system colours. CreatePen and CreateBrush record each created object
 * in a set. Dispose releases that set only when the constructor's flag allows it or when
 * Dispose(true) forces it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.Collections.Generic;
using TorleNex.GraphicsDX;

namespace Garvanor.Controls {

	// internal class
	internal class TranscriptViewAssets : IDisposable {

		/// <summary>
		/// Every pen and brush produced by CreatePen or CreateBrush, kept so that Dispose can
		/// release them all.
		/// </summary>
		private readonly HashSet<IDisposable> disposables;

		private readonly GraphicsDX Gdx;
		/// <summary>
		/// When false, the parameterless Dispose leaves the objects alive, and only Dispose(true)
		/// releases them.
		/// </summary>
		private readonly bool dispose;

		// creating Pen objects
		public readonly IPenDX RegularPen;
		public readonly IPenDX LightRegularPen;
		public readonly IPenDX HairLinePen;
		public readonly IPenDX BalloonTextPen;
		public readonly IPenDX BalloonOutlinePen; 
		public readonly IPenDX LabelTextPen;
		public readonly IPenDX LightLabelTextPen;
		public readonly IPenDX HighlightedExonPen;
		public readonly IPenDX LightHighlightedExonPen;

		// creating Brush objects
		public readonly IBrushDX SelectedExonBrush;
		public readonly IBrushDX LightSelectedExonBrush;
		public readonly IBrushDX ExonBrush;
		public readonly IBrushDX LightExonBrush;
		public readonly IBrushDX CdsBrush;
		public readonly IBrushDX LightCdsBrush;
		public readonly IBrushDX BalloonBackgroundBrush;
		public readonly IBrushDX BalloonShadowBrush;
		public readonly IBrushDX BalloonTextBrush;
		public readonly IBrushDX LabelUnitedTextBrush;
		public readonly IBrushDX SelectedGeneBackgroundBrush;
		public readonly IBrushDX LightSelectedGeneBackgroundBrush;
		public readonly IBrushDX HighlightedExonBrush;
		public readonly IBrushDX LightHighlightedExonBrush;
		public readonly IBrushDX GeneNameBrush;
		public readonly IBrushDX LightGeneNameBrush;

		public TranscriptViewAssets(GraphicsDX g, Color penColor, Color exonBrushColor, bool dispose) {
			this.disposables = new HashSet<IDisposable>();
			this.Gdx = g;
			this.dispose = dispose;


			this.RegularPen = this.CreatePen(penColor);
			// FromArgb(alpha, color) keeps the RGB and replaces the alpha. Alpha 30 gives 30/255,
			// about 12% opacity, which is the level used by most Light variants.
			this.LightRegularPen = this.CreatePen(Color.FromArgb(30, penColor));
			this.HairLinePen = this.CreatePen(TranscriptView.HAIR_LINE_COLOR);
			// One pen object is shared by both fields, so it is recorded and disposed only once.
			this.BalloonTextPen = this.LabelTextPen = this.CreatePen(TranscriptView.TEXT_COLOR);
			this.BalloonOutlinePen = this.CreatePen(Color.DarkGray);
			this.LightLabelTextPen = this.CreatePen(Color.FromArgb(30, TranscriptView.TEXT_COLOR));
			// These are 2-unit-wide pens, while every other pen uses CreatePen's default width of
			// 1.
			this.HighlightedExonPen = this.CreatePen(Color.FromArgb(150, TranscriptView.HIGHLIGHTED_EXON_COLOR), 2);
			this.LightHighlightedExonPen = this.CreatePen(Color.FromArgb(30, TranscriptView.HIGHLIGHTED_EXON_COLOR), 2);
			this.CdsBrush = this.CreateBrush(Color.FromArgb(150, penColor));
			this.LightCdsBrush = this.CreateBrush(Color.FromArgb(30, penColor));
			// Exon fill alphas are 250 when selected and 50 normally. Their light variants are 60
			// and 30, so a light selected exon still stands out over a light plain one.
			this.SelectedExonBrush = this.CreateBrush(Color.FromArgb(250, exonBrushColor));
			this.LightSelectedExonBrush = this.CreateBrush(Color.FromArgb(60, exonBrushColor));
			this.ExonBrush = this.CreateBrush(Color.FromArgb(50, exonBrushColor));
			this.LightExonBrush = this.CreateBrush(Color.FromArgb(30, exonBrushColor));
			this.BalloonBackgroundBrush = this.CreateBrush(Color.Cornsilk);
			this.BalloonShadowBrush = this.CreateBrush(Color.FromArgb(50, Color.DimGray));
			this.BalloonTextBrush = this.CreateBrush(TranscriptView.TEXT_COLOR);
			this.LabelUnitedTextBrush = this.CreateBrush(TranscriptView.UNITED_LABELS_TEXT_COLOR);
			this.SelectedGeneBackgroundBrush = this.CreateBrush(Color.FromArgb(100, Color.LightSkyBlue));
			this.LightSelectedGeneBackgroundBrush = this.CreateBrush(Color.FromArgb(30, Color.LightSkyBlue));
			this.HighlightedExonBrush = this.CreateBrush(Color.FromArgb(150, TranscriptView.HIGHLIGHTED_EXON_COLOR));
			this.LightHighlightedExonBrush = this.CreateBrush(Color.FromArgb(30, TranscriptView.HIGHLIGHTED_EXON_COLOR));
			this.GeneNameBrush = this.CreateBrush(Color.FromArgb(150, TranscriptView.TEXT_COLOR));
			this.LightGeneNameBrush = this.CreateBrush(Color.FromArgb(30, TranscriptView.TEXT_COLOR));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private IBrushDX CreateBrush(Color color) {
			// The brush is recorded before it is returned, so no brush made here escapes disposal
			// tracking.
			var brush = this.Gdx.CreateBrush(color);
			this.disposables.Add(brush);
			return brush;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private IPenDX CreatePen(Color color, float width = 1.0f) {
			var pen = this.Gdx.CreatePen(color, width);
			this.disposables.Add(pen);
			return pen;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void Dispose() => this.Dispose(false);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal void Dispose(bool force) {
			// Returns without releasing anything when disposal was neither allowed at construction
			// nor forced.
			if (!this.dispose && !force)
				return;
			// Each recorded object is disposed and the set is then cleared, so a repeated call
			// finds nothing left to dispose.
			this.disposables?.ForEach(d => d?.Dispose());
			this.disposables?.Clear();
		}
	}
}
