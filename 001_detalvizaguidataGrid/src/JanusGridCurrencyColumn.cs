/*
 * Provides a data grid column whose cells hold an amount plus a currency name, edited through an
 * amount text box and a currency drop-down laid side by side over the cell. Edit reads the cell's
 * CurrencyData, lays out and fills both controls (and a toggle button when the column is
 * overwritable-readonly), and stores the row, source and editing flag that Commit, Abort and the
 * event handlers rely on later. Commit writes a new CurrencyData back only when amount, currency
 * or override state differ from the stored value. CurrencyListDatas has to be filled before
 * editing so the drop-down has entries to select.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

namespace de.talviza.gui.dataGrid {
    public class JanusGridCurrencyColumn : JanusGridColumnStyle {

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JanusGridCurrencyColumn));

        /// <summary>
        /// One entry of the currency drop-down, identified only by its name.
        /// </summary>
        public class CurrencyListData {
            private string name;

            public CurrencyListData(string name) {
                log.Debug("L1: JanusGridCurrencyColumn.CurrencyListData.CurrencyListData(" + name + ")");
                this.name = name;
            }

            /// <summary>
            /// Equal when obj is this instance, a string equal to the name, or another entry with
            /// the same name.
            /// </summary>
            public override bool Equals(object obj) {
                log.Debug("L1: JanusGridCurrencyColumn.CurrencyListData.Equals(" + obj.ToString() + ")");

                if (this == obj) return true;
                if (obj is String && this.name == (string)obj) return true;
                if (obj is CurrencyListData && ((CurrencyListData)obj).name == name) return true;

                return false;
            }

            /// <summary>
            /// Hashes the name alone, which gives the same hash as a string with that name, in line
            /// with Equals accepting strings.
            /// </summary>
            public override int GetHashCode() {
                log.Debug("L1: JanusGridCurrencyColumn.CurrencyListData.GetHashCode()");

                return name.GetHashCode();
            }

            public string Name {
                get {
                    return name;
                }
            }
        }

        /// <summary>
        /// Cell value of the column: amount text and currency name, plus an override state that is
        /// resolved lazily when the instance knows its grid position.
        /// </summary>
        public class CurrencyData {
            public enum OverwriteStatusT { Overwritten, NotOverwritten, Unknown };
            /// <summary>
            /// Stays Unknown until Overwritten is first read; it is then looked up once through the
            /// grid's event handler and cached.
            /// </summary>
            private OverwriteStatusT overwriteStatus = OverwriteStatusT.Unknown;
            private string currencyValue;
            private string currencyName;
            /// <summary>
            /// Set once CurrencyName changes to a different value; nothing here clears it again.
            /// </summary>
            private bool valueInvalid;
            private JanusGrid janusGrid;
            private uint col;
            private uint row;

            /// <summary>
            /// Built without a grid, so Overwritten on such an instance reads false.
            /// </summary>
            public CurrencyData(string currencyValue, string currencyName) {
                log.Debug("L1: JanusGridCurrencyColumn.CurrencyData.CurrencyData(" + currencyValue + ", " + currencyName + ")");

                this.currencyValue = currencyValue;
                this.currencyName = currencyName;
                this.valueInvalid = false;
            }

            /// <summary>
            /// Built with the grid and cell position so Overwritten can ask the grid's event
            /// handler while the status is Unknown.
            /// </summary>
            public CurrencyData(JanusGrid janusGrid, uint col, uint row, string currencyValue, string currencyName, OverwriteStatusT overwriteStatus) {
                this.janusGrid = janusGrid;
                this.overwriteStatus = overwriteStatus;
                this.col = col;
                this.row = row;
                this.currencyValue = currencyValue;
                this.currencyName = currencyName;
                this.valueInvalid = false;
            }

            public override string ToString() {
                log.Debug("L9: JanusGridCurrencyColumn.CurrencyData.ToString()");

                // An empty amount gives an empty string; otherwise "12.50" and "USD" give "12.50
                // USD".
                if (currencyValue != "") return currencyValue + " " + currencyName;
                return "";
            }

            public bool Overwritten {
                get {
                    // Without a grid nothing can be looked up, so false is returned whatever
                    // status was set earlier.
                    if (janusGrid == null) return false;
                    if (overwriteStatus == OverwriteStatusT.Unknown) {
                        overwriteStatus = janusGrid.JanusGridEventHandler.isAttributeOverwritten(col, row) ? OverwriteStatusT.Overwritten : OverwriteStatusT.NotOverwritten;
                    }
                    return overwriteStatus == OverwriteStatusT.Overwritten;
                }
                set {
                    // Setting fixes the status and stops any later lookup.
                    overwriteStatus = value ? OverwriteStatusT.Overwritten : OverwriteStatusT.NotOverwritten;
                }
            }

            public string CurrencyValue {
                get {
                    return currencyValue;
                }
            }

            public string CurrencyName {
                get {
                    return currencyName;
                }
                set {
                    // Only a real change marks the value invalid; assigning the same name leaves
                    // the flag as it was.
                    if (currencyName != value) {
                        currencyName = value;
                        valueInvalid = true;
                    }
                }
            }

            public bool ValueInvalid {
                get {
                    return valueInvalid;
                }
            }
        }
        /// <summary>
        /// Pixel width of the currency drop-down inside the cell.
        /// </summary>
        private const int LIST_BOX_WIDTH = 50;
        /// <summary>
        /// Gap in pixels between the amount box and the drop-down.
        /// </summary>
        private const int DISTANCE = 2;
        /// <summary>
        /// Editable columns narrower than this are widened by this much when editing starts.
        /// </summary>
        private const int ADITIONAL_COL_WIDTH = 50;

        private ComboBox listBox;
        private DataGridTextBox amountTextBox;
        private CurrencyManager currencyManager;
        /// <summary>
        /// When true, a cell can be edited only while its override state is on, and a toggle button
        /// switches that state during editing.
        /// </summary>
        private readonly bool overwriteableReadonly;
        /// <summary>
        /// Override state of the row under edit, taken from the cell in Edit and flipped by the
        /// button; Commit compares it with the stored value.
        /// </summary>
        private bool overwritten;
        private controls.FlatButton overwriteButton;
        private Image imageOverwrite;

        public JanusGridCurrencyColumn(JanusGrid janusGrid, uint columnIndex, bool overwriteableReadonly)
            : base(janusGrid, columnIndex) {
            log.Debug("L1: JanusGridCurrencyColumn.JanusGridCurrencyColumn()");

            this.overwriteableReadonly = overwriteableReadonly;

            listBox = new ComboBox();
            listBox.Visible = false;
            listBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Its own binding context fills the list from CurrencyListDatas before the box has a
            // parent; Mono fills a DataSource list only through one.
            listBox.BindingContext = new BindingContext();
            listBox.SelectedIndexChanged += new EventHandler(handleListBoxSelectionChanged);

            amountTextBox = new DataGridTextBox();
            amountTextBox.Visible = false;
            amountTextBox.AutoSize = false;

            // Create Overwrite Button
            if (overwriteableReadonly) {
                var myAssembly = Assembly.GetExecutingAssembly();
                try {
                    // A missing or unreadable resource leaves imageOverwrite null, so the button
                    // simply shows no image.
                    imageOverwrite = Image.FromStream(myAssembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.hammer.gif"));
                } catch (Exception) {
                }


                overwriteButton = new controls.FlatButton(true);
                overwriteButton.Size = new System.Drawing.Size(BUTTON_SIZE, BUTTON_SIZE);
                overwriteButton.Click += new System.EventHandler(this.handleOverwriteButtonClick);
                overwriteButton.Image = imageOverwrite;
                overwriteButton.Visible = false;
                overwriteButton.BackColor = System.Drawing.SystemColors.Control;
                overwriteButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            }
        }

        /// <summary>
        /// After a currency change, the row is recomputed. The amount box is then refilled from the
        /// row, because the amount may have been converted, unless an amount was typed into it.
        /// </summary>
        private void handleListBoxSelectionChanged(object sender, EventArgs e) {
            log.Debug("L1: JanusGridCurrencyColumn.handleListBoxSelectionChanged(" + sender.ToString() + ", " + e.ToString() + ")");

            object val = GetColumnValueAtRow(currencyManager, this.rowNumber);
            if (val is CurrencyData) {
                CurrencyData currencyData = (CurrencyData)val;
                string currencyName = ((CurrencyListData)listBox.SelectedItem).Name;
                // Only a differing name is written, which sets ValueInvalid, and then the grid
                // recomputes the whole row.
                if (currencyName != currencyData.CurrencyName) {
                    currencyData.CurrencyName = currencyName;
                    this.janusGrid.JanusGridEventHandler.applyAndUpdateGridDataRow(this.rowNumber);
                }

                // Read again after the recompute, because the cell value may have been replaced
                // with a converted amount.
                CurrencyData transferData = GetColumnValueAtRow(this.currencyManager, this.rowNumber) as CurrencyData;
                // If the box still shows the old amount, nothing was typed into it, so the
                // recomputed amount is shown; typed text is kept.
                if (this.amountTextBox.Text == currencyData.CurrencyValue)
                    this.amountTextBox.Text = transferData.CurrencyValue.ToString();
            }
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible) {
            log.Debug("L1: Edit(CurrenyManager, " + rowNum.ToString() + ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            // Hack for DataGridView bug
            // see here: http://support.microsoft.com/kb/913736/de
            // see datagrid source from Microsoft: http://referencesource.microsoft.com/#System.Windows.Forms/winforms/Managed/System/WinForms/DataGrid.cs,11176e3b80402c28
            if (bounds.Width == 0 || bounds.Height == 0) return;

            // Editable cells need room for both controls; a column of width 40 becomes 90 and the
            // bounds widen to match.
            if (!this.ReadOnly && this.Width < ADITIONAL_COL_WIDTH) {
                this.Width += ADITIONAL_COL_WIDTH;
                bounds.Width += ADITIONAL_COL_WIDTH;
            }

            object val = GetColumnValueAtRow(source, rowNum);
            CurrencyData currencyData = (val is CurrencyData) ? (CurrencyData)val : null;
            // Modify readOnly flag when overwritable readonly is given
            if (overwriteableReadonly) {
                // Adds 21 pixels unless the column is already wide enough: editable columns need
                // at least 71, read-only ones at least 21.
                if ((!this.ReadOnly && this.Width < ADITIONAL_COL_WIDTH + 21) || (this.ReadOnly && this.Width < 21)) {
                    this.Width += 21;
                    bounds.Width += 21;

                }
                if (currencyData != null) {
                    overwritten = currencyData.Overwritten;
                }
                else {
                    // Without a CurrencyData cell value, the override state is asked for directly.
                    overwritten = janusGrid.JanusGridEventHandler.isAttributeOverwritten(columnIndex, (uint)rowNum);
                }
                // Overwritable cells are editable exactly while overridden; this replaces the
                // readOnly value the caller passed.
                readOnly = !overwritten;
            }

            // An EditException from the base ends editing before any control is shown.
            try {
                base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
            } catch (EditException) {
                return;
            }
            // Checks the column's own ReadOnly, not the readOnly argument, so an overwritable cell
            // that is not overridden still gets its controls, with a read-only amount box.
            if (this.ReadOnly)
                return;

            // Remove previous event handler (because we want to avoid mass multiple events occur while setting up)
            listBox.SelectedIndexChanged -= new EventHandler(handleListBoxSelectionChanged);

            // These three fields tie the later Commit, Abort and event handlers to this cell.
            isEditing = true;
            rowNumber = rowNum;
            currencyManager = source;

            amountTextBox.BorderStyle = BorderStyle.None;
            amountTextBox.Parent = TextBox.Parent;
            amountTextBox.Location = new Point(bounds.Location.X + 1, bounds.Location.Y + 2);
            // The amount box takes the cell width minus the drop-down, the gap and one pixel; a
            // width of 100 gives 100-50-2-1 = 47.
            amountTextBox.Size = new Size(bounds.Width - LIST_BOX_WIDTH - DISTANCE - 1, bounds.Height - 2);
            amountTextBox.Text = currencyData != null ? currencyData.CurrencyValue.ToString() : "";
            amountTextBox.TextAlign = Alignment;
            // Clears and hides the grid's own text box, so only amountTextBox and the drop-down show
            // the value.
            TextBox.Text = "";
            TextBox.Refresh();
            TextBox.Visible = false;

            // Find selected currency
            int currIndex = 0;
            if (currencyData != null) {
                bool nameFound = false;
                foreach (CurrencyListData currData in CurrencyListDatas) {
                    if (currData.Name == currencyData.CurrencyName) {
                        nameFound = true;
                        break;
                    }
                    currIndex++;
                }
                if (!nameFound) {
                    currIndex = 0;
                }
            }

            listBox.Parent = TextBox.Parent;
            listBox.Visible = true;
            // Set while the selection handler is detached, so selecting the cell's own currency
            // triggers no recompute.
            listBox.SelectedIndex = currIndex;
            // The drop-down sits right of the amount box; bounds.X of 10 and a box width of 47
            // give X = 11 + 47 + 2 = 60.
            listBox.Location = new Point(amountTextBox.Location.X + amountTextBox.Size.Width + DISTANCE, bounds.Location.Y - 1);
            listBox.Size = new Size(LIST_BOX_WIDTH, bounds.Height);

            if (overwriteableReadonly) {
                // Shrinks the amount box and shifts the drop-down left by 21, so the button fits
                // into the rightmost 21 pixels of the bounds.
                amountTextBox.Size = new Size(amountTextBox.Size.Width - 21, amountTextBox.Size.Height);
                amountTextBox.ReadOnly = readOnly;

                listBox.Location = new Point(listBox.Location.X - 21, listBox.Location.Y);

                // Create small overwrite button
                Point currencyButtonLocation = new Point(bounds.X + bounds.Width - 21, bounds.Y);
                overwriteButton.Parent = TextBox.Parent;
                overwriteButton.Location = currencyButtonLocation;
                overwriteButton.Visible = true;
                // The button shows the override state that was current when editing began.
                overwriteButton.ToggleButtonChecked = overwritten;
            }
            amountTextBox.SetDataGrid(this.DataGridTableStyle.DataGrid);
            amountTextBox.Visible = true;

            amountTextBox.BringToFront();
            listBox.BringToFront();
            amountTextBox.Focus();

            // Restore event handler
            listBox.SelectedIndexChanged += new EventHandler(handleListBoxSelectionChanged);
        }

        protected override bool Commit(CurrencyManager dataSource, int rowNum) {
            log.Debug("L1: JanusGridCurrencyColumn.Commit(" + dataSource.ToString() + ", " + rowNum.ToString() + ")");

            // Nothing to do unless this column is editing this very row and it is the source's
            // current row; true is returned either way.
            if (!this.isEditing || rowNum != this.rowNumber || rowNum != dataSource.Position)
                return true;

            // Controls are hidden before any comparison, so they disappear even when nothing
            // changed.
            isEditing = false;
            if (overwriteableReadonly) overwriteButton.Hide();
            listBox.Hide();
            amountTextBox.Hide();

            // Check, if
            //  - overwritten state has changed
            //  - listBox selection has changed
            //  - textBox's content has changed
            // If, no, then do nothing!
            CurrencyListData newlySelected = (CurrencyListData)listBox.SelectedItem;
            object val = GetColumnValueAtRow(dataSource, rowNum);
            if (val is CurrencyData) {
                CurrencyData currencyData = (CurrencyData)val;
                // Overwritable columns also count a toggled override state as a change.
                if (overwriteableReadonly && currencyData.CurrencyValue == amountTextBox.Text && currencyData.CurrencyName == newlySelected.Name && overwritten == currencyData.Overwritten) return true;
                if (!overwriteableReadonly && currencyData.CurrencyValue == amountTextBox.Text && currencyData.CurrencyName == newlySelected.Name) return true;
            }
            else if (val is System.DBNull && amountTextBox.Text == "") return true;

            // A fresh CurrencyData replaces the cell; for overwritable columns it carries the grid
            // position and a known override status, so no later lookup is needed.
            if (overwriteableReadonly) {
                SetColumnValueAtRow(dataSource, rowNum, new CurrencyData(janusGrid, this.columnIndex, (uint)rowNum, amountTextBox.Text, newlySelected.Name, overwritten ? CurrencyData.OverwriteStatusT.Overwritten : CurrencyData.OverwriteStatusT.NotOverwritten));
            }
            else {
                SetColumnValueAtRow(dataSource, rowNum, new CurrencyData(amountTextBox.Text, newlySelected.Name));
            }
            return true;
        }

        /// <summary>
        /// Toggles the override state of the row under edit; turning it on unlocks the amount box,
        /// turning it off restores the computed amount.
        /// </summary>
        private void handleOverwriteButtonClick(object sender, EventArgs e) {
            log.Debug("L1: handleOverwriteButtonClick(" + sender.ToString() + ", " + e.ToString() + ")");

            // Clicks while no edit is in progress are ignored.
            if (!isEditing) return;

            overwritten = !overwritten;

            amountTextBox.ReadOnly = !overwritten;

            if (!overwritten) {
                // Revert textBox's and value's content to previous state (which was originally displayed)
                object val = GetColumnValueAtRow(currencyManager, rowNumber);
                if (val is CurrencyData) {
                    CurrencyData currencyData = (CurrencyData)val;
                    // Update data (which is specific for this column) to force number transfer from data model to column cell
                    currencyData.Overwritten = false;
                    // Apply new value and update data which is specific to all columns
                    this.janusGrid.JanusGridEventHandler.applyAndUpdateGridDataRow(this.rowNumber);

                    // Apply displayed value again because the real value has been updated with the above statement
                    int lastIndexOfBlank = TextBox.Text.LastIndexOf(' ');
                    if (lastIndexOfBlank >= 0) {
                        amountTextBox.Text = TextBox.Text.Substring(0, lastIndexOfBlank);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the edit: controls are hidden and nothing is written back.
        /// </summary>
        protected override void Abort(int rowNum) {
            log.Debug("L1: JanusGridCurrencyColumn.Abort(" + rowNum.ToString() + ")");
            isEditing = false;
            listBox.Hide();
            amountTextBox.Hide();
            if (overwriteableReadonly) overwriteButton.Hide();
        }

        /// <summary>
        /// Every row is as tall as the amount box, whatever the value.
        /// </summary>
        protected override int GetPreferredHeight(Graphics g, object value) {
            log.Debug("L1: JanusGridCurrencyColumn.GetPreferredHeight(" + g.ToString() + ", " + value.ToString() + ")");
            return GetMinimumHeight();
        }

        protected override int GetMinimumHeight() {
            log.Debug("L9: JanusGridCurrencyColumn.GetMinimumHeight()");
            return amountTextBox.Height;
        }

        /// <summary>
        /// Backed directly by the drop-down's DataSource; Edit enumerates it as CurrencyListData
        /// items, and Name serves as both display and value member.
        /// </summary>
        public System.Collections.ArrayList CurrencyListDatas {
            get {
                return (System.Collections.ArrayList)listBox.DataSource;
            }
            set {
                listBox.DataSource = value;
                listBox.DisplayMember = "Name";
                listBox.ValueMember = "Name";
            }
        }
    }
}
