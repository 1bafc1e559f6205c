/*
 * A check-box column for the janus grid that colours each row by its state, lets an edit start
 * only when the grid's handler grants write permission and its event handler accepts the start,
 * and keeps a three-step sort direction. The Windows Forms DataGrid calls Edit, Paint and
 * SetColumnValueAtRow, and these read the owning JanusGrid's row-id sets, current editing row and
 * handlers, so the grid must be fully set up before the column is painted or edited. A value is
 * written only when it differs from the stored one.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace de.talviza.gui.dataGrid
{
    public class JanusGridBoolColumn : DataGridBoolColumn
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(JanusGridBoolColumn));
        /// <summary>
        /// Owning grid; it supplies the write-permission check, the edit-start handler and the row
        /// sets that Paint reads.
        /// </summary>
        private JanusGrid janusGrid;
        private bool sortable;
        /// <summary>
        /// Starts Unsorted and changes only while sortable is true.
        /// </summary>
        private JanusGridColumnStyle.SortDirection sortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
        /// <summary>
        /// Position of this column, passed with the row number to getWritePermission.
        /// </summary>
        private uint columnIndex;


        public JanusGridBoolColumn(JanusGrid janusGrid, uint columnIndex)
        {
            log.Debug("L1: JanusGridBoolColumn.JanusGridBoolColumn()");
            this.janusGrid = janusGrid;
            this.columnIndex = columnIndex;
        }

        public void abort(int rownum)
        {
            // Proxy function for protected Abort(int rownum);
            this.Abort(rownum);
        }

        /// <summary>
        /// Cycles Unsorted to Ascending to Descending and back to Unsorted; a column that is not
        /// sortable keeps its direction.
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
            // Assignments are dropped while the column is not sortable, so set Sortable first when
            // restoring a saved direction.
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
            log.Debug("L1: JanusGridBoolColumn.Edit(CurrenyManager, " + rowNum.ToString() +
                    ", " + bounds.ToString() + ", " + readOnly.ToString() + ", instantText, " + cellIsVisible.ToString() + ")");
            // A zero-sized cell is not on screen, so no edit starts for it.
            if (((bounds.Width == 0)) || ((bounds.Height == 0)))
            {
                return;
            }
            // Write permission is checked before the event handler, so a refused cell never
            // reaches handleDataColumnEditingStart.
            if (!(janusGrid.JanusGridHandler.getWritePermission(columnIndex, (uint)rowNum)))
            {
                return;
            }

            // The event handler may refuse the start; if it does, the cell stays as it is and no
            // row is selected.
            if (janusGrid.JanusGridEventHandler.handleDataColumnEditingStart(rowNum))
            {
                JanusDataGrid.selectEditedRow(this.DataGridTableStyle.DataGrid, rowNum);
                base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
                // Invalidate followed by Update repaints at once, so the row colours chosen in
                // Paint show right away.
                this.DataGridTableStyle.DataGrid.Invalidate();
                this.DataGridTableStyle.DataGrid.Update();
            }
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum,
            System.Drawing.Brush backBrush, System.Drawing.Brush foreBrush, bool alignToRight)
        {
            Brush rowBrush;

            log.Debug("L9: JanusGridBoolColumn.Paint(" + g.ToString() + ", " + bounds.ToString() + ", " + source.ToString() + ", " + rowNum.ToString() +
                      ", " + backBrush.ToString() + ", " + foreBrush.ToString() + ", " + alignToRight.ToString() + ")");

            // The first matching state wins: an invalid row stays red even when it is also changed
            // or being edited, and a changed row shows yellow rather than the editing green.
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

        protected override void SetColumnValueAtRow(CurrencyManager source, int row, object value)
        {
            log.Debug("L1: JanusGridBoolColumn.SetColumnValueAtRow(" + source.ToString() + ", " + row.ToString() + ", " +
                      value + ")");
            // Comparing with the stored value first keeps an unchanged value from being written;
            // setting true over a stored true returns here.
            object oldValue = this.GetColumnValueAtRow(source, row);
            if (oldValue != null)
            {
                if (oldValue.Equals(value))
                    return;
            }
            // Mono's NullValue is null, not DBNull as in .NET, so an empty cell reads as null there.
            else if (value == null)
                return;
            // Reached when the old and new values differ, or when the old value is null and a
            // non-null value arrives.
            base.SetColumnValueAtRow(source, row, value);
        }
    }
}
