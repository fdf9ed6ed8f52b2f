using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WsVsto.Forms.Components
{
    /// <summary>
    /// One hour cell of the busy board: the busy minutes are painted as bars across its width.
    /// </summary>
    public class TimeLabel : Label
    {
        private static readonly Brush BusyBrush = new SolidBrush(Color.FromArgb(0, 120, 215));
        private readonly List<Model.TimeMinutesRange> _ranges;

        public TimeLabel(List<Model.TimeMinutesRange> ranges)
        {
            _ranges = ranges;
            Dock = DockStyle.Fill;
            Margin = Padding.Empty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var range in _ranges)
            {
                int left = Width * range.From / 60;
                e.Graphics.FillRectangle(BusyBrush, left, 0, Width * range.To / 60 - left, Height);
            }
        }
    }
}
