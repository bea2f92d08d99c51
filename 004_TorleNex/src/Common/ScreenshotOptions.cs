/*
 * Holds screenshot output settings (pixel size, output path, aspect-ratio handling), compares and
 * hashes them by value, and turns them into a flat JSON-like string and back with ToString and
 * TryParse. FitToScreen works out a size for a given aspect ratio from explicit screen dimensions
 * or from the primary screen's bounds. Parsing starts from the default 1920x1080 instance, so keys
 * left out of the input keep those defaults.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace TorleNex.Common
{
    /// <summary>
    /// Represents a set of screenshot options.
    /// </summary>
    public class ScreenshotOptions : IEquatable<ScreenshotOptions>, ICloneable
    {
        /// <summary>
        /// Characters that TryParse trims from the whole input string before splitting it into
        /// properties.
        /// </summary>
        private static readonly char[] BRACES = {'{', '}'};
        private static readonly char[] PROPERTY_SEP = {','};
        private static readonly char[] VALUE_SEP = {':'};
        /// <summary>
        /// Trimmed from each key, so both the quotes and any surrounding spaces are removed.
        /// </summary>
        private static readonly char[] QUOTES = {'\"', ' '};

        /// <summary>
        /// Gets or sets the width, in pixels, of the resulting image file.
        /// </summary>
        public int WidthPix { get; set; }

        /// <summary>
        /// Gets or sets the height, in pixels, of the resulting image file.
        /// </summary>
        public int HeightPix { get; set; }

        /// <summary>
        /// Gets or sets the path where the image file will be created.
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// Gets or sets whether to preserve the width/height aspect ratio of the resulting image file.
        /// </summary>
        public bool PreserveAspectRatio { get; set; }

        /// <summary>
        /// Gets or sets the width/height ratio used when PreserveAspectRatio is set to true.
        /// </summary>
        public double AspectRatio { get; set; }

        /// <summary>
        /// True only when both dimensions are zero; a zero in just one dimension does not count as
        /// empty.
        /// </summary>
        public bool IsEmpty => this.WidthPix == 0 && this.HeightPix == 0;

        public ScreenshotOptions(int width, int height)
        {
            this.WidthPix = width;
            this.HeightPix = height;
            this.OutputPath = string.Empty;
            this.PreserveAspectRatio = true;
            // Floating-point division, so a height of 0 gives infinity (or NaN when the width is
            // also 0) rather than throwing.
            this.AspectRatio = (double)this.WidthPix / this.HeightPix;
        }

        public ScreenshotOptions() : this(1920, 1080) { }

        public bool Equals(ScreenshotOptions other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // OutputPath is compared ordinally, and AspectRatio uses double.Equals, so two NaN
            // ratios count as equal.
            return this.WidthPix == other.WidthPix
                   && this.HeightPix == other.HeightPix
                   && string.Equals(this.OutputPath, other.OutputPath)
                   && this.PreserveAspectRatio == other.PreserveAspectRatio
                   && this.AspectRatio.Equals(other.AspectRatio);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact-type check means an instance of a derived type never equals a base
            // instance, even with identical values.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ScreenshotOptions)obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the 397 multiplications wraps around instead of throwing. The hash
            // mixes the same five properties that Equals compares, so equal instances hash alike.
            unchecked
            {
                var hashCode = this.WidthPix;

                hashCode = (hashCode * 397) ^ this.HeightPix;
                hashCode = (hashCode * 397) ^ (this.OutputPath != null ? this.OutputPath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.PreserveAspectRatio.GetHashCode();
                hashCode = (hashCode * 397) ^ this.AspectRatio.GetHashCode();

                return hashCode;
            }
        }

        /// <summary>
        /// Returns a string representation of the screenshot options in JSON format.
        /// </summary>
        public override string ToString()
        {
            // The bool is written as "True" or "False", which bool.TryParse reads back in either
            // case. AspectRatio uses the invariant culture so that TryParse can read it regardless
            // of locale.
            return $"{{\"{nameof(WidthPix)}\":{this.WidthPix},\"{nameof(HeightPix)}\":{this.HeightPix},\"{nameof(OutputPath)}\":\"{this.OutputPath}\",\"{nameof(PreserveAspectRatio)}\":{this.PreserveAspectRatio},\"{nameof(AspectRatio)}\":{this.AspectRatio.ToString(CultureInfo.InvariantCulture)}}}";
        }

        public static bool TryParse(string s, out ScreenshotOptions options)
        {
            if (string.IsNullOrEmpty(s))
            {
                options = null;
                return false;
            }

            // Starts from the 1920x1080 defaults. For example, "{\"WidthPix\":800}" yields
            // 800x1080 and keeps the default ratio of 1920/1080.
            options = new ScreenshotOptions();
            // Only the outer braces are trimmed, so "{\"WidthPix\":800}" becomes
            // "\"WidthPix\":800" before it is split on commas.
            var properties = s.Trim(BRACES).Split(PROPERTY_SEP, StringSplitOptions.RemoveEmptyEntries);
            var result = false;
            foreach (var property in properties)
            {
                // The split happens at the first colon, so a value such as a drive-letter path
                // keeps its own colons.
                var colonIdx = property.IndexOf(':');
                if (colonIdx != -1 && colonIdx < property.Length)
                {
                    var key = property.Substring(0, colonIdx).Trim(QUOTES);
                    var value = property.Substring(colonIdx + 1);
                    if (value.StartsWith("\"") && value.EndsWith("\""))
                    {
                        // Math.Max keeps a lone quote character, which both starts and ends with a
                        // quote, from producing a negative length; it becomes an empty string.
                        value = value.Substring(1, Math.Max(0, value.Length - 2));
                    }

                    // Unknown keys are ignored. The result becomes true as soon as any known key
                    // parses, so partial input still succeeds.
                    switch (key)
                    {
                        case "WidthPix":
                            if (int.TryParse(value, out var width))
                            {
                                result = true;
                                options.WidthPix = width;
                            }

                            break;
                        case "HeightPix":
                            if (int.TryParse(value, out var height))
                            {
                                result = true;
                                options.HeightPix = height;
                            }

                            break;
                        case "OutputPath":
                            options.OutputPath = value;
                            result = true;
                            break;
                        case "PreserveAspectRatio":
                            if (bool.TryParse(value, out var preserveAspectRatio))
                            {
                                options.PreserveAspectRatio = preserveAspectRatio;
                                result = true;
                            }

                            break;
                        case "AspectRatio":
                            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var aspectRatio))
                            {
                                options.AspectRatio = aspectRatio;
                                result = true;
                            }

                            break;
                    }
                }
            }

            return result;
        }

        public object Clone()
        {
            // A shallow copy. Every property is a value type or a string, so the clone shares no
            // mutable state with the original.
            return this.MemberwiseClone();
        }

        public static ScreenshotOptions FitToScreen(int aspectWidth,
                                                    int aspectHeight,
                                                    int screenWidth,
                                                    int screenHeight)
        {
            // Each argument is clamped to at least 1, which keeps the divisions below from
            // dividing by zero.
            aspectWidth = Math.Max(1, aspectWidth);
            aspectHeight = Math.Max(1, aspectHeight);
            screenWidth = Math.Max(1, screenWidth);
            screenHeight = Math.Max(1, screenHeight);

            var aspectRatio = (double)aspectWidth / aspectHeight;
            int width;
            int height;
            // For wide or square ratios the width fills the screen width. For 4:3 on 1920x1080
            // that gives 1920 wide and (int)(1920/1.333...) = 1440 high; the height is not checked
            // against the screen height.
            if (aspectWidth >= aspectHeight)
            {
                width = screenWidth;
                height = (int)(screenWidth / aspectRatio);
            }
            else
            {
                // For tall ratios the height fills the screen height. For 9:16 on 1920x1080 the
                // width is (int)(1080*0.5625) = 607, because the cast truncates 607.5.
                width = (int)(screenHeight * aspectRatio);
                height = screenHeight;
            }

            // The initializer replaces the ratio from the constructor with the exact requested
            // ratio, rather than one recomputed from the truncated pixel sizes.
            return new ScreenshotOptions(Math.Max(1, width), Math.Max(1, height))
            {
                AspectRatio = aspectRatio,
                PreserveAspectRatio = true
            };
        }

        public static ScreenshotOptions FitToScreen(int aspectWidth, int aspectHeight)
        {
            // Uses the pixel size of the primary display's full bounds.
            var screenBounds = Screen.PrimaryScreen.Bounds;
            return FitToScreen(aspectWidth, aspectHeight, screenBounds.Width, screenBounds.Height);
        }
    }
}
