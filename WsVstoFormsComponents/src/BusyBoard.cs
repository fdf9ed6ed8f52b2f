/*
 * Shows one day of free/busy data as a grid of hour columns beside a list of participant names,
 * each in its own scrolling pane. SetData clears both tables, writes hour headers, records each
 * distinct user's intervals while adding them to a per-hour combined list, then fills the names
 * list and draws one row per user plus the combined row. Each interval is clipped to the chosen
 * day and split into per-hour minute ranges that become TimeLabel cells. Row count, column width
 * and the names pane's horizontal bar are recomputed after data changes and on resize, and scroll
 * handlers keep both panes' vertical offsets equal.
 */
using GraphQL.Formatter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WsVsto.Forms.Components
{
    /// <summary>
    /// Hour grid of busy times for one day. Row 0 holds hour headers, row 1 the combined row for
    /// all participants, and each participant follows from row 2, with the names list beside it.
    /// </summary>
    public class BusyBoard : UserControl
    {
        /// <summary>
        /// Lower bound applied by AutoSizeColumns, so the grid grows wider than its pane and
        /// scrolls instead of shrinking hour columns below this width.
        /// </summary>
        private static readonly int MIN_COL_WIDTH = 58;

        /// <summary>
        /// Row height in pixels for both tables, so a name and its busy row line up; ResetRows adds
        /// 2 for borders when counting how many rows fit.
        /// </summary>
        private const int RowHeight = 24;

        /// <summary>
        /// Combined ranges indexed by hour and sized to the grid's column count; a null entry means
        /// no participant is busy in that hour. Rebuilt on every SetData call.
        /// </summary>
        private List<Model.TimeMinutesRange>[] _allFreeBusyPerHours;

        private readonly Font _headerMembersFont = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));

        /// <summary>
        /// Keyed by user address. Only the first entry per address is kept, so duplicates add no
        /// row and are not counted twice in the combined row.
        /// </summary>
        private readonly Dictionary<string, FreeBusyInfo[]> _usersFreeBusyDict = new Dictionary<string, FreeBusyInfo[]>();
        /// <summary>
        /// Day that intervals are clipped to; SetData sets it before any interval is split, because
        /// FreeBusyInfoToHourRanges reads it.
        /// </summary>
        private DateTime _onDate = DateTime.Today;
        /// <summary>
        /// Maps a user address to the name shown in the list.
        /// </summary>
        private IDictionary<string, string> _names = new Dictionary<string, string>();

        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private Panel pnlBusynessWindow;
        private CustomTableLayoutPanel pnlBusyness;
        private Panel pnlUsersWindow;
        private CustomTableLayoutPanel pnlUsers;
        
        public BusyBoard()
        {
            InitializeComponent();
            // Wheel handlers are attached here, and the first layout runs with an empty user list,
            // so the rows only fill the visible height.
            pnlBusynessWindow.MouseWheel += PnlBusynessWindow_MouseWheel;
            pnlUsersWindow.MouseWheel += PnlUsersWindow_MouseWheel;
            // Suspending all three panels lets both tables change their row count with a single
            // layout pass when resumed.
            TableSuspendLayout();
            ResetRows();
            TableResumeLayout();
            ResetHScrollForUsers();
        }

        /// <summary>
        /// Recomputes column widths and row count from the current pane sizes without touching the
        /// data; rows still cover every user already loaded.
        /// </summary>
        public void Init()
        {
            AutoSizeColumns();
            ResetRows();
        }

        public void SetData(FreeBusyData data, DateTime onDate, IDictionary<string, string> names)
        {
            // Clearing first drops users from an earlier call, so ResetRows, which counts this
            // dictionary, sizes to the new set only.
            _usersFreeBusyDict.Clear();
            _onDate = onDate;
            _names = names;

            TableSuspendLayout();

            // TableClear disposes the old labels, which removes the header row too, so the hour
            // headers are redrawn right after.
            TableClear();
            DrawHeaderBusynessPanel();

            try
            {
                // Length follows ColumnCount while hour values index it directly, so the grid
                // needs at least 24 columns; the designer sets exactly 24.
                _allFreeBusyPerHours = new List<Model.TimeMinutesRange>[pnlBusyness.ColumnCount];

                // With null data or a null FreeBusy array, the comparison is false and no
                // participant rows are made.
                for (int i = 0; i < data?.FreeBusy?.Length; i++)
                {
                    string userMail = data.FreeBusy[i].User;
                    // A repeated address is skipped entirely, keeping its first set of intervals.
                    if (!_usersFreeBusyDict.ContainsKey(userMail))
                    {
                        var freeBusyData = data.FreeBusy[i].FreeBusy;
                        _usersFreeBusyDict.Add(userMail, freeBusyData);
                        AddFreeBusyToAll(freeBusyData);
                    }
                }
            }
            finally
            {
                // Running in finally means that if reading the data throws, the users gathered so
                // far are still drawn and the layout suspended above is resumed.
                FillRecipientTable();

                AutoSizeColumns();
                ResetRows();
                TableResumeLayout();
                ResetHScrollForUsers();
            }
        }

        /// <summary>
        /// Ranges are appended, not merged: two users busy 9:00–9:30 leave two identical entries in
        /// hour 9's combined list.
        /// </summary>
        private void AddFreeBusyToAll(FreeBusyInfo[] userFreeBusy)
        {
            var dayInfoPerHour = FreeBusyInfoToHourRanges(userFreeBusy);

            for (int i = 0; i < dayInfoPerHour.Length; i++)
            {
                if (dayInfoPerHour[i] != null)
                {
                    _allFreeBusyPerHours[i] = _allFreeBusyPerHours[i] ?? new List<Model.TimeMinutesRange>();
                    _allFreeBusyPerHours[i].AddRange(dayInfoPerHour[i]);
                }
            }
        }

        /// <summary>
        /// Splits each interval into per-hour minute ranges, after clipping it to the chosen day.
        /// Example: 9:15–11:40 gives 9 → 15–60, 10 → full, 11 → 0–40. An end of exactly 11:00 adds
        /// nothing for hour 11.
        /// </summary>
        private List<Model.TimeMinutesRange>[] FreeBusyInfoToHourRanges(FreeBusyInfo[] userFreeBusy)
        {
            // One slot per hour, left null until an interval touches that hour.
            var dailyRanges = new List<Model.TimeMinutesRange>[pnlBusyness.ColumnCount];

            foreach (var info in userFreeBusy)
            {
                // Times are converted to local time before comparing with the day, so the columns
                // show local hours.
                var from = info.From.ToLocalTime();
                var to = info.To.ToLocalTime();

                // Intervals that start before or end after the chosen day are clipped to its
                // start, 0:00, or its end, 23:59:59.
                if (from.Date < _onDate.Date)
                {
                    from = new DateTime(_onDate.Year, _onDate.Month, _onDate.Day, 0, 0, 0, DateTimeKind.Local);
                }

                if (to.Date > _onDate.Date)
                {
                    // A clipped end of 23:59:59 reads as minute 59, so hour 23 gets the range
                    // 0–59.
                    to = new DateTime(_onDate.Year, _onDate.Month, _onDate.Day, 23, 59, 59, DateTimeKind.Local);
                }

                // Intervals that start after the chosen day or end before it are dropped.
                if (from.Date == _onDate.Date && to >= from)
                {
                    // Same hour gives a single range from start minute to end minute; a
                    // zero-length interval such as 10:20–10:20 still adds a 20–20 range and so
                    // creates a cell.
                    if (from.Hour == to.Hour)
                    {
                        dailyRanges[from.Hour] = dailyRanges[from.Hour] ?? new List<Model.TimeMinutesRange>(1);
                        dailyRanges[from.Hour].Add(new Model.TimeMinutesRange(from.Minute, to.Minute));
                    }
                    else
                    {
                        if (from.Minute >= 0)
                        {
                            dailyRanges[from.Hour] = dailyRanges[from.Hour] ?? new List<Model.TimeMinutesRange>(1);
                            dailyRanges[from.Hour].Add(new Model.TimeMinutesRange(from.Minute, 60));
                        }

                        // Runs zero times when the end falls in the hour right after the start.
                        for (int hour = from.Hour + 1; hour < to.Hour; hour++)
                        {
                            dailyRanges[hour] = dailyRanges[hour] ?? new List<Model.TimeMinutesRange>(1);
                            dailyRanges[hour].Add(Model.TimeMinutesRange.Full);
                        }

                        if (to.Minute > 0)
                        {
                            dailyRanges[to.Hour] = dailyRanges[to.Hour] ?? new List<Model.TimeMinutesRange>(1);
                            dailyRanges[to.Hour].Add(new Model.TimeMinutesRange(0, to.Minute));
                        }
                    }
                }
            }

            return dailyRanges;
        }

        private void ResetRows()
        {
            // Fills at least the visible height, counting 26 px per row (24 plus borders), but
            // always leaves room for the header, the combined row and every user. Example: a
            // height of 407 with no top padding gives 15 rows; 20 users need 22.
            int rowCount = Math.Max((int)Math.Floor((pnlUsersWindow.Height - pnlUsers.Padding.Top) / (RowHeight + 2f)), _usersFreeBusyDict.Count + 2);
            // Both tables get the same count so their rows stay aligned; ApplyRowCount does
            // nothing when the count is unchanged.
            pnlUsers.ApplyRowCount(rowCount, RowHeight);
            pnlBusyness.ApplyRowCount(rowCount, RowHeight);
        }

        private void DrawHeaderBusynessPanel()
        {
            // One label per column in row 0, with text from 0:00 to 23:00 for the 24 columns.
            for (int i = 0; i < pnlBusyness.ColumnCount; i++)
            {
                pnlBusyness.Controls.Add(CreateLabel(i + ":00"), i, 0);
            }
        }
        private void FillRecipientTable()
        {
            // The combined row's label uses the bold header font and the name firstLabel, and sits
            // in row 1 above the users.
            var label = CreateEllipsisLabel("Все участники");
            label.Font = _headerMembersFont;
            label.Name = "firstLabel";
            pnlUsers.Controls.Add(label, 0, 1);

            int usersCount = 1;

            foreach (var pair in _usersFreeBusyDict)
            {
                string userName = pair.Key;
                string tooltipName = userName;
                // With no mapped name, label and tooltip both show the address; with a mapped name
                // N for address A that differs from A, the label shows N and the tooltip "N (A)".
                if (_names.TryGetValue(pair.Key, out string organizerName))
                {
                    userName = organizerName;
                    if (userName != tooltipName)
                    {
                        tooltipName = userName + " (" + pair.Key + ")";
                    }
                }

                // Pre-increment puts the first user in row 2.
                pnlUsers.Controls.Add(CreateEllipsisLabel(userName, tooltipName), 0, ++usersCount);

                // Intervals are split again here rather than reused from SetData; the result is
                // the same because _onDate has not changed.
                var dailyRanges = FreeBusyInfoToHourRanges(pair.Value);
                DrawBusyRow(dailyRanges, usersCount);
            }

            // The combined row goes into row 1 after every user has been added to it.
            DrawBusyRow(_allFreeBusyPerHours, 1);
        }

        /// <summary>
        /// Fills its cell and cuts long text with an ellipsis; the control's name equals its text.
        /// </summary>
        private Label CreateLabel(string text)
        {
            return new Label()
            {
                Dock = DockStyle.Fill,
                AutoEllipsis = true,
                Name = text,
                Text = text,
                TextAlign = ContentAlignment.MiddleLeft
            };
        }

        private Label CreateEllipsisLabel(string text, string tooltipText = null)
        {
            var label = CreateLabel(text);

            label.AutoEllipsis = true;

            // Each label owns its own ToolTip, released when the label is disposed, so
            // TableClear's disposal also frees the tooltips.
            var toolTip = new ToolTip();
            toolTip.SetToolTip(label, tooltipText ?? text);
            label.Disposed += (sender, e) => toolTip.Dispose();

            return label;
        }

        private void DrawBusyRow(List<Model.TimeMinutesRange>[] dailyRanges, int rowIndex)
        {
            // Hours with a null list get no control, leaving the cell blank; rowIndex is the table
            // row, 1 for the combined row and 2 upward for users.
            for (int i = 0; i < dailyRanges.Length; i++)
            {
                var ranges = dailyRanges[i];
                if (ranges != null)
                {
                    pnlBusyness.Controls.Add(new TimeLabel(ranges), i, rowIndex);
                }
            }
        }

        private void TableClear()
        {
            // Controls are copied to a list first because disposing a control removes it from its
            // parent's collection, which would change the collection during the loop.
            foreach (var control in pnlBusyness.Controls.Cast<Control>().Concat(pnlUsers.Controls.Cast<Control>()).ToList())
            {
                control.Dispose();
            }
            pnlBusyness.Controls.Clear();
            pnlUsers.Controls.Clear();
        }

        /// <summary>
        /// Each call must be paired with TableResumeLayout; SetData resumes in a finally block so
        /// the pair holds even on error.
        /// </summary>
        private void TableSuspendLayout()
        {
            pnlBusyness.SuspendLayout();
            pnlUsersWindow.SuspendLayout();
            pnlUsers.SuspendLayout();
        }

        private void TableResumeLayout()
        {
            pnlBusyness.ResumeLayout();
            pnlUsersWindow.ResumeLayout();
            pnlUsers.ResumeLayout();
        }

        private void ResetHScrollForUsers()
        {
            // Don't panic:
            // After pnlUsersWindow autohide scrollbars and horizontal resize event (caused by vertical scrollbar)
            // pnlUsersWindow.AutoScroll and pnlBusynessWindow.AutoScroll seems to be referencing together after disabling/enabling
            // so hide scrollbar as pnlBusynessWindow uses resize event
            try
            {
                // The names list shows a horizontal bar exactly when the grid does, but disabled,
                // so both panes keep the same visible height.
                PInvoke.ShowScrollBar(pnlUsersWindow.Handle, (int)PInvoke.SbOrientation.SB_HORZ, pnlBusynessWindow.HorizontalScroll.Visible);
                PInvoke.EnableScrollBar(pnlUsersWindow.Handle, (uint)PInvoke.SbOrientation.SB_HORZ, (uint)PInvoke.EnableScrollBarFlags.SB_DISABLE_BOTH);
            }
            catch { }
        }

        private void AutoSizeColumns()
        {
            // Splits the width across the 24 hour columns with no column under 58 px. Example: a
            // width of 639 gives 639/24 - 2 = 24, so each column becomes 58.
            int colWidth = pnlBusynessWindow.Width / pnlBusyness.ColumnCount - 2;
            if (colWidth < MIN_COL_WIDTH) { colWidth = MIN_COL_WIDTH; }

            // Widths are set inside one suspend/resume pair so the table lays out once, not once
            // per column; the designer's wider last column also takes the common width.
            pnlBusyness.SuspendLayout();
            for (int i = 0; i < pnlBusyness.ColumnCount; i++)
            {
                pnlBusyness.ColumnStyles[i].Width = colWidth;
            }
            pnlBusyness.ResumeLayout();
        }

        /// <summary>
        /// Order matters: widths first, then rows, then the names bar, which copies the grid's
        /// horizontal bar visibility after the new widths apply.
        /// </summary>
        private void PnlBusynessWindow_Resize(object sender, EventArgs e)
        {
            AutoSizeColumns();
            ResetRows();
            ResetHScrollForUsers();
        }

        /// <summary>
        /// These four handlers copy the vertical offset both ways, so scrolling either pane keeps
        /// names and rows aligned. Mouse-wheel scrolling is handled apart from Scroll.
        /// </summary>
        private void PnlUsersWindow_Scroll(object sender, ScrollEventArgs e)
        {
            pnlBusynessWindow.VerticalScroll.Value = pnlUsersWindow.VerticalScroll.Value;
        }

        private void PnlBusynessWindow_Scroll(object sender, ScrollEventArgs e)
        {
            pnlUsersWindow.VerticalScroll.Value = pnlBusynessWindow.VerticalScroll.Value;
        }
        private void PnlUsersWindow_MouseWheel(object sender, MouseEventArgs e)
        {
            pnlBusynessWindow.VerticalScroll.Value = pnlUsersWindow.VerticalScroll.Value;
        }

        private void PnlBusynessWindow_MouseWheel(object sender, MouseEventArgs e)
        {
            pnlUsersWindow.VerticalScroll.Value = pnlBusynessWindow.VerticalScroll.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The header font is disposed after base.Dispose has disposed the child labels,
            // including the combined-row label that uses it.
            if (disposing)
            {
                _headerMembersFont.Dispose();
            }
        }
        private void InitializeComponent()
        {
            panel1 = new Panel();
            pnlBusynessWindow = new Panel();
            pnlBusyness = new CustomTableLayoutPanel();
            pnlUsersWindow = new Panel();
            pnlUsers = new CustomTableLayoutPanel();
            panel1.SuspendLayout();
            pnlBusynessWindow.SuspendLayout();
            pnlUsersWindow.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(pnlBusynessWindow);
            panel1.Controls.Add(pnlUsersWindow);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 0);
            panel1.Margin = new Padding(2);
            panel1.Name = "panel1";
            panel1.Padding = new Padding(0, 0, 0, 8);
            panel1.Size = new Size(804, 415);
            panel1.TabIndex = 2;
            // 
            // pnlBusynessWindow
            // 
            pnlBusynessWindow.AutoScroll = true;
            pnlBusynessWindow.Controls.Add(pnlBusyness);
            pnlBusynessWindow.Dock = DockStyle.Fill;
            pnlBusynessWindow.Location = new Point(165, 0);
            pnlBusynessWindow.Margin = new Padding(2);
            pnlBusynessWindow.Name = "pnlBusynessWindow";
            pnlBusynessWindow.Padding = new Padding(6, 0, 6, 6);
            pnlBusynessWindow.Size = new Size(639, 407);
            pnlBusynessWindow.TabIndex = 3;
            pnlBusynessWindow.Scroll += PnlBusynessWindow_Scroll;
            pnlBusynessWindow.Resize += PnlBusynessWindow_Resize;
            // 
            // pnlBusyness
            // 
            pnlBusyness.AutoSize = true;
            pnlBusyness.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlBusyness.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            pnlBusyness.ColumnCount = 24;
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            pnlBusyness.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 89F));
            pnlBusyness.Location = new Point(0, 0);
            pnlBusyness.Margin = new Padding(2, 2, 20, 2);
            pnlBusyness.Name = "pnlBusyness";
            pnlBusyness.Padding = new Padding(0, 0, 8, 0);
            pnlBusyness.RowCount = 2;
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlBusyness.Size = new Size(1502, 51);
            pnlBusyness.TabIndex = 0;
            // 
            // pnlUsersWindow
            // 
            pnlUsersWindow.AutoScroll = true;
            pnlUsersWindow.Controls.Add(pnlUsers);
            pnlUsersWindow.Dock = DockStyle.Left;
            pnlUsersWindow.Location = new Point(0, 0);
            pnlUsersWindow.Margin = new Padding(2);
            pnlUsersWindow.Name = "pnlUsersWindow";
            pnlUsersWindow.Padding = new Padding(6, 0, 6, 6);
            pnlUsersWindow.Size = new Size(165, 407);
            pnlUsersWindow.TabIndex = 4;
            pnlUsersWindow.Scroll += PnlUsersWindow_Scroll;
            // 
            // pnlUsers
            // 
            pnlUsers.AutoSize = true;
            pnlUsers.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlUsers.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            pnlUsers.ColumnCount = 1;
            pnlUsers.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            pnlUsers.Dock = DockStyle.Top;
            pnlUsers.Location = new Point(6, 0);
            pnlUsers.Margin = new Padding(0);
            pnlUsers.Name = "pnlUsers";
            pnlUsers.RowCount = 2;
            pnlUsers.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlUsers.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            pnlUsers.Size = new Size(153, 51);
            pnlUsers.TabIndex = 0;
            // 
            // BusyBoard
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(panel1);
            Name = "BusyBoard";
            Size = new Size(804, 415);
            panel1.ResumeLayout(false);
            pnlBusynessWindow.ResumeLayout(false);
            pnlBusynessWindow.PerformLayout();
            pnlUsersWindow.ResumeLayout(false);
            pnlUsersWindow.PerformLayout();
            ResumeLayout(false);

        }
    }
}
