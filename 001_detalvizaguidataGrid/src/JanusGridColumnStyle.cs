/*
 * A text-box column for the janus grid that adds a data row when an edit starts on the row past
 * the last one, lets the grid's event handler accept or refuse each edit start, and refuses edits
 * on cells without write permission by throwing EditException. Paint colours rows by their
 * invalid, changed or editing state, and while isEditing is set it leaves the cell of row
 * rowNumber undrawn so a subclass's own editing control can cover it. Subclasses set isEditing and
 * rowNumber. Sorting follows the same three-step cycle as the check-box column.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace de.talviza.gui.dataGrid
{
    public class JanusGridColumnStyle : DataGridTextBoxColumn
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(JanusGridColumnStyle));
        /// <summary>
        /// Thrown from Edit when an edit may not start; the combo-box column catches it to abandon
        /// the edit.
        /// </summary>
        public class EditException : System.ApplicationException
        {
            public EditException() : base()
            {
            }
        }
        public enum SortDirection { Ascending, Descending, Unsorted };
        protected const int BUTTON_SIZE = 20;
        protected const int BUTTON_DISTANCE = 1;
        protected JanusGrid janusGrid;
        protected bool sortable;
        /// <summary>
        /// Set by subclasses while their own editor is open; Paint skips the edited row's cell
        /// while it is true.
        /// </summary>
        protected bool isEditing;
        protected JanusGridColumnStyle.SortDirection sortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
        protected uint columnIndex;
        /// <summary>
        /// -1 matches no row, so Paint skips nothing until a subclass records one.
        /// </summary>
        protected int rowNumber = -1; // the currently edited row

        public JanusGridColumnStyle(JanusGrid janusGrid, uint columnIndex)
            : base()
        {
            log.Debug("L1: JanusGridColumnStyle.JanusGridColumnStyle()");
            this.janusGrid = janusGrid;
            this.columnIndex = columnIndex;
        }

        /// <summary>
        /// Abort is virtual, so a subclass's override runs here before isEditing is cleared.
        /// </summary>
        public void abort(int rownum)
        {
            // Proxy function for protected Abort(int rownum);
            this.Abort(rownum);
            // The aborted edit is over, so a later Commit writes nothing back.
            this.isEditing = false;
        }

        /// <summary>
        /// Unsorted goes to Ascending, then Descending, then back to Unsorted; nothing changes
        /// while the column is not sortable.
        /// </summary>
        public void nextColumnSortDirection()
        {
            if (!sortable)
            {
                return;
            }
            switch (sortDirection)
            {
                case (JanusGridColumnStyle.SortDirection.Ascending):
                    {
                        sortDirection = JanusGridColumnStyle.SortDirection.Descending;
                        break;
                    }
                case (JanusGridColumnStyle.SortDirection.Descending):
                    {
                        sortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
                        break;
                    }
                case (JanusGridColumnStyle.SortDirection.Unsorted):
                    {
                        sortDirection = JanusGridColumnStyle.SortDirection.Ascending;
                        break;
                    }
            }
        }

        public JanusGridColumnStyle.SortDirection ColumnSortDirection
        {
            get
            {
                return sortDirection;
            }
            // Ignored while the column is not sortable.
            set
            {
                if (sortable)
                {
                    sortDirection = value;
                }
            }
        }

        public bool Sortable
        {
            get
            {
                return sortable;
            }
            set
            {
                sortable = value;
            }
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds,
            bool readOnly, string instantText, bool cellIsVisible)
        {
            log.Debug("L1: JanusGridColumnStyle.Edit(CurrencyManager, " + rowNum.ToString() +
                    ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");

            // A rowNum equal to the row count is the grid's empty row below the data, so a
            // DataTable row is created first; with 3 rows, editing row 3 adds a fourth.
            if (rowNum == janusGrid.DataTable.Rows.Count)
                janusGrid.JanusGridEventHandler.createNewRow();

            // If the event handler refuses, EditException is thrown and no editing control is
            // shown.
            if (janusGrid.JanusGridEventHandler.handleDataColumnEditingStart(rowNum))
            {
                // The row is selected before the permission check, so a refused cell still leaves
                // its row selected.
                JanusDataGrid.selectEditedRow(this.DataGridTableStyle.DataGrid, rowNum);
                if (!(janusGrid.JanusGridHandler.getWritePermission(columnIndex, (uint)rowNum)))
                {
                    // The repaint comes before the throw, so the selection change shows even
                    // though the edit is refused.
                    this.DataGridTableStyle.DataGrid.Invalidate();
                    this.DataGridTableStyle.DataGrid.Update();
                    // if editing is not allowed, then throw an Exception! We don't want this piece of code to be able
                    // to do anything without write permissions for the column!
                    throw new EditException();
                }
                // base.Edit opens the text box, and the following Invalidate and Update repaint
                // the grid with the new row colours at once.
                base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
                this.DataGridTableStyle.DataGrid.Invalidate();
                this.DataGridTableStyle.DataGrid.Update();
            }
            else
                throw new EditException();
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum,
            Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            Brush rowBrush;

            log.Debug("L9: Paint(Graphics, " + bounds.ToString() + ", CurrencyManager, " + rowNum.ToString() +
                ", Brush, Brush, alignToRight)");
            // While this column edits row rowNumber, nothing is drawn for that cell, leaving the
            // space to the editor; with isEditing false every row is drawn.
            if ((!((this.isEditing) && (rowNum == this.rowNumber))))
            {
                // Invalid (red) takes precedence over changed (yellow), which takes precedence
                // over the grid's current editing row (light green); other rows keep the grid's
                // own back brush.
                if (janusGrid.InvalidRowsIds.Contains(rowNum))
                    rowBrush = Brushes.Red;
                else if (janusGrid.ChangedRowsIds.Contains(rowNum))
                    rowBrush = Brushes.Yellow;
                else if (janusGrid.CurrentEditingRowIndex == rowNum)
                    rowBrush = Brushes.LightGreen;
                else
                    rowBrush = backBrush;

                log.Debug("L9: Paint()#1: Row: " + rowNum.ToString() + " Color: " + ((SolidBrush)rowBrush).Color.ToString() + " SelectionColor: " + this.DataGridTableStyle.SelectionBackColor.ToString());

                base.Paint(g, bounds, source, rowNum, rowBrush, foreBrush, alignToRight);
            }
        }
    }
}
