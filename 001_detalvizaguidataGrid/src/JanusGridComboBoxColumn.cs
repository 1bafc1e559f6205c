/*
 * A drop-down column for the janus grid that edits a cell through a ComboBox laid over the text
 * box the base column opens. Edit runs the inherited checks, records the row and CurrencyManager,
 * then places and focuses the ComboBox and hides the text box. The choice is written back by
 * Commit, which is called by the grid or by leaveComboBox when focus leaves the box. The list
 * holds ListCtrlData id and text pairs passed in through setDataSource, and in an editable column
 * typed text not yet in it is appended with id 0. The cell stores the displayed text, not the id.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace de.talviza.gui.dataGrid
{
    public class JanusGridComboBoxColumn : JanusGridColumnStyle
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(JanusGridComboBoxColumn));
        // consts
        private const int ADITIONAL_COL_WIDTH = 25;

        // column control
        public class ListCtrlData
        {
            /// <summary>
            /// Id and text of one list entry; setDataSource binds the properties Id and Text by
            /// name as ValueMember and DisplayMember.
            /// </summary>
            private int id;
            private string text;

            public ListCtrlData(int id, string text)
            {
                log.Debug("L1: JanusGridComboBoxColumn.ListCtrlData.ListCtrlData(" + id + ", " + text + ")");
                this.id = id;
                this.text = text;
            }

            public int Id
            {
                get
                {
                    return id;
                }
            }

            public string Text
            {
                get
                {
                    return text;
                }
            }
        }
        /// <summary>
        /// One ComboBox per column, reused for every row: Edit shows it, and Commit, Abort or
        /// leaving it hides it again.
        /// </summary>
        private ComboBox ColumnComboBox;

        // data members
        private CurrencyManager _source;
        /// <summary>
        /// True gives a DropDown box that accepts typed text and lets leaveComboBox add new
        /// entries; false gives a DropDownList limited to the list items.
        /// </summary>
        private bool editable;

        public JanusGridComboBoxColumn(JanusGrid janusGrid, uint columnIndex, bool editable)
            : base(janusGrid, columnIndex)
        {
            log.Debug("L1: JanusGridComboBoxColumn.JanusGridComboBoxColumn()");
            this.editable = editable;
            // _source is filled by Edit, and leaveComboBox commits through it.
            _source = null;
            isEditing = false;
            ColumnComboBox = new ComboBox();
            ColumnComboBox.Visible = false;
            // Its own binding context fills the list from setDataSource before the box has a
            // parent; Mono fills a DataSource list only through one.
            ColumnComboBox.BindingContext = new BindingContext();
            ColumnComboBox.DropDownStyle = (editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList);
            ColumnComboBox.Leave += new EventHandler(leaveComboBox);
            // Choosing an item marks the column as editing and tells the grid the cell changed;
            // leaving the box then commits.
            ColumnComboBox.SelectionChangeCommitted += new EventHandler(ComboStartEditing);
        }

        /// <summary>
        /// The list must hold ListCtrlData items, because leaveComboBox walks it as such and the
        /// member names refer to their properties.
        /// </summary>
        public void setDataSource(IList dataSource)
        {
            log.Debug("L1: JanusGridComboBoxColumn.setDataSource(" + dataSource.ToString() + ")");
            ColumnComboBox.DataSource = dataSource;
            ColumnComboBox.DisplayMember = "Text";
            ColumnComboBox.ValueMember = "Id";
        }

        private void ComboStartEditing(object sender, EventArgs e)
        {
            log.Debug("L1: JanusGridComboBoxColumn.ComboStartEditing(" + sender.ToString() + ", " + e.ToString() + ")");
            // ColumnStartedEditing tells the grid the cell holds an uncommitted change.
            isEditing = true;
            base.ColumnStartedEditing((Control)sender);
        }

        private void leaveComboBox(object sender, EventArgs e)
        {
            log.Debug("L1: JanusGridComboBoxColumn.LeaveComboBox(" + sender.ToString() + ", " + e.ToString() + ")");
            // With no edit open, for example after Commit or Abort, leaving the box only hides it.
            if (isEditing)
            {
                if (editable)
                {
                    bool entryexists = false;
                    IList coll = (IList)ColumnComboBox.DataSource;
                    // Exact text match, so typing an existing entry's text adds no duplicate.
                    foreach (ListCtrlData lcd in coll)
                        if (lcd.Text == ColumnComboBox.Text)
                        {
                            entryexists = true;
                            break;
                        }
                    // New entries get id 0 whatever their text.
                    if (!entryexists)
                        coll.Add(new ListCtrlData(0, ColumnComboBox.Text));
                }
                // Writes to the row recorded by Edit, through the CurrencyManager saved there.
                Commit(_source, rowNumber);
                this.Invalidate();
            }
            ColumnComboBox.Hide();
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds,
            bool readOnly, string instantText, bool cellIsVisible)
        {
            log.Debug("L1: JanusGridComboBoxColumn.Edit(CurrenyManager, " + rowNum.ToString() + ", " +
                      bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            if (((bounds.Width == 0)) || ((bounds.Height == 0)))
            {
                return;
            }
            // A column narrower than 25 pixels grows by 25, so 10 becomes 35, and the bounds grow
            // too so the editor gets the wider space.
            if (this.Width < ADITIONAL_COL_WIDTH)
            {
                this.Width += ADITIONAL_COL_WIDTH;
                bounds.Width += ADITIONAL_COL_WIDTH;
            }
            bool abort = false;
            try
            {
                // JanusGridColumnStyle.Edit creates a new row if needed, runs the event handler
                // and the permission check and opens the text box; an EditException from it
                // abandons the edit without showing the ComboBox.
                base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
            }
            catch (JanusGridColumnStyle.EditException)
            {
                abort = true;
            }
            if ((this.ReadOnly) || (abort))
                return;

            // From here, Paint in the base class skips this row's cell and Commit will write back.
            isEditing = true;
            rowNumber = rowNum;
            _source = source;

            // set new parent
            ColumnComboBox.Parent = this.TextBox.Parent;

            // set new location
            Point comboPoint = this.TextBox.Location;
            comboPoint.X -= 2;
            comboPoint.Y -= 2;
            ColumnComboBox.Location = comboPoint;
            ColumnComboBox.Size = new Size(this.TextBox.Size.Width + 2, this.TextBox.Size.Height);

            // set visible
            ColumnComboBox.Visible = true;
            // FindStringExact gives -1 when the cell text is not in the list, which leaves nothing
            // selected; the next line then copies the cell text into the box.
            ColumnComboBox.SelectedIndex = ColumnComboBox.FindStringExact(TextBox.Text);
            ColumnComboBox.Text = this.TextBox.Text;
            // set TextBox visible = FALSE and comboBox visible = TRUE
            TextBox.Visible = false;
            ColumnComboBox.BringToFront();
            ColumnComboBox.Focus();
        }

        /// <summary>
        /// Only an open edit writes. The flag is cleared before the box is hidden, so a second
        /// Commit or a later leave of the box writes nothing.
        /// </summary>
        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            log.Debug("L1: Commit(" + dataSource.ToString() + ", " + rowNum.ToString() + ")");
            if (isEditing)
            {
                isEditing = false;
                ColumnComboBox.Hide();

                // Unchanged text is not written back, so the row is left as it was.
                if (ColumnComboBox.Text == TextBox.Text)
                {
                    return true;
                }
                // The displayed text is stored, not the selected item's Id.
                SetColumnValueAtRow(dataSource, rowNum, ColumnComboBox.Text);
            }

            // The grid always sees the commit as accepted.
            return true;
        }

        /// <summary>
        /// Ends the edit and hides the ComboBox, so leaving it writes nothing.
        /// </summary>
        protected override void Abort(int rowNum)
        {
            log.Debug("L1: JanusGridComboBoxColumn.Abort(" + rowNum.ToString() + ")");
            isEditing = false;
            ColumnComboBox.Hide();
        }

        protected override int GetPreferredHeight(Graphics g, object value)
        {
            log.Debug("L1: JanusGridComboBoxColumn.GetPreferredHeight(" + g.ToString() + ", " + value.ToString() + ")");
            // A fixed preferred height of 100, whatever the value.
            return 100;
        }

        protected override Size GetPreferredSize(Graphics g, object value)
        {
            log.Debug("L1: JanusGridComboBoxColumn.GetPreferredSize(" + g.ToString() + ", " + value.ToString() + ")");
            return base.GetPreferredSize(g, value);
        }

        protected override int GetMinimumHeight()
        {
            log.Debug("L9: JanusGridComboBoxColumn.GetMinimumHeight()");
            // Rows are at least as tall as the ComboBox, so the box fits in the cell.
            return ColumnComboBox.Height;
        }
    }
}
