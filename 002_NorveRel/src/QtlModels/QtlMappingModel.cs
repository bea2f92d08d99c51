/*
 * Represents one placement of a QTL on a map: a required Span, an optional ExtensionSpan and
 * per-mapping LOD data. MaxSpan merges the two spans lazily and caches the result until either
 * span setter assigns a different value. GetPositionsDependingOnOpenEndType turns the span and the
 * QTL's peak fraction into start, peak and end, hiding what the QTL's OpenEnded setting marks
 * open.
 */
using Qualara.Common;
using Qualara.Db;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace NorveRel.QtlModels
{
	public class QtlMappingModel
	{
		private IntervalD _span;
		[NotNull]
		public IntervalD Span
		{
			get { return _span; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(Span));
				}
				// Clearing _maxSpan makes MaxSpan rebuild; editing the existing IntervalD in place
				// does not clear it.
				if (_span != value)
				{
					_span = value;
					_maxSpan = null;
				}
			}
		}
		private IntervalD _extensionSpan;
		[IgnoreDataMember]
		public IntervalD ExtensionSpan
		{
			get { return _extensionSpan; }
			set
			{
				// Null is allowed here and means no extension.
				if (_extensionSpan != value)
				{
					_extensionSpan = value;
					_maxSpan = null;
				}
			}
		}
		[NotNull]
		public QtlModel Qtl { get; set; }
		
		public NumId MappingId { get; set; }
		
		public double? PrecisePeakPos { get; set; }

		public double? Lod { get; set; }

		public string LodCode { get; set; }
		
		public QtlMappingModel()
		{
			Span = new IntervalD();
		}

		[IgnoreDataMember]
		public double Length1 => Span.Length + 1;

		private IntervalD _maxSpan;

		[IgnoreDataMember]
		public IntervalD MaxSpan
		{
			get
			{
				if (_maxSpan == null)
				{
					// A copy keeps Span itself unchanged, and only valid extension ends widen it:
					// Span [10,20] with extension start 5 and an invalid end gives [5,20].
					_maxSpan = (IntervalD)Span.Clone();
					if (ExtensionSpan != null)
					{
						if (ExtensionSpan.IsStartValid)
						{
							_maxSpan.Start = Math.Min(_maxSpan.Start, ExtensionSpan.Start);
						}
						if (ExtensionSpan.IsEndValid)
						{
							_maxSpan.End = Math.Max(_maxSpan.End, ExtensionSpan.End);
						}
					}
				}
				return _maxSpan;
			}
		}

		[IgnoreDataMember]
		public bool HasFlankingMarkers => !string.IsNullOrEmpty(Qtl.LeftMarkerName) || !string.IsNullOrEmpty(Qtl.RightMarkerName);

		public double? GetLod()
		{
			// The mapping's own LOD wins over the QTL's average; both may be null.
			return Lod ?? Qtl.AvgLod;
		}

		public static readonly IEqualityComparer<QtlMappingModel> DefaultQtlMappingModelEqualityComparer = new QtlMappingModelEqualityComparer();
		private class QtlMappingModelEqualityComparer : IEqualityComparer<QtlMappingModel>
		{
			public bool Equals(QtlMappingModel x, QtlMappingModel y)
			{
				if (ReferenceEquals(x, y))
				{
					return true;
				}
				if (x == null || y == null)
				{
					return false;
				}
				return x.MappingId == y.MappingId;
			}

			public int GetHashCode(QtlMappingModel obj)
			{
				return obj.MappingId.GetHashCode();
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void GetPositionsDependingOnOpenEndType(out double? start, out double? peak, out double? end)
		{
			if (_span == null)
			{
				end = peak = start = null;
				return;
			}
			start = _span.IsStartValid ? _span.Start : null;
			end = _span.IsEndValid ? _span.End : null;
			// Span [100,200] with PeakPos 0.3 gives peak 130; a null PeakPos makes peak null.
			peak = _span.IsValid ? _span.Start + (Qtl.PeakPos * _span.Length) : null;
			double? peakOrStart = start ?? peak;
			double? peakOrEnd = end ?? peak;
			// For span [100,200]: OpenStart yields peak 100, end 200; OpenEnd yields start 100,
			// peak 200; OpenBoth yields only peak 100. When the kept values coincide, the
			// duplicate peak is dropped.
			switch (Qtl.OpenEnded)
			{
				case QtlModel.OpenEndType.OpenStart:
					if (peakOrStart != null && peakOrEnd != null && QualaraUtil.DoublesEqual(peakOrStart.Value, peakOrEnd.Value))
					{
						peakOrStart = null;
					}
					start = null;
					peak = peakOrStart;
					end = peakOrEnd;
					break;
				case QtlModel.OpenEndType.OpenEnd:
					if (peakOrStart != null && peakOrEnd != null && QualaraUtil.DoublesEqual(peakOrStart.Value, peakOrEnd.Value))
					{
						peakOrEnd = null;
					}
					start = peakOrStart;
					peak = peakOrEnd;
					end = null;
					break;
				case QtlModel.OpenEndType.OpenBoth:
					peak = start ?? end;
					start = end = null;
					break;
				case QtlModel.OpenEndType.None:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
