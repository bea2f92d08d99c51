namespace LandaNor.Properties {
    using System.Drawing;
    using System.IO;

    /// <summary>
    ///   The images of this assembly. Each is an embedded file beside this one (see LandaNor.csproj),
    ///   read once and kept.
    /// </summary>
    internal class Resources {

        private static Bitmap spinnerSmall;

        internal Resources() {
        }

        /// <summary>
        ///   A small animated spinner, shown while something loads.
        /// </summary>
        internal static Bitmap spinner_small {
            get {
                return spinnerSmall ?? (spinnerSmall = GetBitmap("spinner-small.gif"));
            }
        }

        private static Bitmap GetBitmap(string fileName) {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("LandaNor.Properties." + fileName)) {
                // An animated image reads its frames from the stream as it plays, so it gets a
                // stream of its own that stays open.
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                return new Bitmap(copy);
            }
        }
    }
}
