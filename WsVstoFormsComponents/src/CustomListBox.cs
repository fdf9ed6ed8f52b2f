/*
 * Owner-drawn list box that gives each row its own height from its measured text plus fixed
 * margins, then paints that text. MeasureItem and DrawItem pick the text the same way: the item
 * cast to string, or the control's Name when the designer shows an empty list. Outside the
 * designer, an empty list measures and draws nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WsVsto.Forms.Components
{
    /// <summary>
    /// 項目の文字列に合わせて高さを決めて描画するオーナードローのリストボックス
    /// </summary>
    class CustomListBox : ListBox
    {
        /// <summary>
        /// Added to the measured width and used as the x offset of the drawn text.
        /// </summary>
        private static readonly int ItemMarginLeft = 2;
        /// <summary>
        /// Applied both above and below the text, so text placed at this top offset sits centered
        /// in its row.
        /// </summary>
        private static readonly int ItemMarginY = 8;

        public CustomListBox()
        {
            // OwnerDrawVariable makes MeasureItem fire per item, so rows can differ in height.
            DrawMode = DrawMode.OwnerDrawVariable;
            this.DrawItem += new DrawItemEventHandler(this.CustomListBox_DrawItem);
            this.MeasureItem += new MeasureItemEventHandler(this.CustomListBox_MeasureItem);
        }

        private void CustomListBox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            ListBox lb = sender as ListBox;

            if (false == DesignMode && 0 >= lb.Items.Count)
            {
                // デザイナ上以外で処理項目がなければ終了
                return;
            }

            string str;
            if (true == DesignMode && 0 >= lb.Items.Count)
            {
                // 項目数が無ければそのままコントロール名
                // リストのエクセプション回避
                str = this.Name;
            }
            else
            {
                // The cast throws if an item is not a string.
                str = (string)lb.Items[e.Index];
            }

            SizeF sf = e.Graphics.MeasureString(str, lb.Font);
            // The height is truncated before the margins are added; for example, 15.7 becomes 15 +
            // 16 = 31.
            e.ItemHeight = (int)sf.Height + 2 * ItemMarginY;                   // 上下にマージン
            e.ItemWidth = (int)sf.Width + ItemMarginLeft;
        }

        private void CustomListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            ListBox lb = sender as ListBox;

            if (false == DesignMode && 0 >= lb.Items.Count)
            {
                // デザイナ上以外で処理項目がなければ終了
                return;
            }

            string str;
            if (true == DesignMode && 0 >= lb.Items.Count)
            {
                // 項目数が無ければそのままコントロール名
                // リストのエクセプション回避
                str = this.Name;
            }
            else
            {
                str = (string)lb.Items[e.Index];
            }

            // 背景を描画（選択されていたら、青で塗りつぶされる）
            e.DrawBackground();

            // 文字列を描画する
            if (DrawItemState.Selected == (e.State & DrawItemState.Selected))
            {
                // 選択されている行は白で文字列描画
                e.Graphics.DrawString(str, lb.Font,
                    SystemBrushes.HighlightText,
                    e.Bounds.Left + ItemMarginLeft, e.Bounds.Top + ItemMarginY
                    );
            }
            else
            {
                // The brush is created on each draw and disposed by using, unlike the shared
                // system brush in the selected branch.
                using (var brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(
                     str,
                     lb.Font,
                     brush,
                     e.Bounds.Left + ItemMarginLeft, e.Bounds.Top + ItemMarginY);
                }
            }

            // フォーカスのある項目にフォーカスの四角を描く
            e.DrawFocusRectangle();
        }
    }
}
