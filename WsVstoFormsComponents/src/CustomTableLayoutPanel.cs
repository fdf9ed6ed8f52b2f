/*
 * A double-buffered TableLayoutPanel whose row count can be reset so that every row gets one fixed
 * pixel height.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace WsVsto.Forms.Components
{
    public class CustomTableLayoutPanel : TableLayoutPanel
    {
        public CustomTableLayoutPanel()
        {
            this.DoubleBuffered = true;
        }

        [Description("Double buffer")]
        [DefaultValue(true)]
        public bool DBuffer
        {
            get => DoubleBuffered;
            set => DoubleBuffered = value;
        }
        public void ApplyRowCount(int count, int rowHeight)
        {
            // An unchanged count returns early, so a new rowHeight is not applied then.
            if (RowCount == count) { return; }

            RowCount = count;

            if (RowCount > count) { return; }

            // Every existing style is overwritten, and styles are added up to count; e.g. one
            // style with count 3 means one replaced and two added.
            for (int i = 0; i < RowStyles.Count; i++)
            {
                RowStyles[i] = new RowStyle(SizeType.Absolute, rowHeight);
            }
            for (int i = RowStyles.Count; i < count; i++)
            {
                RowStyles.Add(new RowStyle(SizeType.Absolute, rowHeight));
            }
        }
    }
}
