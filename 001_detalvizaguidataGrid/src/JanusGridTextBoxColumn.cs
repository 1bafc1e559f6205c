/*
 * Edits a grid cell as text. When built as overwriteable read-only, it adds a toggle button that
 * decides whether the value may be edited at all. Cell values are Data objects that carry the text
 * and an overwrite status looked up on demand. Edit reads that status, opens the text box
 * read-only unless the attribute is overwritten, and places the toggle at the right edge. Commit
 * writes a new Data back only when the text or the status changed. Clicking the toggle flips the
 * shared overwritten field and the text box's read-only state. Edit must run first, because it
 * records the row and CurrencyManager that the click handler uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using de.talviza.gui.controls;
using log4net;

namespace de.talviza.gui.dataGrid
{
    public class JanusGridTextBoxColumn : JanusGridColumnStyle
    {
        /// <summary>
        /// Cell value that holds the text and, optionally, the grid position needed to ask whether
        /// the attribute is overwritten.
        /// </summary>
        public class Data
        {
            private JanusGrid janusGrid;
            private uint col;
            private uint row;

            private string text = "";

            public string Text
            {
                get { return this.text; }
                set { this.text = value; }
            }

            /// <summary>
            /// Unknown means the status has not been fetched yet.
            /// </summary>
            public enum OverwriteStatusT { Overwritten = 0, NotOverwritten = 1, Unknown = 2 }

            private OverwriteStatusT overwriteStatus = OverwriteStatusT.Unknown;

            /// <summary>
            /// Without a grid, as with Data(string), this always returns false, whatever the setter
            /// stored. Otherwise an Unknown status is fetched from the grid's event handler on the
            /// first read and cached; later reads return the cached value and the setter replaces
            /// it.
            /// </summary>
            public bool Overwritten
            {
                get
                {
                    if (this.janusGrid == null) return false;
                    if (this.overwriteStatus == OverwriteStatusT.Unknown)
                        this.overwriteStatus = this.janusGrid.JanusGridEventHandler.isAttributeOverwritten(this.col, this.row) ?
                            OverwriteStatusT.Overwritten : OverwriteStatusT.NotOverwritten;

                    return this.overwriteStatus == OverwriteStatusT.Overwritten;
                }

                set
                { this.overwriteStatus = value ? OverwriteStatusT.Overwritten : OverwriteStatusT.NotOverwritten; }
            }

            public Data(string text)
            {
                this.text = text;
            }

            public Data(JanusGrid janusGrid, uint col, uint row, string text, OverwriteStatusT overwriteStatus)
            {
                log.Debug("L1: Data(JanusGridTextBoxColumn, " + text + ", " + overwriteStatus.ToString() + ")");

                this.janusGrid = janusGrid;
                this.text = text;
                this.overwriteStatus = overwriteStatus;
                this.col = col;
                this.row = row;
            }

            /// <summary>
            /// Returns the bare text, so the value reads as its text wherever it is turned into a
            /// string.
            /// </summary>
            public override string ToString()
            {
                return this.text;
            }
        }




        private static readonly ILog log = LogManager.GetLogger(typeof(JanusGridTextBoxColumn));

        /// <summary>
        /// Set once. True puts the overwrite toggle on this column, and false gives a plain text
        /// column with no button.
        /// </summary>
        private readonly bool overwriteableReadonly;

        /// <summary>
        /// Toggle state for the row being edited. Edit reads it in, and the button flips it.
        /// </summary>
        private bool overwritten;
        private FlatButton overwriteButton;
        private Image imageOverwrite;
        /// <summary>
        /// Saved by Edit for the click handler, which gets no CurrencyManager of its own.
        /// </summary>
        private CurrencyManager currencyManager;

        public JanusGridTextBoxColumn(JanusGrid janusGrid, uint columnIndex, bool overwriteableReadonly)
            : base(janusGrid, columnIndex)
        {
            log.Debug("L1: JanusGridTextBoxColumn()");

            this.overwriteableReadonly = overwriteableReadonly;
            if (overwriteableReadonly)
            {

                Assembly assembly = Assembly.GetExecutingAssembly();
                try
                {
                    this.imageOverwrite = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.hammer.gif"));
                }
                catch (Exception) { }

                // Used as a toggle through ToggleButtonChecked, which Edit sets to the current
                // overwrite status.
                this.overwriteButton = new FlatButton(true);
                this.overwriteButton.Size = new Size(BUTTON_SIZE, BUTTON_SIZE);
                this.overwriteButton.Click += new System.EventHandler(handleOverwriteButtonClick);
                this.overwriteButton.Image = this.imageOverwrite;
                this.overwriteButton.Visible = false;
                this.overwriteButton.BackColor = SystemColors.Control;
                this.overwriteButton.FlatStyle = FlatStyle.Popup;
            }
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            log.Debug("L9: Paint(Graphics, " + bounds.ToString() + ", CurrencyManager, " + rowNum.ToString() + ", Brush, Brush, alignToRight)");

            // Only the edited row of an overwriteable column reserves 21 pixels on the right for
            // the toggle and fills them with the control colour; the base draws the rest.
            if (this.overwriteableReadonly && this.isEditing && rowNum == this.rowNumber)
            {
                Brush brushFill = SystemBrushes.Control;
                Rectangle rectFill = bounds;

                rectFill.Width = 21;
                rectFill.X = bounds.X + bounds.Width - rectFill.Width;
                g.FillRectangle(brushFill, rectFill);

                bounds.Width -= rectFill.Width;
            }

            base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
            log.Debug("L1: Edit(CurrenyManager, " + rowNum.ToString() + ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            if (bounds.Width == 0 || bounds.Height == 0) return;

            this.rowNumber = rowNum;
            this.currencyManager = source;


            // A column narrower than 21 pixels is widened by 21 so the toggle fits, so a width of
            // 10 becomes 31. The status comes from the cell's Data when there is one, or else
            // straight from the event handler. The cell opens read-only unless overwritten, which
            // overrides the caller's readOnly.
            if (this.overwriteableReadonly)
            {
                /* Make room for control button */
                if (this.Width < 21)
                {
                    this.Width += 21;
                    bounds.Width += 21;
                }

                /* Determine overwrite status */

                object colValue = this.GetColumnValueAtRow(source, this.rowNumber);
                Data colData = colValue as Data;
                if (colData != null)
                {
                    this.overwritten = colData.Overwritten;
                }
                else
                {
                    this.overwritten = this.janusGrid.JanusGridEventHandler.isAttributeOverwritten(this.columnIndex, (uint)this.rowNumber);
                }

                readOnly = !this.overwritten;
            }

            try { base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible); }
            catch (EditException) { return; }

            // A read-only column stops here, after the base Edit and before isEditing is set, so
            // no toggle is shown and Commit later writes nothing.
            if (this.ReadOnly) return;

            this.isEditing = true;

            // The text box gives up 21 pixels for the toggle at the cell's right edge, and its
            // read-only state follows the overwrite status.
            if (this.overwriteableReadonly)
            {
                /* Make room for control button */
                this.TextBox.Size = new Size(this.TextBox.Size.Width - 21, this.TextBox.Size.Height);
                this.TextBox.ReadOnly = readOnly;

                /* Show control button */
                Point buttonLocation = new Point(bounds.X + bounds.Width - 21, bounds.Y);

                this.overwriteButton.Parent = this.TextBox.Parent;
                this.overwriteButton.Location = buttonLocation;
                this.overwriteButton.Visible = true;
                this.overwriteButton.ToggleButtonChecked = this.overwritten;
            }

            // The text box is shown and focused for every editable cell, overwriteable or not.
            this.TextBox.Visible = true;
            this.TextBox.Focus();
        }

        protected override bool Commit(CurrencyManager source, int rowNum)
        {
            log.Debug("L1: Commit(" + source.ToString() + ", " + rowNum.ToString() + ")");

            // The text box is hidden on every Commit, and the rest applies only to the row being
            // edited. The base Commit is not called, and the result is always true.
            this.TextBox.Hide();

            if (this.isEditing && rowNum == this.rowNumber)
            {
                this.isEditing = false;

                if (this.overwriteableReadonly) this.overwriteButton.Hide();

                object colValue = this.GetColumnValueAtRow(source, rowNum);
                Data colData = colValue as Data;

                // Overwriteable columns skip the write only when both text and status are
                // unchanged. Plain columns compare the text alone. A DBNull cell left empty is
                // also not written.
                if (colData != null)
                {
                    // With an unchanged text and unchanged overwrite status nothing is written
                    // back; a changed status alone is written back.
                    if (this.overwriteableReadonly &&
                        colData.Text == this.TextBox.Text &&
                        this.overwritten == colData.Overwritten) return true;

                    if (!this.overwriteableReadonly && colData.Text == this.TextBox.Text) return true;
                }
                else if (colValue is DBNull && this.TextBox.Text == "") return true;

                // Reached when a change was found. Example: with the text unchanged and the toggle
                // switched on, the stored Overwritten is false against true, so a Data with
                // Overwritten status is stored.
                if (this.overwriteableReadonly) this.SetColumnValueAtRow(source, rowNum, new Data(
                    this.janusGrid, this.columnIndex, (uint)rowNum, this.TextBox.Text,
                    this.overwritten ? Data.OverwriteStatusT.Overwritten : Data.OverwriteStatusT.NotOverwritten));
                else this.SetColumnValueAtRow(source, rowNum, new Data(this.TextBox.Text));
            }

            return true;
        }

        /// <summary>
        /// Discards the edit through the base Abort, then resets this column's editing flag and
        /// hides the toggle.
        /// </summary>
        protected override void Abort(int rowNum)
        {
            log.Debug("L1: Abort(" + rowNum.ToString() + ")");
            base.Abort(rowNum);
            this.isEditing = false;
            if (this.overwriteableReadonly) this.overwriteButton.Hide();
        }


        /// <summary>
        /// handles clicking the overwrite button
        /// </summary>
        private void handleOverwriteButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleOverwriteButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            // Clicks are ignored outside editing, which also guarantees that Edit has stored
            // currencyManager and rowNumber.
            if (!this.isEditing) return;

            /* Toggle overwrite button value */
            this.overwritten = !this.overwritten;

            /* Make textbox editable */
            this.TextBox.ReadOnly = !this.overwritten;

            /* If attribute is not overwritten anymore, remove local overwrite commit cached within JanusGrid */
            if (!this.overwritten)
            {
                // Switching off clears the status on the stored Data in place and asks the event
                // handler to apply and update the row. Switching on changes nothing stored until
                // Commit writes a new Data.
                object colValue = this.GetColumnValueAtRow(this.currencyManager, this.rowNumber);
                if (colValue is Data)
                {
                    Data colData = (Data)colValue;
                    colData.Overwritten = false;
                    this.janusGrid.JanusGridEventHandler.applyAndUpdateGridDataRow(this.rowNumber);
                }
            }
        }
    }
}
