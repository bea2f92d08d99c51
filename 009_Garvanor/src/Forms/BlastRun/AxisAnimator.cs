using System;
using System.Diagnostics;
using System.Windows.Forms;
using Qualara.Common.Axis;
using Qualara.GUI.Animation;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Moves a ModelAxis's view state toward a target over a given time, on the ticks of a
	/// WinForms timer. Each tick sets the axis to the state for the elapsed fraction and then calls
	/// the tick callback, which repaints. The timer belongs to the caller: the animator only starts,
	/// stops and listens to it.
	/// </summary>
	public class AxisAnimator : IDisposable
	{
		private readonly ModelAxis axis;
		private readonly Action onTick;
		private readonly Timer timer;
		private readonly Stopwatch watch = new Stopwatch();
		private Func<double, ModelAxis.ViewState> path;
		private int durationMillis;

		public AxisAnimator(ModelAxis axis, Action onTick, Timer timer)
		{
			this.axis = axis;
			this.onTick = onTick;
			this.timer = timer;
			this.timer.Tick += this.timer_Tick;
		}

		public bool IsRunning => path != null;

		/// <summary>
		/// Moves from the axis's current state straight to endState.
		/// </summary>
		public void StartLinear(ModelAxis.ViewState endState, int durationMillis)
		{
			Start(new[] { axis.GetState(), endState }, durationMillis);
		}

		/// <summary>
		/// Moves from the axis's current state to startState in the first half of the time, then on
		/// to endState in the second half.
		/// </summary>
		public void StartBounce(ModelAxis.ViewState startState, ModelAxis.ViewState endState, int durationMillis)
		{
			Start(new[] { axis.GetState(), startState, endState }, durationMillis);
		}

		private void Start(ModelAxis.ViewState[] points, int durationMillis)
		{
			this.path = AnimationUtils.BuildLinearInterpolation(points, Interpolate);
			this.durationMillis = Math.Max(1, durationMillis);
			watch.Restart();
			timer.Start();
		}

		/// <summary>
		/// Scale and the model coordinate at pixel 0 change linearly, so the view glides without
		/// the jumps that a linear scroll offset gives while the scale changes.
		/// </summary>
		private static ModelAxis.ViewState Interpolate(ModelAxis.ViewState a, ModelAxis.ViewState b, double t)
		{
			if (a.IsEmpty || b.IsEmpty) return t < 1 ? a : b;
			var pixPerUnit = a.PixPerUnit + (b.PixPerUnit - a.PixPerUnit) * t;
			var modelA = a.ScrollOffsetPix / a.PixPerUnit;
			var modelB = b.ScrollOffsetPix / b.PixPerUnit;
			var model = modelA + (modelB - modelA) * t;
			return new ModelAxis.ViewState(pixPerUnit, (long)Math.Round(model * pixPerUnit));
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			if (path == null) return;
			var t = watch.ElapsedMilliseconds / (double)durationMillis;
			axis.SetState(path(Math.Min(1, t)));
			if (t >= 1) Stop();
			onTick?.Invoke();
		}

		private void Stop()
		{
			path = null;
			watch.Stop();
			timer.Stop();
		}

		public void Dispose()
		{
			if (path != null) Stop();
			timer.Tick -= this.timer_Tick;
		}
	}
}
