/*
 * Replaces a grid cell's text editor with a drop-down list of objects the row can be related to,
 * plus optional new/edit and delete buttons on the right. When editing starts, Edit fills the list
 * from the grid handler, preselects the object that is connected now and places the buttons.
 * Picking an object connects it through the handler, and picking the first placeholder item
 * disconnects. Each button or selection action calls the handler and then asks the grid to begin
 * editing the same cell again, so Edit can rebuild the list and buttons from the handler's new
 * state. Commit hides the list and buttons, and the inherited isEditing and rowNumber fields tie
 * every action to the row being edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using de.talviza.gui.controls;
using log4net;

namespace de.talviza.gui.dataGrid
{
    public class JanusGridDropDownListReferenceColumn : JanusGridColumnStyle
    {
        /// <summary>
        /// Each button stays null unless the constructor asks for it. Every use checks for null,
        /// and ButtonAreaWidth counts only the buttons that exist.
        /// </summary>
        private FlatButton newEditButton = null;
        private FlatButton deleteButton = null;

        /* control instances */
        private System.Windows.Forms.ComboBox comboBox;

        /* images for buttons */
        private System.Drawing.Image imageNew = null;
        private System.Drawing.Image imageEdit = null;
        private System.Drawing.Image imageDelete = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(JanusGridDropDownListReferenceColumn));

        public JanusGridDropDownListReferenceColumn(JanusGrid janusGrid, uint columnIndex, bool showNewEditButton, bool showDeleteButton)
            : base(janusGrid, columnIndex)
        {
            log.Debug("L1: JanusGridDropDownListReferenceColumn()");

            // Images are read from resources embedded in this assembly. A failed load is
            // swallowed, which leaves that image and all later ones in the block null, so a button
            // may show no image.
            Assembly assembly = Assembly.GetExecutingAssembly();
            try
            {
                this.imageNew = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.new.gif"));
                this.imageEdit = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.open.gif"));
                this.imageDelete = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.delete.gif"));
            }
            catch (Exception) {}

            // Buttons are created hidden, and only Edit positions and shows them.
            if (showNewEditButton)
            {
                this.newEditButton = new FlatButton(false);
                this.newEditButton.Size = new Size(BUTTON_SIZE, BUTTON_SIZE);
                this.newEditButton.Click += new System.EventHandler(handleNewEditButtonClick);
                this.newEditButton.Image = this.imageNew;
                this.newEditButton.Visible = false;
                this.newEditButton.BackColor = SystemColors.Control;
                this.newEditButton.FlatStyle = FlatStyle.Popup;
            }
            if (showDeleteButton)
            {
                this.deleteButton = new FlatButton(false);
                this.deleteButton.Size = new Size(BUTTON_SIZE, BUTTON_SIZE);
                this.deleteButton.Click += new System.EventHandler(handleDeleteButtonClick);
                this.deleteButton.Image = this.imageDelete;
                this.deleteButton.Visible = false;
                this.deleteButton.BackColor = SystemColors.Control;
                this.deleteButton.ForeColor = SystemColors.Control;
                this.deleteButton.FlatStyle = FlatStyle.Popup;
            }

            // DropDownList style lets the user pick only listed items and not type text. The
            // selection handler is attached once here, and Edit detaches and reattaches it around
            // its own selection changes.
            this.comboBox = new ComboBox();
            this.comboBox.Visible = false;
            this.comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox.SelectedIndexChanged += new System.EventHandler(handleComboBoxSelectedIndexChanged);
        }


        /// <summary>
        /// Width reserved at the cell's right edge: 21 pixels for each existing button, so 0, 21 or
        /// 42.
        /// </summary>
        private int ButtonAreaWidth
        {
            get
            {
                int res = 0;
                if (this.newEditButton != null) res += 21;
                if (this.deleteButton != null) res += 21;
                return res;
            }
        }

        /// <summary>
        /// Draws the cell through the base class unchanged, because the combo box and buttons are
        /// separate controls laid over the cell while editing.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            log.Debug("L9: Paint(Graphics, " + bounds.ToString() + ", CurrencyManager, " + rowNum.ToString() + ", Brush, Brush, alignToRight)");

            base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
            log.Debug("L1: Edit(CurrenyManager, " + rowNum.ToString() + ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            // Nothing is set up for a cell with zero width or height, and isEditing keeps its
            // value.
            if (bounds.Width == 0 || bounds.Height == 0) return;

            // rowNumber is recorded before the base call. An EditException from the base ends Edit
            // without marking the column as editing.
            this.rowNumber = rowNum;
            try { base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible); }
            catch (EditException) { return; }

            this.isEditing = true;

            // The base text box is hidden, and the combo box takes its parent and the cell's area,
            // narrowed by the button area. Example: a 150-pixel cell with both buttons gives a
            // 108-pixel list.
            this.TextBox.Visible = false;

            this.comboBox.Parent = this.TextBox.Parent;
            this.comboBox.Visible = true;
            this.comboBox.Location = new Point(bounds.X, bounds.Y);
            this.comboBox.Size = new Size(bounds.Width - this.ButtonAreaWidth, bounds.Height);

            // The list is rebuilt on every Edit. Item 0, "<->", is a plain string that stands for
            // no connection, and selecting it makes handleComboBoxSelectedIndexChanged disconnect.
            this.comboBox.Items.Clear();
            this.comboBox.Items.Add("<->");

            string[] linkedOids;
            string[] linkedTexts;
            // The handler supplies parallel arrays of object ids and display texts, and a null id
            // array leaves only the placeholder. The texts are indexed over the ids' length, so
            // both arrays must have the same length.
            this.janusGrid.JanusGridHandler.getPossibleRelationObjects(this.columnIndex, (uint)this.rowNumber, out linkedOids, out linkedTexts);
            if (linkedOids != null)
                for (int i = 0; i < linkedOids.Length; i++)
                    this.comboBox.Items.Add(new JanusObjectReference(linkedOids[i], linkedTexts[i]));

            // The selection handler is detached while the current connection is selected, so
            // restoring the selection does not call back into the handler as a new connection.
            this.comboBox.SelectedIndexChanged -= new System.EventHandler(handleComboBoxSelectedIndexChanged);

            string oid;
            string text = this.janusGrid.JanusGridHandler.getConnectedRelationObject(
                this.columnIndex, (uint)this.rowNumber, out oid);
            // Empty text means nothing is connected, so the placeholder is selected. A connected
            // object that is missing from the list gets no selection here.
            if (text != "")
            {
                // References to the same object are equal, so Contains finds the list item above.
                JanusObjectReference o = new JanusObjectReference(oid, text);
                if (this.comboBox.Items.Contains(o))
                    this.comboBox.SelectedItem = o;
            }
            else this.comboBox.SelectedIndex = 0;

            this.comboBox.SelectedIndexChanged += new System.EventHandler(handleComboBoxSelectedIndexChanged);

            // Buttons are placed left to right from the start of the button area, 21 pixels apart.
            // Example: with bounds X 100, width 150 and two buttons, new/edit sits at 209 and
            // delete at 230.
            Point buttonLocation = new Point(bounds.X + bounds.Width - this.ButtonAreaWidth + 1, bounds.Y);

            if (this.newEditButton != null)
            {
                this.newEditButton.Parent = this.TextBox.Parent;
                this.newEditButton.Location = buttonLocation;
                buttonLocation.X += 21;
                // Shows the new image when the cell text is empty and the edit image otherwise.
                // The button is visible only if the point 21 pixels past its left edge lies right
                // of the cell's left edge.
                this.newEditButton.Image = this.TextBox.Text == "" ? this.imageNew : this.imageEdit;
                this.newEditButton.Visible = buttonLocation.X > bounds.X;
            }
            if (this.deleteButton != null)
            {
                this.deleteButton.Parent = this.TextBox.Parent;
                this.deleteButton.Location = buttonLocation;
                this.deleteButton.Visible = buttonLocation.X > bounds.X;
                // Delete is shown when its left edge lies right of the cell's left edge, and it is
                // enabled only when the cell text is not empty.
                this.deleteButton.Enabled = this.TextBox.Text != "";
            }
        }

        protected override bool Commit(CurrencyManager source, int rowNum)
        {
            log.Debug("L1: Commit(" + source.ToString() + ", " + rowNum.ToString() + ")");

            // Only the row being edited is closed down. The base Commit runs on every call, and
            // its result is returned.
            if (this.isEditing && rowNum == this.rowNumber)
            {
                this.isEditing = false;

                this.comboBox.Hide();

                if (this.newEditButton != null) this.newEditButton.Hide();
                if (this.deleteButton != null) this.deleteButton.Hide();
            }

            return base.Commit(source, rowNum);
        }

        /// <summary>
        /// This and the next three actions do nothing unless editing. Each calls the handler for
        /// the stored column and row, then calls BeginEdit on the same cell so Edit can run again
        /// and reload the list and buttons.
        /// </summary>
        private void connectRelationObject(string sOid)
        {
            if (!this.isEditing) return;

            this.janusGrid.JanusGridHandler.connectRelationObject(
                this.columnIndex, (uint)this.rowNumber, sOid);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        private void disconnectRelationObject()
        {
            if (!this.isEditing) return;

            this.janusGrid.JanusGridHandler.disconnectRelationObject(
                this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        private void newEditRelationObject()
        {
            // The list selection picks the action: index 0, the placeholder, creates an object,
            // and any other index edits the connected one.
            if (!this.isEditing || this.newEditButton == null) return;

            if (this.comboBox.SelectedIndex != 0)
                this.janusGrid.JanusGridHandler.editRelationObject(
                    this.columnIndex, (uint)this.rowNumber);
            else
                this.janusGrid.JanusGridHandler.createRelationObject(
                    this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        private void deleteRelationObject()
        {
            // Acts only when the delete button exists, so it is reachable only through that
            // button.
            if (!this.isEditing || this.deleteButton == null) return;

            this.janusGrid.JanusGridHandler.deleteRelationObject(
                this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        /* event handler */

        private void handleNewEditButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleNewEditButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            this.newEditRelationObject();
        }

        private void handleDeleteButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleDeleteButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            this.deleteRelationObject();
        }

        /// <summary>
        /// Any item that is a JanusObjectReference connects its Oid. The placeholder string, or no
        /// selection at all, disconnects.
        /// </summary>
        private void handleComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            object selectedItem = this.comboBox.SelectedItem;
            if (selectedItem is JanusObjectReference)
            {
                JanusObjectReference item = selectedItem as JanusObjectReference;
                this.connectRelationObject(item.Oid);
            }
            else this.disconnectRelationObject();
        }
    }
}
