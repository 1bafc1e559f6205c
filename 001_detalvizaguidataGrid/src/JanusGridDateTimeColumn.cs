/*
 * Provides a grid column edited through a date-time picker that replaces the grid text box over
 * the cell. Cell values are DateTime or empty: GetColumnValueAtRow turns them into text in the
 * column's format, Edit parses that text back into the picker, and Commit writes a DateTime, or
 * DBNull when the picker is unchecked, through SetColumnValueAtRow. Leaving the picker also
 * commits, using the row and source that Edit stored. Columns that are not mandatory show a
 * checkbox so their value can be cleared.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace de.talviza.gui.dataGrid {
    public class JanusGridDateTimeColumn : JanusGridColumnStyle {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JanusGridDateTimeColumn));

        /// <summary>
        /// Columns narrower than this are widened by this much when editing starts.
        /// </summary>
        private const int ADITIONAL_COL_WIDTH = 30;
        private DataGridDateTimePicker dateTimePicker;
        private CurrencyManager currencyManager;
        private DateTimeFormat dateTimeFormat;

        public enum DateTimeFormat { Date, Time, Timestamp };

        public JanusGridDateTimeColumn(JanusGrid janusGrid, uint columnIndex, DateTimeFormat format, bool mandatory)
            : base(janusGrid, columnIndex) {
            log.Debug("L1: JanusGridDateTimeColumn.JanusGridDateTimeColumn()");

            this.currencyManager = null;
            this.isEditing = false;

            this.dateTimeFormat = format;
            this.dateTimePicker = new DataGridDateTimePicker();
            this.dateTimePicker.Visible = false;
            // The checkbox, shown only for optional columns, lets the user leave the cell empty.
            this.dateTimePicker.ShowCheckBox = !mandatory;
            this.dateTimePicker.Format = DateTimePickerFormat.Custom;
            this.dateTimePicker.CustomFormat = FormatString;
            // Time and Timestamp formats use up-down arrows instead of a calendar drop-down.
            if (format == DateTimeFormat.Time || format == DateTimeFormat.Timestamp) {
                this.dateTimePicker.ShowUpDown = true;
            }
            this.dateTimePicker.Leave += new EventHandler(handleLeaveDateTimePicker);
        }

        /// <summary>
        /// Leaving the picker commits the edited row and repaints it, so a focus change saves the
        /// value even without the grid calling Commit.
        /// </summary>
        private void handleLeaveDateTimePicker(object sender, EventArgs e) {
            log.Debug("L1: JanusGridDateTimeColumn.handleLeaveDateTimePicker(" + sender.ToString() + ", " + e.ToString() + ")");
            if (this.isEditing) {
                this.Commit(this.currencyManager, rowNumber);
                this.Invalidate();
                this.isEditing = false;
            }
            dateTimePicker.Hide();
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible) {
            log.Debug("L1: JanusGridDateTimeColumn.Edit(CurrencyManager, " + rowNum.ToString() + ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            // Hack for DataGridView bug
            // see here: http://support.microsoft.com/kb/913736/de
            // see datagrid source from Microsoft: http://referencesource.microsoft.com/#System.Windows.Forms/winforms/Managed/System/WinForms/DataGrid.cs,11176e3b80402c28
            if (bounds.Width == 0 || bounds.Height == 0) return;

            if (this.Width < ADITIONAL_COL_WIDTH) {
                this.Width += ADITIONAL_COL_WIDTH;
                bounds.Width += ADITIONAL_COL_WIDTH;
            }

            // An EditException only marks the edit as aborted, so the picker is never shown.
            bool edittingAborted = false;
            try {
                base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
            } catch (EditException) {
                edittingAborted = true;
            }
            if (this.ReadOnly || edittingAborted)
                return;

            this.isEditing = true;
            this.rowNumber = rowNum;
            this.currencyManager = source;

            // The picker covers the text box, moved 2 pixels up and left and made 2 pixels wider;
            // a text box at (10,5) with width 80 gives (8,3) and width 82.
            this.dateTimePicker.Parent = TextBox.Parent;
            Point location = TextBox.Location;
            location.X -= 2;
            location.Y -= 2;
            this.dateTimePicker.Location = location;
            this.dateTimePicker.Size = new Size(TextBox.Size.Width + 2, TextBox.Size.Height);
            TextBox.Visible = false;
            this.dateTimePicker.Visible = true;
            try {
                // The value arrives as formatted text; empty text unchecks the picker, and text
                // that fails to parse clears and unchecks it.
                string val = (string)GetColumnValueAtRow(this.currencyManager, rowNumber);
                if (val != "") {
                    this.dateTimePicker.Value = DateTime.ParseExact(val, FormatString, null);
                    this.dateTimePicker.Checked = true;
                } else {
                    this.dateTimePicker.Checked = false;
                }
            } catch (FormatException) {
                this.dateTimePicker.Text = "";
                this.dateTimePicker.Checked = false;
            }
            this.dateTimePicker.BringToFront();
            this.dateTimePicker.Focus();
        }

        protected override bool Commit(CurrencyManager source, int rowNum) {
            log.Debug("L1: Commit(" + source.ToString() + ", " + rowNum.ToString() + ")");

            // Only the row this column is editing is written; other calls just return true.
            if (this.isEditing && rowNum == this.rowNumber) {
                this.isEditing = false;
                this.dateTimePicker.Hide();

                object val = GetColumnValueAtRow(source, rowNum);

                if (dateTimePicker.Checked) {
                    // Compares in text form so an unchanged value writes nothing; a picker time of
                    // 14:05:09.500 and a stored 14:05:09 count as equal in the HH:mm:ss format.
                    if (this.dateTimePicker.Value.ToString(FormatString) == val.ToString()) return true;
                    SetColumnValueAtRow(source, rowNum, this.dateTimePicker.Value);
                }
                else {
                    // An unchecked picker clears the cell unless it is already empty.
                    if (val.ToString() == "") return true;
                    SetColumnValueAtRow(source, rowNum, "");
                }
            }
            return true;
        }

        protected override void Abort(int rowNum) {
            log.Debug("L1: Abort(" + rowNum.ToString() + ")");
            this.dateTimePicker.Hide();
            this.isEditing = false;
        }

        /// <summary>
        /// Returns formatted text for DateTime cells and an empty string for anything else, such as
        /// DBNull.
        /// </summary>
        protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum) {
            log.Debug("L9: JanusGridDateTimeColumn.GetColumnValueAtRow(" + source.ToString() + ", " + rowNum.ToString() + ")");

            object val = base.GetColumnValueAtRow(source, rowNum);
            if (val is DateTime) {
                return ((DateTime)val).ToString(FormatString);
            }
            return "";
        }

        protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value) {
            log.Debug("L1: JanusGridDateTimeColumn.SetColumnValueAtRow(" + source.ToString() + ", " + rowNum.ToString() + ", " + value.ToString() + ")");

            // Writes only to the source's current row; any non-DateTime value, including the empty
            // string from Commit, becomes DBNull.
            if (rowNum == source.Position) {
                if (value is DateTime) {
                    base.SetColumnValueAtRow(source, rowNum, value);
                }
                else {
                    base.SetColumnValueAtRow(source, rowNum, System.DBNull.Value);
                }
            }
        }

        protected override int GetPreferredHeight(Graphics g, object value) {
            log.Debug("L1: JanusGridDateTimeColumn.GetPreferredHeight(" + g.ToString() + ", " + value.ToString() + ")");
            return GetMinimumHeight();
        }

        protected override Size GetPreferredSize(Graphics g, object value) {
            log.Debug("L1: JanusGridDateTimeColumn.GetPreferredSize(" + g.ToString() + ", " + value.ToString() + ")");
            return base.GetPreferredSize(g, value);
        }

        protected override int GetMinimumHeight() {
            log.Debug("L9: JanusGridDateTimeColumn.GetMinimumHeight()");
            return this.dateTimePicker.Height;
        }

        /// <summary>
        /// Fixed day.month.year and 24-hour patterns shared by display, parsing and comparison; an
        /// unknown format value falls back to the date pattern.
        /// </summary>
        private string FormatString {
            get {
                switch (dateTimeFormat) {
                    case DateTimeFormat.Date: return "dd.MM.yyyy";
                    case DateTimeFormat.Time: return "HH:mm:ss";
                    case DateTimeFormat.Timestamp: return "dd.MM.yyyy HH:mm:ss";
                    default: return "dd.MM.yyyy";
                }
            }
        }

        /// <summary>
        /// Picker that checks itself when digits or certain editing keys are pressed, and handles
        /// arrow keys and Tab itself.
        /// </summary>
        public class DataGridDateTimePicker : DateTimePicker {
            protected override void OnKeyDown(KeyEventArgs e) {
                // A digit, one of the listed key values or a left/right arrow checks the picker,
                // so typing into an empty optional cell keeps the typed value.
                if ((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                    (e.KeyValue == 46 || e.KeyValue == 45 || e.KeyValue == 58 || e.KeyValue == 32 || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)) {
                    this.Checked = true;
                }
                base.OnKeyDown(e);
            }

            protected override bool ProcessKeyMessage(ref Message m) {
                // Keeps the low 16 bits of WParam as the key code.
                Keys keys = (Keys)(int)((long)m.WParam & 65535);

                // Left and Right are processed as key events by the picker itself instead of going
                // through the base key message handling.
                if (keys == Keys.Right || keys == Keys.Left) {
                    return ProcessKeyEventArgs(ref m);
                }
                // Tab is reported as handled, so its key message goes no further.
                if (keys == Keys.Tab) {
                    return true;
                }
                return base.ProcessKeyMessage(ref m);
            }

            protected override bool IsInputKey(Keys keyData) {
                return base.IsInputKey(keyData);
            }
        }
    }
}
