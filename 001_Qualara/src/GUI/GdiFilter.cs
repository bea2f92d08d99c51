/*
 * Makes brushes, pens and colors whose alpha is scaled by a shared FilterParameters alpha. Every
 * brush and pen it makes is kept in a list, and Dispose releases them together. Alpha is read on
 * each call, so a later change to it only affects objects made afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Qualara.GUI
{
    public class GdiFilter : IDisposable
    {
        private readonly FilterParameters parameters;
        private readonly List<Brush> brushes = new List<Brush>();
        private readonly List<Pen> pens = new List<Pen>();

        public GdiFilter(FilterParameters parameters)
        {
            this.parameters = parameters;
        }

        public Brush GetSolidBrush(Color colr)
        {
            // Integer math truncates: Alpha 128 with a color alpha of 255 gives 128*255/255 = 128;
            // with a color alpha of 100 it gives 50.
            var res = new SolidBrush(Color.FromArgb(parameters.Alpha * colr.A / 255, colr));
            brushes.Add(res);
            return res;
        }

        public Pen GetPen(Color colr, int width = 1)
        {
            var res = new Pen(Color.FromArgb(parameters.Alpha * colr.A / 255, colr), width);
            pens.Add(res);
            return res;
        }

        public Color GetColor(Color baseColor)
        {
            // No GDI object is made here, so nothing is tracked for disposal.
            return Color.FromArgb((byte)(parameters.Alpha / 255f * baseColor.A), baseColor);
        }

        public void Dispose()
        {
            brushes.ForEach(b => b.Dispose());
            pens.ForEach(p => p.Dispose());
        }
    }
}
