using System;

namespace Garvanor.Controls.Collapse
{
	/// <summary>
	/// Keeps a collapse panel's vertical measures: the pitch of its shelves (levels), the scale
	/// applied to that pitch, the paddings, and the panel height with its bounds. The best-fit
	/// height is the top padding, one pitch per level and the bottom padding, within
	/// [MinPanelHeight, MaxPanelHeight]. Every change raises PropertiesChanged.
	/// </summary>
	public class CollapsePanelHeightController
	{
		/// <summary>A base shelf pitch and the bounds that scaling keeps it in.</summary>
		public class ShelfPitchInfo
		{
			public readonly int Pitch;
			public readonly int MinPitch;
			public readonly int MaxPitch;

			/// <summary>With no bounds given, the pitch does not scale.</summary>
			public ShelfPitchInfo(int pitch, int? minPitch = null, int? maxPitch = null)
			{
				Pitch = pitch;
				MinPitch = Math.Min(minPitch ?? pitch, pitch);
				MaxPitch = Math.Max(maxPitch ?? pitch, pitch);
			}
		}

		/// <summary>A scale and its bounds.</summary>
		public class ScaleInfo
		{
			public readonly float Scale;
			public readonly float MinScale;
			public readonly float MaxScale;

			public ScaleInfo(float scale, float minScale, float maxScale)
			{
				Scale = scale;
				MinScale = Math.Min(minScale, scale);
				MaxScale = Math.Max(maxScale, scale);
			}
		}

		/// <summary>The measures to change; those left null stay as they are.</summary>
		public class HeightControllerProperties
		{
			public ShelfPitchInfo ShelfPitchInfo { get; set; }
			public ScaleInfo ScaleInfo { get; set; }
			public int? ShelfTopOffset { get; set; }
			public int? MinShelfTopOffset { get; set; }
			public int? BottomPadding { get; set; }
			public int? MinPanelHeight { get; set; }
			public int? PanelHeight { get; set; }
			public int? MaxNumberOfLevels { get; set; }
		}

		private const float DEFAULT_MIN_SCALE = 0.25f;
		private const float DEFAULT_MAX_SCALE = 4f;
		private const int DEFAULT_SHELF_PITCH = 20;

		private ShelfPitchInfo pitchInfo = new ShelfPitchInfo(DEFAULT_SHELF_PITCH, 1, DEFAULT_SHELF_PITCH * (int)DEFAULT_MAX_SCALE);
		private float scale = 1f;
		private float minScale = DEFAULT_MIN_SCALE;
		private float maxScale = DEFAULT_MAX_SCALE;
		private bool doScale = true;
		private int shelfTopPadding;
		private int minShelfTopPadding;
		private int bottomPadding;
		private int minPanelHeight;
		private int panelHeight;
		private int? maxNumberOfLevels;

		public object Owner { get; }

		public event EventHandler PropertiesChanged;

		public CollapsePanelHeightController(object owner)
		{
			Owner = owner;
		}

		/// <summary>The pitch of one shelf: the base pitch times the scale, within its bounds.</summary>
		public int ShelfPitch
		{
			get
			{
				var pitch = (int)Math.Round(pitchInfo.Pitch * (doScale ? scale : 1f));
				return Math.Max(pitchInfo.MinPitch, Math.Min(pitchInfo.MaxPitch, pitch));
			}
			set
			{
				pitchInfo = new ShelfPitchInfo(value, Math.Min(pitchInfo.MinPitch, value), Math.Max(pitchInfo.MaxPitch, value));
				OnPropertiesChanged();
			}
		}

		public int ElementHeight => ShelfPitch;

		public int ShelfTopPadding
		{
			get => shelfTopPadding;
			set { shelfTopPadding = Math.Max(minShelfTopPadding, value); OnPropertiesChanged(); }
		}

		public int BottomPadding
		{
			get => bottomPadding;
			set { bottomPadding = Math.Max(0, value); OnPropertiesChanged(); }
		}

		public float Scale
		{
			get => scale;
			set { scale = Math.Max(minScale, Math.Min(maxScale, value)); OnPropertiesChanged(); }
		}

		public float MinScale
		{
			get => minScale;
			set { minScale = value; if (scale < value) scale = value; OnPropertiesChanged(); }
		}

		public float MaxScale
		{
			get => maxScale;
			set { maxScale = value; if (scale > value) scale = value; OnPropertiesChanged(); }
		}

		/// <summary>When off, the pitch is the base pitch whatever the scale.</summary>
		public bool DoScale
		{
			get => doScale;
			set { doScale = value; OnPropertiesChanged(); }
		}

		public int PanelHeight => panelHeight;

		public int MinPanelHeight
		{
			get => minPanelHeight;
			set { minPanelHeight = Math.Max(0, value); panelHeight = Clamp(panelHeight); OnPropertiesChanged(); }
		}

		/// <summary>The height that shows every level; null while the number of levels is unknown.</summary>
		public int? MaxPanelHeight =>
			maxNumberOfLevels.HasValue
				? Math.Max(minPanelHeight, shelfTopPadding + maxNumberOfLevels.Value * ShelfPitch + bottomPadding)
				: null;

		public void Update(HeightControllerProperties properties)
		{
			if (properties == null) return;
			if (properties.ShelfPitchInfo != null) pitchInfo = properties.ShelfPitchInfo;
			if (properties.ScaleInfo != null)
			{
				minScale = properties.ScaleInfo.MinScale;
				maxScale = properties.ScaleInfo.MaxScale;
				scale = properties.ScaleInfo.Scale;
			}
			if (properties.MinShelfTopOffset.HasValue) minShelfTopPadding = properties.MinShelfTopOffset.Value;
			if (properties.ShelfTopOffset.HasValue) shelfTopPadding = properties.ShelfTopOffset.Value;
			shelfTopPadding = Math.Max(minShelfTopPadding, shelfTopPadding);
			if (properties.BottomPadding.HasValue) bottomPadding = Math.Max(0, properties.BottomPadding.Value);
			if (properties.MinPanelHeight.HasValue) minPanelHeight = Math.Max(0, properties.MinPanelHeight.Value);
			if (properties.MaxNumberOfLevels.HasValue) maxNumberOfLevels = Math.Max(0, properties.MaxNumberOfLevels.Value);
			if (properties.PanelHeight.HasValue) panelHeight = properties.PanelHeight.Value;
			panelHeight = Clamp(panelHeight);
			OnPropertiesChanged();
		}

		/// <summary>Sets the panel height, kept within its bounds.</summary>
		public void UpdateHeight(int height)
		{
			panelHeight = Clamp(height);
			OnPropertiesChanged();
		}

		/// <summary>Makes the panel just tall enough for all its levels, when their number is known.</summary>
		public void ResizeToBestFit()
		{
			var best = MaxPanelHeight;
			if (best.HasValue)
			{
				UpdateHeight(best.Value);
			}
		}

		public void IncrementScaleAndSize(float increment)
		{
			scale = Math.Max(minScale, Math.Min(maxScale, scale + increment));
			ResizeToBestFit();
			OnPropertiesChanged();
		}

		public void MaximizePanelScaleAndHeight()
		{
			scale = maxScale;
			ResizeToBestFit();
			OnPropertiesChanged();
		}

		public void MinimizePanelScaleAndHeight()
		{
			scale = minScale;
			ResizeToBestFit();
			OnPropertiesChanged();
		}

		private int Clamp(int height)
		{
			var max = MaxPanelHeight;
			if (max.HasValue && height > max.Value) height = max.Value;
			return Math.Max(minPanelHeight, height);
		}

		private void OnPropertiesChanged()
		{
			PropertiesChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
