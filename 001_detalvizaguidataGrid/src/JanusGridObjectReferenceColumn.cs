/*
 * Shows a related object as read-only text in a grid cell and, while the cell is edited, lays up
 * to four buttons over its right edge: new or edit, select, disconnect and delete. Edit narrows
 * the text box and places the buttons that exist. Button clicks and Ctrl shortcuts on the text box
 * lead to the same private actions. Each action calls the grid handler for the stored column and
 * row, then asks the grid to begin editing that cell again, so the text and button states are
 * refreshed. Paint fills the button area while the edited row is drawn, Commit hides the buttons,
 * and the inherited isEditing and rowNumber fields tie all of this to the row being edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using de.talviza.gui.controls;
using log4net;

namespace de.talviza.gui.dataGrid
{
    public class JanusGridObjectReferenceColumn : JanusGridColumnStyle
    {
        /// <summary>
        /// Each button stays null unless the constructor asks for it. A missing button takes its 21
        /// pixels out of ButtonAreaWidth and makes the matching action do nothing, even when
        /// started from a shortcut.
        /// </summary>
        private FlatButton newEditButton = null;
        private FlatButton deleteButton = null;
        private FlatButton selectButton = null;
        private FlatButton disconnectButton = null;

        /* images for buttons */
        private System.Drawing.Image imageNew = null;
        private System.Drawing.Image imageEdit = null;
        private System.Drawing.Image imageSelect = null;
        private System.Drawing.Image imageDisconnect = null;
        private System.Drawing.Image imageDelete = null;

        private static readonly ILog log = LogManager.GetLogger(typeof(JanusGridObjectReferenceColumn));

        public JanusGridObjectReferenceColumn(JanusGrid janusGrid, uint columnIndex, bool showNewEditButton, bool showSelectButton, bool showDisconnectButton, bool showDeleteButton)
            : base(janusGrid, columnIndex)
        {
            log.Debug("L1: JanusGridObjectReferenceColumn()");

            // Images come from resources embedded in this assembly. A failed load is swallowed,
            // which leaves that image and every image after it null.
            Assembly assembly = Assembly.GetExecutingAssembly();
            try
            {
                this.imageNew = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.new.gif"));
                this.imageEdit = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.open.gif"));
                this.imageSelect = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.select.gif"));
                this.imageDisconnect = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.disconnect.gif"));
                this.imageDelete = Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.delete.gif"));
            }
            catch (Exception) {}

            // Buttons are built hidden, and only Edit places and shows them.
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
            if (showSelectButton)
            {
                this.selectButton = new FlatButton(false);
                this.selectButton.Size = new Size(BUTTON_SIZE, BUTTON_SIZE);
                this.selectButton.Click += new System.EventHandler(handleSelectButtonButtonClick);
                this.selectButton.Image = this.imageSelect;
                this.selectButton.Visible = false;
                this.selectButton.BackColor = SystemColors.Control;
                this.selectButton.FlatStyle = FlatStyle.Popup;
            }
            if (showDisconnectButton)
            {
                this.disconnectButton = new FlatButton(false);
                this.disconnectButton.Size = new Size(BUTTON_SIZE, BUTTON_SIZE);
                this.disconnectButton.Click += new System.EventHandler(handleDisconnectButtonButtonClick);
                this.disconnectButton.Image = this.imageDisconnect;
                this.disconnectButton.Visible = false;
                this.disconnectButton.BackColor = SystemColors.Control;
                this.disconnectButton.ForeColor = SystemColors.Control;
                this.disconnectButton.FlatStyle = FlatStyle.Popup;
            }
            if (showDeleteButton)
            {
                this.deleteButton = new FlatButton(false);
                this.deleteButton.Size = new Size(BUTTON_SIZE, BUTTON_SIZE);
                this.deleteButton.Click += new System.EventHandler(handleDeleteButtonButtonClick);
                this.deleteButton.Image = this.imageDelete;
                this.deleteButton.Visible = false;
                this.deleteButton.BackColor = SystemColors.Control;
                this.deleteButton.ForeColor = SystemColors.Control;
                this.deleteButton.FlatStyle = FlatStyle.Popup;
            }

            // Shortcuts are read from the text box that the base class provides.
            this.TextBox.KeyDown += new KeyEventHandler(handleKeyDown);
        }

        /// <summary>
        /// 21 pixels for each existing button, so from 0 to 84.
        /// </summary>
        private int ButtonAreaWidth
        {
            get
            {
                int res = 0;
                if (this.newEditButton != null) res += 21;
                if (this.selectButton != null) res += 21;
                if (this.disconnectButton != null) res += 21;
                if (this.deleteButton != null) res += 21;
                return res;
            }
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            log.Debug("L9: Paint(Graphics, " + bounds.ToString() + ", CurrencyManager, " + rowNum.ToString() + ", Brush, Brush, alignToRight)");

            // While this row is edited, the button area on the right is filled with the control
            // colour, and the base draws only the rest. Example: a width of 150 with all four
            // buttons fills 84 pixels at X+66 and leaves 66 for the text.
            if (this.isEditing && rowNum == this.rowNumber)
            {
                Brush brushFill = SystemBrushes.Control;
                Rectangle rectFill = bounds;

                rectFill.Width = this.ButtonAreaWidth;
                rectFill.X = bounds.X + bounds.Width - rectFill.Width;
                g.FillRectangle(brushFill, rectFill);

                bounds.Width -= rectFill.Width;
            }

            base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
            log.Debug("L1: Edit(CurrenyManager, " + rowNum.ToString() + ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            // Zero-sized cells are skipped. An EditException from the base Edit leaves isEditing
            // unchanged, and no buttons are shown.
            if (bounds.Width == 0 || bounds.Height == 0) return;

            this.rowNumber = rowNum;
            try { base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible); }
            catch (EditException) { return; }

            this.isEditing = true;

            /* Make room for button area on the right */
            this.TextBox.Size = new Size(this.TextBox.Size.Width - this.ButtonAreaWidth, this.TextBox.Size.Height);
            // The text box shrinks by the button area from whatever size it has after the base
            // Edit. It is always read-only, because the value changes only through the handler
            // actions.
            this.TextBox.ReadOnly = true;

            /* Show buttons */
            Point buttonLocation = new Point(bounds.X + bounds.Width - this.ButtonAreaWidth + 1, bounds.Y);

            // Starting at bounds.X + bounds.Width - ButtonAreaWidth + 1, each button takes the
            // next 21 pixels. Example: X 100, width 150 and four buttons give positions 167, 188,
            // 209 and 230.
            if (this.newEditButton != null)
            {
                this.newEditButton.Parent = this.TextBox.Parent;
                this.newEditButton.Location = buttonLocation;
                buttonLocation.X += 21;
                // Empty text means no object is connected, so the button offers to create one.
                // Otherwise it offers to edit the object.
                this.newEditButton.Image = this.TextBox.Text == "" ? this.imageNew : this.imageEdit;
                // A button is visible only if the checked position lies right of the cell's left
                // edge. For the first three buttons the check comes after the 21-pixel step, and
                // for delete it uses the button's own left edge.
                this.newEditButton.Visible = buttonLocation.X > bounds.X;
            }
            if (this.selectButton != null)
            {
                this.selectButton.Parent = this.TextBox.Parent;
                this.selectButton.Location = buttonLocation;
                buttonLocation.X += 21;
                this.selectButton.Visible = buttonLocation.X > bounds.X;
            }
            if (this.disconnectButton != null)
            {
                this.disconnectButton.Parent = this.TextBox.Parent;
                this.disconnectButton.Location = buttonLocation;
                buttonLocation.X += 21;
                this.disconnectButton.Visible = buttonLocation.X > bounds.X;
                // Disconnect and delete are enabled only while an object is shown.
                this.disconnectButton.Enabled = this.TextBox.Text != "";
            }
            if (this.deleteButton != null)
            {
                this.deleteButton.Parent = this.TextBox.Parent;
                this.deleteButton.Location = buttonLocation;
                this.deleteButton.Visible = buttonLocation.X > bounds.X;
                this.deleteButton.Enabled = this.TextBox.Text != "";
            }
        }

        protected override bool Commit(CurrencyManager source, int rowNum)
        {
            log.Debug("L1: Commit(" + source.ToString() + ", " + rowNum.ToString() + ")");

            // Buttons are hidden only for the row being edited. The base Commit always runs and
            // supplies the result.
            if (this.isEditing && rowNum == this.rowNumber)
            {
                this.isEditing = false;

                if (this.newEditButton != null) this.newEditButton.Hide();
                if (this.selectButton != null) this.selectButton.Hide();
                if (this.disconnectButton != null) this.disconnectButton.Hide();
                if (this.deleteButton != null) this.deleteButton.Hide();
            }

            return base.Commit(source, rowNum);
        }

        private void handleNewEditButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleNewEditButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            this.newEditRelationObject();
        }

        private void handleSelectButtonButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleSelectButtonButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            this.selectRelationObject();
        }

        private void handleDisconnectButtonButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleDisconnectButtonButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            this.disconnectRelationObject();
        }

        private void handleDeleteButtonButtonClick(object sender, EventArgs e)
        {
            log.Debug("L1: handleDeleteButtonButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            this.deleteRelationObject();
        }

        /// <summary>
        /// Shortcuts need Ctrl. Ctrl+E and Ctrl+N both lead to newEditRelationObject, but each is
        /// consumed only in its own state: E when an object is shown and N when the text is empty;
        /// otherwise the key passes on. Ctrl+D, Ctrl+X and Ctrl+S are always marked handled, even
        /// if the action returns early.
        /// </summary>
        private void handleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.E:
                        if (this.TextBox.Text != "")
                        {
                            this.newEditRelationObject();
                            e.Handled = true;
                        }
                        break;

                    case Keys.N:
                        if (this.TextBox.Text == "")
                        {
                            this.newEditRelationObject();
                            e.Handled = true;
                        }
                        break;

                    case Keys.D:
                        this.disconnectRelationObject();
                        e.Handled = true;
                        break;

                    case Keys.X:
                        this.deleteRelationObject();
                        e.Handled = true;
                        break;

                    case Keys.S:
                        this.selectRelationObject();
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// This and each action below require editing and the matching button. Each calls the
        /// handler for the stored column and row, then calls BeginEdit on the same cell so Edit can
        /// run again and show the new state.
        /// </summary>
        private void selectRelationObject()
        {
            if (!this.isEditing || this.selectButton == null) return;

            this.janusGrid.JanusGridHandler.selectRelationObject(this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        private void disconnectRelationObject()
        {
            if (!this.isEditing || this.disconnectButton == null) return;

            this.janusGrid.JanusGridHandler.disconnectRelationObject(this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        private void deleteRelationObject()
        {
            if (!this.isEditing || this.deleteButton == null) return;

            this.janusGrid.JanusGridHandler.deleteRelationObject(this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }

        private void newEditRelationObject()
        {
            if (!this.isEditing || this.newEditButton == null) return;

            // As with the button image, the text decides: non-empty text edits the connected
            // object, and empty text creates one.
            if (this.TextBox.Text != "") this.janusGrid.JanusGridHandler.editRelationObject(this.columnIndex, (uint)this.rowNumber);
            else this.janusGrid.JanusGridHandler.createRelationObject(this.columnIndex, (uint)this.rowNumber);

            this.DataGridTableStyle.DataGrid.BeginEdit(this, this.rowNumber);
        }
    }
}
