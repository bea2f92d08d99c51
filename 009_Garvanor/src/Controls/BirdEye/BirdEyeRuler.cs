/*
 * Computes and draws a vertical ruler for a map range. UpdateMapCoordinates widens the model range
 * to a round working range. PixelHeight trims the pixel height to a working height that divides
 * evenly into tick pitches. Each change recalculates the scale in pixels per model unit and
 * rebuilds a tick list with one label per step. ModelToScreenY and ScreenToModelY convert through
 * the working start, the scale and the Y origin, and Render draws the line and the precomputed
 * ticks at X.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Common;
using Qualara.GUI;

#endregion

namespace Garvanor.Controls.BirdEye
{
    public class BirdEyeRuler
    {
        private const int MIN_NUM_RULER_TICKS = 5;

        private const int NUM_TICKS_INCREMENT = 5;

        private const int DEF_NUM_RULER_TICKS = 5;

        private const int MIN_TICK_PITCH = 10;

        private const int MAX_TICK_PITCH = 30;

        /// <summary>
        /// Usable height after trimming so ticks land on whole-pixel steps; raised to 50 when
        /// PixelHeight is 50 or less.
        /// </summary>
        private int pixelHeight;
        private int workingPixelHeight;

        private int pixelWidth;

        private double mapStart;

        private double mapEnd;

        /// <summary>
        /// Range rounded out from mapStart and mapEnd; conversions and ticks use these bounds, not
        /// the raw ones.
        /// </summary>
        private double workingMapStart;

        private double workingMapEnd;

        private String distanceUnit;

        private double scale;

        private readonly IList<BirdEyeRulerTick>
            ticks;

        /// <summary>
        /// Number of tick intervals; the tick list holds one more entry than this.
        /// </summary>
        private int numberRulerTicks;

        private int tickPixelPitch;

        public int X { get; set; }

        public int Y { get; set; }

        public int PixelHeight
        {
            get => pixelHeight;
            set
            {
                if (pixelHeight == value)
                    return;
                pixelHeight = value;
                OnPixelHeightChanged();
            }
        }

        public int PixelWidth
        {
            get => pixelWidth;
            set
            {
                if (pixelWidth == value)
                    return;
                pixelWidth = value;
                OnPixelWidthChanged();
            }
        }

        public double MapStart => mapStart;

        public double MapEnd => mapEnd;

        public String DistanceUnit => distanceUnit;

        public double Scale => scale;

        /// <summary>
        /// Returns a copy, so callers cannot change the stored ticks.
        /// </summary>
        public IList<BirdEyeRulerTick> Ticks => ticks.ToList();

        public BirdEyeRuler()
        {
            ticks = new List<BirdEyeRulerTick>();
        }

        /// <summary>
        /// Example: working start 0, scale 0.08, Y 10, model 2000 gives 160 + 10 = 170.
        /// </summary>
        public int ModelToScreenY(double modelCoord)
        {
            return (int)((modelCoord - workingMapStart) * scale) + Y;
        }

        public double ScreenToModelY(int yCoord)
        {
            return (yCoord - Y) / scale + workingMapStart;
        }

        /// <summary>
        /// Recalculates only when the start, end or unit actually changed. The working range is
        /// computed first because the scale and the ticks both read it.
        /// </summary>
        public void UpdateMapCoordinates(double newMapStart,
                                         double newMapEnd,
                                         String newDistanceUnit)
        {
            bool dirty = false;

            if (!QualaraUtil.DoublesEqual(mapStart,
                                      newMapStart))
            {
                mapStart = newMapStart;
                dirty = true;
            }

            if (!QualaraUtil.DoublesEqual(mapEnd,
                                      newMapEnd))
            {
                mapEnd = newMapEnd;
                dirty = true;
            }

            if (!string.Equals(distanceUnit, newDistanceUnit))
            {
                distanceUnit = newDistanceUnit;
                dirty = true;
            }

            if (!dirty)
                return;

            CalculateWorkingMapCoordinates();
            CalculateScale();
            CalculateTicks();
        }

        public void Render(Graphics gr,
                           Pen pen,
                           Brush brush)
        {
            // The line spans the working height, not PixelHeight.
            gr.DrawLine(pen,
                        X,
                        Y,
                        X,
                        Y + workingPixelHeight);

            foreach (BirdEyeRulerTick tick in ticks)
            {
                gr.DrawLine(pen,
                            X,
                            tick.PixelCoord,
                            X + tick.TickWidth,
                            tick.PixelCoord);

                gr.DrawString(tick.Text,
                              Globals.FontRuler,
                              brush,
                              X + tick.TickWidth + 2,
                              tick.PixelCoord);
            }
        }

        /// <summary>
        /// A 0..0 range gives an empty working range, which CalculateScale and CalculateTicks treat
        /// as nothing to draw. For a non-negative start, the start is rounded down to a multiple of
        /// the working length and the end is placed one length later: start 0 and end 3456 give
        /// length 4000 and the range 0..4000.
        /// </summary>
        protected void CalculateWorkingMapCoordinates()
        {
            if (QualaraUtil.DoublesEqual(mapStart,
                                     0.0) &&
                QualaraUtil.DoublesEqual(mapEnd,
                                     0.0))
            {
                workingMapStart = 0.0;
                workingMapEnd = 0.0;

                return;
            }

            double workingMapLength
                = CalculateWorkingMapLength(mapStart,
                                            mapEnd);

            if (mapStart >= 0.0)
            {
                workingMapStart = (int)(mapStart / workingMapLength)
                                  * (int)workingMapLength;
                workingMapEnd = workingMapStart + workingMapLength;
            }
            else
            {
                workingMapEnd = (int)(mapEnd / workingMapLength)
                                * (int)workingMapLength;
                workingMapStart = workingMapEnd - workingMapLength;
                if (mapEnd < 0.0)
                {
                    workingMapEnd = (int)(mapEnd / workingMapLength)
                                    * (int)workingMapLength;
                    workingMapStart = workingMapEnd - workingMapLength;
                }
                else
                {
                    workingMapStart = (int)(mapStart / workingMapLength
                                            * workingMapLength);
                    workingMapEnd = workingMapStart + workingMapLength;
                }
            }
        }

        /// <summary>
        /// Finds the first power of ten that reaches the length, drops one power and counts up in
        /// that step until the length is covered. For 3456, 10,000 is the first power to reach it,
        /// so the step is 1000 and the result is 4000. A length of 1 or less, including zero,
        /// returns 1.
        /// </summary>
        private static double CalculateWorkingMapLength(double mapStart,
                                                        double mapEnd)
        {
            double length = Math.Abs(mapEnd - mapStart);
            int magnitude = 1;
            while (true)
            {
                if (length / magnitude <= 1.0)
                    break;
                magnitude *= 10;
            }

            if (magnitude == 1)
                return 1.0;

            magnitude /= 10;
            int multiplier = 1;
            while (true)
            {
                int candidate = magnitude * multiplier;
                if (candidate >= length)
                    return candidate;
                ++multiplier;
            }
        }

        /// <summary>
        /// The working height is computed first because it also sets the tick count and pitch that
        /// the scale and ticks use.
        /// </summary>
        protected void OnPixelHeightChanged()
        {
            CalculateWorkingPixelHeight();
            CalculateScale();
            CalculateTicks();
        }

        /// <summary>
        /// Picks a tick count by halving or doubling from 5 until the pitch lies between 10 and 30
        /// pixels. It then lowers the height until it is a multiple of the pitch and the number of
        /// pitches is a multiple of 5. For 333 pixels the pitch goes 66, 33, then 16 with 20 ticks,
        /// and the height drops to 320. Heights of 50 or less become 50, with 5 ticks of 10 pixels.
        /// </summary>
        protected void CalculateWorkingPixelHeight()
        {
            workingPixelHeight = pixelHeight;

            int minPixelHeight
                = CalculateMinPixelHeight();

            if (workingPixelHeight <= minPixelHeight)
            {
                workingPixelHeight = minPixelHeight;
                numberRulerTicks = MIN_NUM_RULER_TICKS;
                tickPixelPitch = MIN_TICK_PITCH;
            }
            else
            {
                numberRulerTicks = DEF_NUM_RULER_TICKS;
                tickPixelPitch = workingPixelHeight / numberRulerTicks;

                while (true)
                {
                    if (tickPixelPitch < MIN_TICK_PITCH)
                        numberRulerTicks /= 2;
                    else if (tickPixelPitch <= MAX_TICK_PITCH)
                        break;
                    else
                        numberRulerTicks *= 2;

                    tickPixelPitch = workingPixelHeight / numberRulerTicks;
                }
            }

            while (true)
            {
                if (workingPixelHeight % tickPixelPitch == 0
                    && workingPixelHeight / tickPixelPitch % 5 == 0)
                    break;

                --workingPixelHeight;
            }
        }

        private int CalculateMinPixelHeight() => 50;

        protected void OnPixelWidthChanged()
        {
        }

        protected void CalculateScale()
        {
            if (QualaraUtil.DoublesEqual(workingMapStart,
                                     0.0) &&
                QualaraUtil.DoublesEqual(workingMapEnd,
                                     0.0))
            {
                scale = 0.0;

                return;
            }

            // Pixels per model unit; for bp the working length counts both ends, so 320 pixels
            // over 0..4000 bp gives 320 / 4001.
            scale = workingPixelHeight / CalculateWorkingMapLength();
        }

        /// <summary>
        /// Builds numberRulerTicks + 1 ticks starting at working start and Y. Each step adds
        /// working length / tick count in model units and tickPixelPitch in pixels. Labels come
        /// from a GraphUtil formatter chosen by step size and by whether the unit is bp.
        /// </summary>
        protected void CalculateTicks()
        {
            ticks.Clear();

            if (QualaraUtil.DoublesEqual(workingMapStart,
                                     0.0) &&
                QualaraUtil.DoublesEqual(workingMapEnd,
                                     0.0))
            {
                scale = 0.0;

                return;
            }

            double workingMapLength
                = CalculateWorkingMapLength();

            double str = workingMapLength / numberRulerTicks;
            Func<double,
                    string>
                formatter = GraphUtil.GetTickMarkFormatter(
                    str,
                    string.Equals(distanceUnit, "bp"));

            var mapCoord = workingMapStart;

            int pixCoord = Y;

            for (var index = 0;
                 index < numberRulerTicks + 1;
                 ++index)
            {
                ticks.Add(new BirdEyeRulerTick
                          {
                              ModelCoord = mapCoord,
                              PixelCoord = pixCoord,
                              Text = formatter(mapCoord),
                              TickWidth = 5
                          });

                mapCoord += str;
                pixCoord += tickPixelPitch;
            }
        }

        /// <summary>
        /// Measures the working range; for bp the difference gets 1 added so both endpoints count,
        /// and a 0..0 range measures 0.
        /// </summary>
        private double CalculateWorkingMapLength()
        {
            if (QualaraUtil.DoublesEqual(workingMapEnd,
                                     0.0) &&
                QualaraUtil.DoublesEqual(workingMapStart,
                                     0.0))
                return 0.0;

            double d = Math.Abs(workingMapEnd - workingMapStart);

            if (string.Equals(distanceUnit,
                              "bp",
                              StringComparison.InvariantCultureIgnoreCase))
                d += 1.0;
            return d;
        }
    }
}
