/*
 * PaintEventArgs with an added key/value bag for passing extra data to renderers. Reading a
 * missing key returns null, and assigning to a key replaces any earlier value.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace Garvanor.Elements
{
    public class PaintRequest : PaintEventArgs
    {
        private readonly IDictionary<object, object> Arguments;

        public PaintRequest([NotNull] Graphics graphics, Rectangle clipRect)
            : base(graphics, clipRect)
        {
            this.Arguments = new Dictionary<object, object>();
        }

        public object this[object key] {
            get {
                object value;
                return this.Arguments.TryGetValue(key, out value) ? value : null;
            }
            set { this.Arguments[key] = value; }
        }
    }
}
