using System;
using System.Diagnostics;
using System.Globalization;

namespace EvtaTo.Search.SolrSearch
{
    /// <summary>
    /// Counts the items (and a size, such as the rows read for them) that a long run has done
    /// against the items it has to do, and writes progress lines from a format whose arguments are,
    /// for <see cref="GetLogString"/>: {0} items done, {1} percent done, {2} time left, {3}{4}
    /// items per second with its K/M multiplier, {5}{6} size per second with its multiplier, {7}
    /// size; for <see cref="GetFinalLogString"/>: {0} items, {1}{2} items per second, {3} size,
    /// {4} percent, {5}{6} size per second, {7} time taken. Paused time is not counted.
    /// </summary>
    public class ProgressCalculator
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private long lastUpdateMillis;
        private long itemsCount;

        public long ProcessedItems { get; private set; }

        public long ProcessedSize { get; private set; }

        public void Reset()
        {
            ProcessedItems = ProcessedSize = itemsCount = lastUpdateMillis = 0;
            stopwatch.Restart();
        }

        public void SetItemsCount(long count) => itemsCount = count;

        public void SetProcessedItems(long processed) => ProcessedItems = processed;

        public void AddItem(long count) => ProcessedItems += count;

        public void AddSize(long size) => ProcessedSize += size;

        public void Pause() => stopwatch.Stop();

        public void Resume() => stopwatch.Start();

        /// <summary>True, once in each given period, when a progress line is due.</summary>
        public bool OnUpdate(int periodMillis)
        {
            var now = stopwatch.ElapsedMilliseconds;
            if (now - lastUpdateMillis < periodMillis)
                return false;
            lastUpdateMillis = now;
            return true;
        }

        /// <summary>Percent of the items done, 0 while their number is not known.</summary>
        public double GetPercentage() => itemsCount > 0 ? Math.Min(100.0, ProcessedItems * 100.0 / itemsCount) : 0;

        public string GetElapsedTimeString() => MillisecToTime(stopwatch.ElapsedMilliseconds);

        public string GetLogString(string format)
        {
            Shorten(PerSecond(ProcessedItems), out var itemRate, out var itemUnit);
            Shorten(PerSecond(ProcessedSize), out var sizeRate, out var sizeUnit);
            return string.Format(CultureInfo.InvariantCulture, format, ProcessedItems, GetPercentage(), GetEta(),
                itemRate, itemUnit, sizeRate, sizeUnit, ProcessedSize);
        }

        public string GetFinalLogString(string format)
        {
            Shorten(PerSecond(ProcessedItems), out var itemRate, out var itemUnit);
            Shorten(PerSecond(ProcessedSize), out var sizeRate, out var sizeUnit);
            return string.Format(CultureInfo.InvariantCulture, format, ProcessedItems, itemRate, itemUnit, ProcessedSize,
                GetPercentage(), sizeRate, sizeUnit, GetElapsedTimeString());
        }

        /// <summary>Hours, minutes, seconds and milliseconds, e.g. 01:02:03.004.</summary>
        public static string MillisecToTime(long millis)
        {
            var t = TimeSpan.FromMilliseconds(millis);
            return $"{(long) t.TotalHours:D2}:{t.Minutes:D2}:{t.Seconds:D2}.{t.Milliseconds:D3}";
        }

        /// <summary>The number with K (thousands) or M (millions) where it is that large, e.g. 1.5K.</summary>
        public static string ToShorterWithMultiplicatorKM(long value)
        {
            Shorten(value, out var shortValue, out var unit);
            return shortValue.ToString(unit.Length == 0 ? "0" : "0.##", CultureInfo.InvariantCulture) + unit;
        }

        private double PerSecond(long count)
        {
            var seconds = stopwatch.Elapsed.TotalSeconds;
            return seconds > 0 ? count / seconds : 0;
        }

        private string GetEta()
        {
            var rate = PerSecond(ProcessedItems);
            if (itemsCount <= 0 || rate <= 0)
                return "--:--:--";
            return MillisecToTime((long) (Math.Max(0, itemsCount - ProcessedItems) / rate * 1000));
        }

        private static void Shorten(double value, out double shortValue, out string unit)
        {
            if (Math.Abs(value) >= 1e6)
            {
                shortValue = value / 1e6;
                unit = "M";
            }
            else if (Math.Abs(value) >= 1e3)
            {
                shortValue = value / 1e3;
                unit = "K";
            }
            else
            {
                shortValue = value;
                unit = "";
            }
        }
    }
}
