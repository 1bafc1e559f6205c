/*
 * Hosts a data grid that shows rows served by an IJanusGridData source, laid out by an
 * IJanusGridInfo description and reported to an IJanusGridHandler; the three collaborators are set
 * through the setters before createGrid builds the DataTable, DataView and column styles. Values
 * flow two ways: updateGridDataRow copies a source row into the DataTable, and a user edit raises
 * ColumnChanged, which the nested EventHandler turns into applyGridDataCell to push the cell back
 * to the source. The changedRowsIds, invalidRowsIds and invalidRowValueRowsIds lists hold row
 * indices and drive the apply/abort actions and the context menu. updateGridData asks the source
 * for a window of up to about MAX_FILLED_ROWS rows around the visible area, and header clicks turn
 * the sort state into a sort expression for the handler.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using Microsoft.Win32;
using log4net.Config;


//The following attribute marks the control's assembly with an AllowPartiallyTrustedCallers attribute.
[assembly:System.Security.AllowPartiallyTrustedCallers]

namespace de.talviza.gui.dataGrid
{
	using SortDirection = JanusGridColumnStyle.SortDirection;

	/// <summary>
	///  Zusammenfassende Beschreibung für UserControl1.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("D0F017A8-870D-4a81-9227-0FFC14CB7ECE")]
	public class JanusGrid : UserControl, IJanusGridAccess
	{

		#region members
		
		/// <summary>
		/// The only child control; it is created in InitializeComponent with this grid and the
		/// event handler, so eventHandler must exist before that call.
		/// </summary>
		private JanusDataGrid dataGrid;
		
		/// <summary>
		/// Recreated by each createGrid call; its column ordinals match the IJanusGridInfo column
		/// indices one to one.
		/// </summary>
		private DataTable dataTable;
		private DataView dataView;
#pragma warning disable 0414
        private System.ComponentModel.Container components;
#pragma warning restore 0414
	
		/// <summary>
		/// These three are null until the setters run; createGrid and updateGridData return early
		/// while the data or info object is missing.
		/// </summary>
		private IJanusGridHandler janusGridHandler;
		private IJanusGridData janusGridData;
		private IJanusGridInfo janusGridInfo;

		private JanusGrid.EventHandler eventHandler;

		/// <summary>
		/// The row the data source has agreed to edit, set by handleDataColumnEditingStart; null
		/// with an index of -1 when no row is being edited.
		/// </summary>
		private DataRow currentEditingRow;
		private int currentEditingRowIndex = -1;
		/// <summary>
		/// Last row reported through handleDataRowSelectionChanged, kept so the same row is not
		/// reported twice and so selectRow can unselect it.
		/// </summary>
		private int selectedRowIndex = -1;

		/// <summary>
		/// Each list holds boxed int row indices without duplicates, because every add is guarded
		/// by Contains; Remove and Contains match by value.
		/// </summary>
		private ArrayList changedRowsIds = new ArrayList();
		/// <summary>
		/// applyGridDataCell and setGridDataRowStatus add a row here together with changedRowsIds;
		/// any row in invalidRowsIds blocks the apply actions.
		/// </summary>
		private ArrayList invalidRowsIds = new ArrayList();
		/// <summary>
		/// Rows whose attribute values were rejected; applyGridData fails while this list has an
		/// entry, and these rows are also put into invalidRowsIds.
		/// </summary>
		private ArrayList invalidRowValueRowsIds = new ArrayList();

		/// <summary>
		/// Inclusive bounds of the last row range requested from the data source; both are -1 until
		/// updateGridData runs.
		/// </summary>
		private int firstFilledRow = -1;
		private int lastFilledRow = -1;

		/// <summary>
		/// Index into the table style's GridColumnStyles, not a DataTable column index, because
		/// KeyedObjectReference columns have no style; -1 means no sorted column.
		/// </summary>
		private int sortColumn = -1;
		
		/// <summary>
		/// Target size of the row window filled around the visible rows; the padding is split
		/// evenly above and below.
		/// </summary>
		private const int MAX_FILLED_ROWS = 100;

		// Logger
		private static readonly log4net.ILog log
			= log4net.LogManager.GetLogger(typeof(JanusGrid));

		#endregion

		#region constructor and destructor
		
		/// <summary>
		/// Every new instance reconfigures log4net from the dataGrid.logconfig file in the working
		/// directory before it logs anything.
		/// </summary>
		public JanusGrid()
		{
			// Configure log4net
			DOMConfigurator.Configure(new FileInfo("dataGrid.logconfig"));

			log.Debug("L1: JanusGrid.JanusGrid()");

			// Must run before InitializeComponent, which passes this handler to the JanusDataGrid
			// constructor.
			this.eventHandler = new JanusGrid.EventHandler(this);

			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();

			// Zusätzliche Initialisierungen nach dem Aufruf von InitForm hinzufügen
			this.ContextMenu = new ContextMenu();
			// The menu starts empty; handleContextMenuPopup rebuilds its items each time it opens.
			this.ContextMenu.Popup += new System.EventHandler(this.eventHandler.handleContextMenuPopup);
			this.dataGrid.DoubleClick += new System.EventHandler(this.eventHandler.handleGridDoubleClick);
			// Turns keyboard or mouse moves of the current cell into handleDataRowSelectionChanged
			// calls.
			this.dataGrid.CurrentCellChanged += new System.EventHandler(this.eventHandler.handleCurrentCellChanged);
			this.dataGrid.BackgroundColor = SystemColors.Window;
			// Sorting goes through the handler (see handleDataGridMouseDown); Mono asks the grid's
			// own switch, not the table style's.
			this.dataGrid.AllowSorting = false;
		}

		#endregion

		#region methods


		/// <summary>
		/// Same as the three-argument form with silent set to false.
		/// </summary>
		public void applyGridDataCell(int rowIndex, int columnIndex)
		{
			applyGridDataCell(rowIndex, columnIndex, false);
		}

		/// <summary>
		/// Reads one DataTable cell, converts it by column type into the typed setter calls of the
		/// source's row object, and hands that object back through applyGridDataCellEditing. The
		/// returned error info then updates the invalid lists, the row is marked changed, and the
		/// handler is told about the cell. The silent flag is only passed through to the data
		/// source.
		/// </summary>
		public void applyGridDataCell(int rowIndex, int columnIndex, bool silent)
		{
			log.Debug("L1: JanusGrid.applyGridDataCell(" +
				rowIndex + ", " + columnIndex+ ")");

			// Indices outside the table return without effect, so no list changes and no handler
			// call take place.
			if(rowIndex < 0 || rowIndex >= this.dataTable.Rows.Count ||
				columnIndex < 0 || columnIndex >= this.dataTable.Columns.Count) {
				return;
			}
			
			DataRow dataRow = this.dataTable.Rows[rowIndex];
			// A null row object from the source skips everything below, so the row is not marked
			// changed and the handler is not called.
			IJanusGridDataRow dataRowValues = 
				this.janusGridData.getJanusGridDataRow(rowIndex);
			if(dataRowValues != null)
			{
				if(columnIndex >= dataRow.ItemArray.Length) {
					return;
				}

				// Test auf NullData
				if(dataRow[columnIndex] == System.DBNull.Value) {
					// An empty cell is reported as not set for every column type, before the type
					// switch is reached.
					dataRowValues.setValueNotSet(columnIndex);
				}
				else {
					// NullData-Test nicht erfüllt
					IJanusGridColumnInfo colInfo = 
						janusGridInfo.getColumnInfo(columnIndex);
                    switch (colInfo.getColumnType())
                    {

                        // Reference columns are not written back through this method; the row
                        // object keeps whatever the source gave it.
                        case JanusGridColumnType.ObjectReference:
                        case JanusGridColumnType.DropDownListReference:
                        case JanusGridColumnType.KeyedObjectReference:
                            break;
                        case JanusGridColumnType.Boolean:

                            // Boolean columns are created with DataType System.Boolean, so the
                            // cell unboxes directly.
                            dataRowValues.setBooleanValue(columnIndex, (bool)dataRow[columnIndex]);

                            break;

                        case JanusGridColumnType.Integer:
                            // Integer, String and Double cells hold JanusGridTextBoxColumn.Data
                            // objects, as createGrid sets their DataType, so the number is parsed
                            // from its Text here.
                            JanusGridTextBoxColumn.Data integerData =
    dataRow[columnIndex] as JanusGridTextBoxColumn.Data;
                            // An overwriteable column whose cell has not been overwritten is
                            // reported as not set instead of passing its shown value on.
                            if (colInfo.isColumnOverwriteable() && integerData.Overwritten == false)
                            {
                                dataRowValues.setValueNotSet(columnIndex);
                            }
                            else
                            {

                                if (integerData.Text == "")
                                {
                                    dataRowValues.setValueNotSet(columnIndex);
                                }
                                else
                                {
                                    int i;

                                    // int.Parse throws on text like "12a" or on values beyond the
                                    // int range, and either case is reported as not set; "42"
                                    // becomes setIntegerValue(column, 42).
                                    try
                                    {
                                        i = int.Parse(integerData.Text);
                                        dataRowValues.setIntegerValue(columnIndex, i);
                                    }
                                    catch (Exception)
                                    {
                                        dataRowValues.setValueNotSet(columnIndex);

                                    }
                                }
                            }
                            break;

                        case JanusGridColumnType.String:
                            JanusGridTextBoxColumn.Data stringData =
    dataRow[columnIndex] as JanusGridTextBoxColumn.Data;
                            // Unlike Integer, a String cell that is not overwritten is sent as an
                            // empty string rather than as not set.
                            if (colInfo.isColumnOverwriteable() && stringData.Overwritten == false)
                            {
                                dataRowValues.setStringValue(columnIndex, "");
                            }
                            else
                            {
                                dataRowValues.setStringValue(columnIndex, stringData.Text);
                            }
                            break;

                        case JanusGridColumnType.Double:

                            JanusGridTextBoxColumn.Data doubleData =
    dataRow[columnIndex] as JanusGridTextBoxColumn.Data;
                            // Double values stay text here; the source gets the string as typed,
                            // and no parsing happens in this control.
                            if (colInfo.isColumnOverwriteable() && doubleData.Overwritten == false)
                            {
                                dataRowValues.setDoubleValue(columnIndex, "");
                            }
                            else
                            {
                                dataRowValues.setDoubleValue(columnIndex, doubleData.Text);
                            }
                            break;

                        case JanusGridColumnType.Date:
                            // Only the date part is sent; the time-of-day of the DateTime is
                            // ignored.
                            DateTime date = (DateTime)dataRow[columnIndex];
                            dataRowValues.setDateValue(columnIndex, date.Year, date.Month, date.Day);
                            break;

                        case JanusGridColumnType.Time:
                            DateTime time = (DateTime)dataRow[columnIndex];
                            dataRowValues.setTimeValue(columnIndex, time.Hour, time.Minute, time.Second, time.Millisecond);
                            break;

                        case JanusGridColumnType.Timestamp:
                            // Timestamp sends the same DateTime twice, once as a date and once as
                            // a time, to the row object.
                            DateTime timestamp = (DateTime)dataRow[columnIndex];
                            dataRowValues.setDateValue(columnIndex, timestamp.Year, timestamp.Month, timestamp.Day);
                            dataRowValues.setTimeValue(columnIndex,
                                timestamp.Hour, timestamp.Minute, timestamp.Second, timestamp.Millisecond);
                            break;

						case JanusGridColumnType.Currency:
							// When the cell's value is marked invalid, only the currency name is
							// sent and the amount is left untouched.
							JanusGridCurrencyColumn.CurrencyData currencyData = (JanusGridCurrencyColumn.CurrencyData)dataRow[columnIndex];
							if(currencyData.ValueInvalid) {
								dataRowValues.setCurrencyName(columnIndex, currencyData.CurrencyName);
							}
							else {
								// For an overwriteable column that is not overwritten, the amount
								// goes out empty but the currency name is still sent.
								if(colInfo.isColumnOverwriteable() && currencyData.Overwritten == false) {
									dataRowValues.setCurrencyValue(columnIndex, "", currencyData.CurrencyName);
								}
								else {
									dataRowValues.setCurrencyValue(columnIndex, currencyData.CurrencyValue, currencyData.CurrencyName);
								}
							}
							break;

                        // Enumeration cells hold plain strings, as createGrid gives these columns
                        // DataType System.String.
                        case JanusGridColumnType.Enumeration_Fixed:
                            dataRowValues.setStringValue(columnIndex, (string)dataRow[columnIndex]);
                            break;

                        case JanusGridColumnType.Enumeration_Extensible:
                            dataRowValues.setStringValue(columnIndex, (string)dataRow[columnIndex]);
                            break;
                    }

				}

				// fill data row values into JANUS Grid control. Regarding attributes which are in a
				// second column behind and which describe the value's validity
				IJanusGridErrorInfo errorInfo;
				// The source applies the row values and reports a problem through errorInfo; null
				// means the cell was accepted.
				janusGridData.applyGridDataCellEditing(rowIndex, columnIndex, dataRowValues, silent, out errorInfo);
				// track the validity of the row
				if(errorInfo != null) {
					// A rejected attribute value also goes into invalidRowValueRowsIds, the list
					// that makes applyGridData fail; other error types only mark the row invalid.
					if(errorInfo.getType() == JanusGridErrorInfoType.AttributeValueInvalid) {
						if(!invalidRowValueRowsIds.Contains(rowIndex)) {
							invalidRowValueRowsIds.Add(rowIndex);
						}
					}
					if(!invalidRowsIds.Contains(rowIndex)) {
						invalidRowsIds.Add(rowIndex);
					}
				}
				else {
					// An accepted cell clears the row from both invalid lists, even if an earlier
					// cell in the same row had been rejected.
					if(invalidRowValueRowsIds.Contains(rowIndex)) {
						invalidRowValueRowsIds.Remove(rowIndex);
					}
					if(invalidRowsIds.Contains(rowIndex)) {
						invalidRowsIds.Remove(rowIndex);
					}
				}
				// The row counts as changed whether or not the source accepted the value.
				if(!changedRowsIds.Contains(rowIndex)) {
					changedRowsIds.Add(rowIndex);
				}
				// The lists are updated before this call, so a handler that queries
				// getJanusGridActionEnabled sees the new state.
				janusGridHandler.handleDataCellChanged(columnIndex, rowIndex);
				Invalidate(); Update();

			}

		}

		
		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			log.Debug("L1: JanusGrid.Dispose()");
			
			if( disposing )
			{
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion


		#region data handling


		/// <summary>
		/// Copies one row object from the data source into a DataTable row. ColumnChanged is
		/// detached for the duration, since each assignment would otherwise re-enter
		/// handleDataColumnChanged, push the value back through applyGridDataCell and reload the
		/// row again. The row is accepted at the end so the written values do not show up as
		/// pending changes.
		/// </summary>
		private void updateGridDataRow(DataRow dataRow, uint rowIndex,
			IJanusGridDataRow dataRowData, bool refresh)
		{
			log.Debug("L1: JanusGrid.updateGridDataRow(DataRow, IJanusGridDataRow, "
				+ refresh + ")");
		
			dataTable.ColumnChanged -= new DataColumnChangeEventHandler(
				eventHandler.handleDataColumnChanged);

			// Iterates the info's columns, which must match the DataTable columns createGrid built
			// from the same info; column names are used as the keys into the row.
			for(int colCount = janusGridInfo.getColumnCount(), colIndex = 0; colIndex < colCount; colIndex++) {
				IJanusGridColumnInfo columnInfo = janusGridInfo.getColumnInfo(colIndex);
				// Looked up by name: a KeyedObjectReference column has no style, so the style
				// indices differ from the column indices after it.
				DataGridColumnStyle column = 
					dataGrid.TableStyles[0].GridColumnStyles[columnInfo.getColumnName()];
				// Overwriteable columns get Data objects that carry the column, the row and an
				// Unknown overwrite status, while all other columns get plain text Data.
				bool overwriteable = columnInfo.isColumnOverwriteable();
				// check if the data row contains a value for the current column
				bool valueIsSet = dataRowData.isValueSet(colIndex);
				// A value that is not set leaves the cell empty; the cases below write set values.
				if(!valueIsSet && columnInfo.getColumnType() != JanusGridColumnType.KeyedObjectReference)
					dataRow[columnInfo.getColumnName()] = DBNull.Value;

				switch(columnInfo.getColumnType()) {
					case JanusGridColumnType.KeyedObjectReference:
						// The value of this column is already set by the 
						// objectReference columns of associated classes
						continue;

					case JanusGridColumnType.Boolean:
						// Boolean is written whether set or not, so the DBNull stored above for an
						// unset value is replaced by getBooleanValue's result.
						dataRow[columnInfo.getColumnName()] = dataRowData.getBooleanValue(colIndex);
						break;

					case JanusGridColumnType.Integer:
						if(valueIsSet) {
							int i;
							dataRowData.getIntegerValue(colIndex, out i);
							// For example, a set, non-overwriteable value 42 becomes Data("42");
							// an overwriteable one also carries this grid, the column and the row
							// index with status Unknown.
							dataRow[columnInfo.getColumnName()] = overwriteable ? new JanusGridTextBoxColumn.Data(this, (uint)colIndex, rowIndex, i.ToString(),
                                JanusGridTextBoxColumn.Data.OverwriteStatusT.Unknown) : (object)new JanusGridTextBoxColumn.Data(i.ToString());
						}
						break;

					case JanusGridColumnType.String:
						if(valueIsSet) {
							string s;
							dataRowData.getStringValue(colIndex, out s);
							dataRow[columnInfo.getColumnName()] = overwriteable ? new JanusGridTextBoxColumn.Data(this, (uint)colIndex, rowIndex, s,
                                JanusGridTextBoxColumn.Data.OverwriteStatusT.Unknown) : (object)new JanusGridTextBoxColumn.Data(s);
						}
						break;

					case JanusGridColumnType.Double:
						if(valueIsSet) {
							string d;
							dataRowData.getDoubleValue(colIndex, out d);
							dataRow[columnInfo.getColumnName()] = overwriteable ? new JanusGridTextBoxColumn.Data(this, (uint)colIndex, rowIndex, d,
                                JanusGridTextBoxColumn.Data.OverwriteStatusT.Unknown) : (object)new JanusGridTextBoxColumn.Data(d);
						}
						break;

					case JanusGridColumnType.Date:
						if(valueIsSet) {
							int year, month, day;
							dataRowData.getDateValue(colIndex, out year, out month, out day);
							// new DateTime throws ArgumentOutOfRangeException for impossible parts
							// such as month 13, which would leave the handler detached.
							dataRow[columnInfo.getColumnName()] = new DateTime(year, month, day);
						}
						break;

					case JanusGridColumnType.Time:
						if(valueIsSet) {
							int h, m, s, ms;
							dataRowData.getTimeValue(colIndex, out h, out m, out s, out ms);
							// The time is stored on January 1 of year 1, to the second.
							dataRow[columnInfo.getColumnName()] = new DateTime(1, 1, 1, h, m, s);
						}
						break;

					case JanusGridColumnType.Timestamp:
						if(valueIsSet) {
							int year, month, day, h, m, s, ms;
							dataRowData.getDateValue(colIndex, out year, out month, out day);
							dataRowData.getTimeValue(colIndex, out h, out m, out s, out ms);
							dataRow[columnInfo.getColumnName()] = new DateTime(year, month, day, h, m, s);
						}
						break;

					case JanusGridColumnType.Currency:
						if(valueIsSet) {
							// The name lookup above yields null or another style type if no
							// currency style exists for the column, and then the cell keeps the
							// DBNull written above.
							if(column is JanusGridCurrencyColumn) {
								string cV, cN;
								dataRowData.getCurrencyValue(colIndex, out cV, out cN);
								dataRow[columnInfo.getColumnName()] =  overwriteable ? new JanusGridCurrencyColumn.CurrencyData(this, (uint)colIndex, rowIndex, cV, cN,
                                    JanusGridCurrencyColumn.CurrencyData.OverwriteStatusT.Unknown) : (object)new JanusGridCurrencyColumn.CurrencyData(cV, cN);
							}
						}
						break;

					// Enumerations and references are written even when isValueSet is false,
					// using whatever getStringValue returns in place of the empty cell.
					case JanusGridColumnType.Enumeration_Fixed:
						string strEnumFixed;
						dataRowData.getStringValue(colIndex, out strEnumFixed);
						dataRow[columnInfo.getColumnName()] = strEnumFixed;
						break;

					case JanusGridColumnType.Enumeration_Extensible:
						string strEnumExtensible;
						dataRowData.getStringValue(colIndex, out strEnumExtensible);
						dataRow[columnInfo.getColumnName()] = strEnumExtensible;
						break;

					case JanusGridColumnType.ObjectReference:
						string strObjectRef;
						dataRowData.getStringValue(colIndex, out strObjectRef);
						dataRow[columnInfo.getColumnName()] = strObjectRef;
						break;

					case JanusGridColumnType.DropDownListReference:
						string strDropDownListRef;
						dataRowData.getStringValue(colIndex, out strDropDownListRef);
						dataRow[columnInfo.getColumnName()] = strDropDownListRef;
						break;
					}
			}

			// Marks the row unchanged so the freshly loaded values are the row's baseline and not
			// pending edits.
			dataRow.AcceptChanges();
			dataTable.ColumnChanged += new DataColumnChangeEventHandler(eventHandler.handleDataColumnChanged);
			// Callers that reload many rows pass false and repaint once themselves.
			if(refresh) {
				Invalidate(true); Update();
			}
		}


		#endregion

		#region utility functions


		/// <summary>
		/// The average width of the 52 Latin letters in the grid font. The Graphics object is
		/// created on every call and disposed.
		/// </summary>
		private float averageCharWidth()
		{
			// calculate the width of one character in the DataGrid using the current font type
			// and size
			Graphics gDataGrid = Graphics.FromHwnd(this.dataGrid.Handle);
			// If the 52 characters measure 312 pixels, each character counts as 6 pixels.
			float avgCharWidth = gDataGrid.MeasureString(
				"abcdefghijklmnopqrstunvxyzABCDEFGHIJKLMNOPQRSTUVWXYZ", this.dataGrid.Font).Width / 52; 
			gDataGrid.Dispose();
			return avgCharWidth;
		}

		/// <summary>
		/// Turns a width in characters into pixels using averageCharWidth.
		/// </summary>
		private int convertCharWidthToPixel(int width)
		{
			// calculate the new width
			return (int)(width * averageCharWidth());
		}


		/// <summary>
		/// Shows the source's sort column and direction in the header: the named style gets the
		/// direction and becomes sortColumn, and the previous sort column is reset to Unsorted. A
		/// name with no matching style gives IndexOf -1, which Math.Max turns into style 0. Styles
		/// that are not sortable are left unchanged and sortColumn keeps its old value.
		/// </summary>
		private void updateTableHeaderForSorting(string sSortColumn, SortDirection sortDirection)
		{
			// determine the style number the sort column is related to, by name
			GridColumnStylesCollection colStyles = this.dataGrid.TableStyles[0].GridColumnStyles;
			// The lookup is by name because style indices skip KeyedObjectReference columns.
			int columnNumber = Math.Max(0, colStyles.IndexOf(colStyles[sSortColumn]));
			
			int oldSortColumn = this.sortColumn;

			// set new sort direction at new sort column
			DataGridTableStyle tableStyle = this.dataGrid.TableStyles[0];
			DataGridColumnStyle column = tableStyle.GridColumnStyles[columnNumber];
			if(column is JanusGridColumnStyle) {
				// The direction starts at Ascending and is then replaced if the requested one is
				// Descending or Unsorted.
				if((column as JanusGridColumnStyle).Sortable) {
					(column as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Ascending;
					if(sortDirection == SortDirection.Descending) {
						(column as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Descending;
					}
					else if(sortDirection == SortDirection.Unsorted) {
						(column as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
					}
					sortColumn = columnNumber;
				}
			}
			else if(column is JanusGridBoolColumn) {
				if((column as JanusGridBoolColumn).Sortable) {
					(column as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Ascending;
					if(sortDirection == SortDirection.Descending) {
						(column as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Descending;
					}
					else if(sortDirection == SortDirection.Unsorted) {
						(column as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
					}
					sortColumn = columnNumber;
				}
			}

			// remove sort direction at old sort column
			if(oldSortColumn != columnNumber && oldSortColumn >= 0) {
				DataGridColumnStyle oldColumn = tableStyle.GridColumnStyles[oldSortColumn];
				if(oldColumn is JanusGridColumnStyle) {
					(oldColumn as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
				}
				else if(oldColumn is JanusGridBoolColumn) {
					(oldColumn as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
				}
			}
		}


		#endregion

		#region JanusGridControlAccess Implementation
		
		/// <summary>
		/// The setters only store references; call them before createGrid and updateGridData, which
		/// do nothing while data or info is null.
		/// </summary>
		public void setJanusGridInfo(IJanusGridInfo gridInfo)
		{
			log.Debug("L1: JanusGrid.setJanusGridInfo()");
			
			this.janusGridInfo = gridInfo;
		}

		public void setJanusGridData(IJanusGridData gridData)
		{
			log.Debug("L1: JanusGrid.setJanusGridData()");
			
			this.janusGridData = gridData;
		}

		public void setJanusGridHandler(IJanusGridHandler gridHandler)
		{
			log.Debug("L1: JanusGrid.setJanusGridHandler()");
			
			this.janusGridHandler = gridHandler;
		}

		/// <summary>
		/// Size accessors act on the inner grid, not on this UserControl.
		/// </summary>
		public void setWidth(int width)
		{
			log.Debug("L1: JanusGrid.setWidth()");
			
			this.dataGrid.Width = width;
		}

		public int getWidth()
		{
			log.Debug("L1: JanusGrid.getWidth()");
			
			return this.dataGrid.Width;
		}

		public void setHeight(int height)
		{
			log.Debug("L1: JanusGrid.setHeight()");
			
			this.dataGrid.Height = height;
		}

		public int getHeight()
		{
			log.Debug("L1: JanusGrid.getHeight()");

            return this.dataGrid.Height;
		}

		/// <summary>
		/// Commits the row being edited and reports whether any row has rejected attribute values.
		/// When one does, iInvalidRow is the first entry of invalidRowValueRowsIds in insertion
		/// order, not the lowest index: with the list [5, 2] it returns false and 5. Otherwise it
		/// returns true and -1.
		/// </summary>
		public bool applyGridData(out int iInvalidRow)
		{
			log.Debug("L1: JanusGrid.applyGridData()");

			// Selecting the row before AcceptChanges makes the grid finish its cell edit so the
			// row holds the typed value.
			if(currentEditingRow != null) {
				// data row needs update
				dataGrid.Select(currentEditingRowIndex);
				currentEditingRow.AcceptChanges();
			}
			
			if(invalidRowValueRowsIds.Count > 0) {
				iInvalidRow = (int)invalidRowValueRowsIds[0];
				return false;
			}
			else {
				iInvalidRow = -1;
				return true;
			}
		}

		/// <summary>
		/// Throws away any edit in progress, resets the change tracking and the editing row, and
		/// asks the data source to fill a window of rows around the visible area. It then restores
		/// the sort marks from the info's default sort column and repaints.
		/// </summary>
		public void updateGridData()
		{
			log.Debug("L1: updateGridData()");

			if(janusGridData == null || janusGridInfo == null) {
				return;
			}
			if(currentEditingRow != null) {
				currentEditingRow.CancelEdit();
                
				// The current cell's column style gets abort too, so its editor drops the
				// uncommitted text.
				DataGridCell cell = dataGrid.CurrentCell;
                

				DataGridColumnStyle col = dataGrid.TableStyles[0].GridColumnStyles[cell.ColumnNumber];
				if(col is JanusGridColumnStyle) {
					((JanusGridColumnStyle)col).abort(cell.RowNumber);
				}
				else if(col is JanusGridBoolColumn) {
					((JanusGridBoolColumn)col).abort(cell.RowNumber);
				}

			
                
			}

			// invalidRowValueRowsIds is not cleared here, only these two lists.
			invalidRowsIds.Clear();
			changedRowsIds.Clear();
			currentEditingRowIndex = -1;
			currentEditingRow = null;

			// determine first visible row and maximum grid row count,
			// get the first row after the last visible one.
			int maxCount = this.dataGrid.getMaxVisibleRowCount();
			firstFilledRow = dataGrid.getFirstVisibleRow();
			lastFilledRow = firstFilledRow + maxCount - 1;
			if(maxCount < MAX_FILLED_ROWS) {
				firstFilledRow -= (MAX_FILLED_ROWS - maxCount) / 2;
				if(firstFilledRow < 0) {
					firstFilledRow = 0;
				}
			}
			lastFilledRow += (MAX_FILLED_ROWS - maxCount) / 2;
			// The upper end is clamped to the last table row, so a table with no rows gives -1.
			if(lastFilledRow >= dataTable.Rows.Count) {
				lastFilledRow = dataTable.Rows.Count - 1;
			}
			
			log.Debug("L1: updateGridData()# "+firstFilledRow.ToString()
				+", "+lastFilledRow.ToString()+", "+dataTable.Rows.Count);
			// The range is inclusive; the source is expected to supply these rows.
			janusGridData.handleGridComponentNeedsData(firstFilledRow, lastFilledRow);

			//Update the table header to indicate sorting
			SortDirection sortDirection;
			string sSortColumn = janusGridInfo.getDefaultSortColumn(out sortDirection);
			updateTableHeaderForSorting(sSortColumn, sortDirection);
			
			Invalidate(true); Update();
		}

		/// <summary>
		/// Reloads one row from the data source and drops it from all three tracking lists, without
		/// repainting. Indices outside the table are ignored.
		/// </summary>
		public void updateGridDataRow(long iInvalidRow)
		{
			log.Debug("L1: JanusGrid.updateGridDataRow("+iInvalidRow+")");
			
			if(iInvalidRow >= 0 && iInvalidRow < dataTable.Rows.Count) {
				
				this.invalidRowValueRowsIds.Remove(
					(int)iInvalidRow);
				this.invalidRowsIds.Remove(
					(int)iInvalidRow);
				this.changedRowsIds.Remove(
					(int)iInvalidRow);

				IJanusGridDataRow dataRowValues = 
					this.janusGridData.getJanusGridDataRow(
					(int)iInvalidRow);
				if(dataRowValues != null) {
					updateGridDataRow(
						dataTable.Rows[(int)iInvalidRow], 
						(uint)iInvalidRow, dataRowValues, false);
				}
			}
		}

		/// <summary>
		/// Builds a fresh DataTable, DataView and single table style from the column infos. Every
		/// info column gets a DataColumn at the same index, but only columns with a style are
		/// shown, so style indices and column indices differ after a KeyedObjectReference column.
		/// The data source and info must be set first, otherwise the call does nothing.
		/// </summary>
		public void createGrid()
		{
			log.Debug("L1: JanusGrid.createGrid()");
			
			if(this.janusGridData == null || this.janusGridInfo == null) {
				return;
			}
			
			// The old styles and table are dropped so repeated calls start from an empty layout.
			dataGrid.TableStyles.Clear();

			if(dataTable != null) {
				dataTable.Dispose();
			}

			// create table with data
			dataGrid.ParentRowsVisible = false;
			Font font = new Font("Tahoma", 8f);
			dataGrid.Font = font;

			this.dataTable = new DataTable("DataTable");
			this.dataView = new DataView(dataTable);
			// Whether new rows may be added comes from the info object.
			dataView.AllowNew = janusGridInfo.isNewAllowed();

			DataGridTableStyle myStyle = new DataGridTableStyle();

			SortDirection sortDirection;
			string sSortColumn = janusGridInfo.getDefaultSortColumn(out sortDirection);
			
			for(int cols = janusGridInfo.getColumnCount(),
				columnNum = 0 ; columnNum < cols ; columnNum++) {
					
				IJanusGridColumnInfo columnInfo = janusGridInfo.getColumnInfo(columnNum);
				DataColumn column = new DataColumn();

				DataGridColumnStyle columnStyle = null;

				// Only a read-only column that is not overwriteable becomes read-only; a read-only
				// overwriteable one stays editable with overwrite tracking, and a non-read-only
				// column is neither.
				bool readOnly =
					columnInfo.isColumnReadonly() && !columnInfo.isColumnOverwriteable(); 
				bool overwriteable =
					columnInfo.isColumnReadonly() && columnInfo.isColumnOverwriteable();

				// Each button flag is tested on its own, so any combination can be set.
				JanusGridColumnButtons buttons = columnInfo.getColumnButtons();
				bool newEditButton =
					(buttons & JanusGridColumnButtons.NewEditButton) ==
					JanusGridColumnButtons.NewEditButton;
				bool selectButton =
					(buttons & JanusGridColumnButtons.SelectButton) ==
					JanusGridColumnButtons.SelectButton;
				bool disconnectButton =
					(buttons & JanusGridColumnButtons.DisconnectButton) ==
					JanusGridColumnButtons.DisconnectButton;
				bool deleteButton =
					(buttons & JanusGridColumnButtons.DeleteButton) ==
					JanusGridColumnButtons.DeleteButton;

				switch(columnInfo.getColumnType()) {

					case JanusGridColumnType.Boolean:
						column.DataType = System.Type.GetType("System.Boolean");
						JanusGridBoolColumn boolColumn = new JanusGridBoolColumn(this, (uint)columnNum);
						// calling setDataSource() doesn't work like it should on
						// this column type when AllowNull is false.
						boolColumn.AllowNull = false;
						columnStyle = boolColumn;
						break;

					case JanusGridColumnType.Integer:
						// Integer, String and Double share one cell type holding text; the numbers
						// are parsed only in applyGridDataCell.
						column.DataType = typeof(JanusGridTextBoxColumn.Data);
						column.AllowDBNull = true;
						columnStyle = new JanusGridTextBoxColumn(this, (uint)columnNum, overwriteable);
						break;

					case JanusGridColumnType.String:
						column.DataType = typeof(JanusGridTextBoxColumn.Data);
						columnStyle = new JanusGridTextBoxColumn(this, (uint)columnNum, overwriteable);
						column.AllowDBNull = true;
						break;

					case JanusGridColumnType.Double:
						column.DataType = typeof(JanusGridTextBoxColumn.Data);
						columnStyle = new JanusGridTextBoxColumn(this, (uint)columnNum, overwriteable);
						column.AllowDBNull = true;
						break;

					case JanusGridColumnType.Date:
						column.DataType = System.Type.GetType("System.DateTime");
						columnStyle = new JanusGridDateTimeColumn(this, (uint)columnNum,
							JanusGridDateTimeColumn.DateTimeFormat.Date, columnInfo.isColumnMandatory());
						column.AllowDBNull = true;
						break;

					case JanusGridColumnType.Time:
						column.DataType = System.Type.GetType("System.DateTime");
						columnStyle = new JanusGridDateTimeColumn(this, (uint)columnNum,
							JanusGridDateTimeColumn.DateTimeFormat.Time, columnInfo.isColumnMandatory());
						column.AllowDBNull = true;
						break;

					case JanusGridColumnType.Timestamp:
						column.DataType = System.Type.GetType("System.DateTime");
						columnStyle = new JanusGridDateTimeColumn(this, (uint)columnNum,
							JanusGridDateTimeColumn.DateTimeFormat.Timestamp, columnInfo.isColumnMandatory());
						column.AllowDBNull = true;
						break;

					case JanusGridColumnType.Currency:
						column.DataType = typeof(JanusGridCurrencyColumn.CurrencyData);
						column.AllowDBNull = true;
						JanusGridCurrencyColumn currencyColumn = new JanusGridCurrencyColumn(this, (uint)columnNum, overwriteable);
						int currencyInfoCount = columnInfo.getCurrencyInfoCount();
						ArrayList currencyListDatas = new ArrayList();
						for(int currencyInfoCounter = 0; currencyInfoCounter < currencyInfoCount; currencyInfoCounter++) {
							IJanusGridCurrencyInfo currencyInfo = columnInfo.getCurrencyInfo(currencyInfoCounter);
							currencyListDatas.Add(new JanusGridCurrencyColumn.CurrencyListData(currencyInfo.getName()));
						}
						// With no currency infos the list gets "EUR" as its only entry.
						if(currencyInfoCount == 0) {
							currencyListDatas.Add(new JanusGridCurrencyColumn.CurrencyListData("EUR"));
						}
						currencyColumn.CurrencyListDatas = currencyListDatas;
						columnStyle = currencyColumn;
						break;

					case JanusGridColumnType.Enumeration_Fixed:
						column.DataType = System.Type.GetType("System.String");
                        // The fixed and extensible enumerations are built the same way and differ
                        // only in the last constructor argument.
                        JanusGridComboBoxColumn comboBoxColumn = new JanusGridComboBoxColumn(this, (uint)columnNum, false);
					
						int optionCount = columnInfo.getColumnValueCount();
						ArrayList options = new ArrayList();
						for(int optionCounter = 0; optionCounter < optionCount; optionCounter++) {
							IJanusGridColumnValue columnValue = columnInfo.getColumnValue(optionCounter);
							options.Add(new JanusGridComboBoxColumn.ListCtrlData(columnValue.getId(), columnValue.getStringValue()));
						}
						comboBoxColumn.setDataSource(options);
						columnStyle = comboBoxColumn;
						break;

					case JanusGridColumnType.Enumeration_Extensible:
						column.DataType = System.Type.GetType("System.String");
						JanusGridComboBoxColumn comboBoxColumnX = new JanusGridComboBoxColumn(this, (uint)columnNum, true);
					
						int optionCountX = columnInfo.getColumnValueCount();
						ArrayList optionsX = new ArrayList();
						for(int optionCounter = 0; optionCounter < optionCountX; optionCounter++) {
							IJanusGridColumnValue columnValue = columnInfo.getColumnValue(optionCounter);
							optionsX.Add(new JanusGridComboBoxColumn.ListCtrlData(columnValue.getId(),
								columnValue.getStringValue()));
						}
						comboBoxColumnX.setDataSource(optionsX);
						columnStyle = comboBoxColumnX;
						break;

					case JanusGridColumnType.ObjectReference:
						column.DataType = System.Type.GetType("System.String");
						JanusGridObjectReferenceColumn objectRefColumn = new JanusGridObjectReferenceColumn(this, (uint)columnNum, newEditButton, selectButton, disconnectButton, deleteButton);
						columnStyle = objectRefColumn;
						// Reference columns are editable even when the info marks them read-only.
						readOnly = false;
						break;
					
					case JanusGridColumnType.DropDownListReference:
						column.DataType = System.Type.GetType("System.String");
						JanusGridDropDownListReferenceColumn dropDownListRefColumn = new JanusGridDropDownListReferenceColumn(this, (uint)columnNum, newEditButton, deleteButton);
						columnStyle = dropDownListRefColumn;
						readOnly = false;
						break;

					// Keyed columns get a DataColumn with the default String type but no style, so
					// they stay in the table and are not shown.
					case JanusGridColumnType.KeyedObjectReference:
						break;
				}

				// calculate alignment
				if(columnStyle != null) {
					switch(columnInfo.getAlignment()) {
						case JanusGridColumnAlignment.Left:
							columnStyle.Alignment = HorizontalAlignment.Left;
							break;
						case JanusGridColumnAlignment.Center:
							columnStyle.Alignment = HorizontalAlignment.Center;
							break;
						case JanusGridColumnAlignment.Right:
							columnStyle.Alignment = HorizontalAlignment.Right;
							break;
					}
				}

				// create data column
				column.ColumnName = columnInfo.getColumnName();
				// Both the caption and the header text take the info's getColumnErgName.
				column.Caption = columnInfo.getColumnErgName();
				column.Unique = false;
				dataTable.Columns.Add(column);

				// create column style, which is used by the DataGrid control
				if(columnStyle != null) {

					columnStyle.MappingName = columnInfo.getColumnName();
					columnStyle.HeaderText = columnInfo.getColumnErgName();
					// The width comes in characters and is turned into pixels with the current
					// font.
					columnStyle.Width = convertCharWidthToPixel(columnInfo.getPreferredColumnWidth());
					columnStyle.ReadOnly = readOnly;
					// Empty NullText makes DBNull cells show as blank.
					columnStyle.NullText = "";
					if(columnStyle is JanusGridColumnStyle) {
						(columnStyle as JanusGridColumnStyle).Sortable = columnInfo.isColumnSortable();
					}
					else if(columnStyle is JanusGridBoolColumn) {
						(columnStyle as JanusGridBoolColumn).Sortable = columnInfo.isColumnSortable();
					}
					
					// Initial sort direction column
					if(columnInfo.getColumnName() == sSortColumn) {
						// The style count before this Add equals the index this style will get,
						// which is the style index sortColumn needs.
						sortColumn = myStyle.GridColumnStyles.Count;
						// An Unsorted default leaves the column's direction as it is, though
						// sortColumn still points to it.
						switch(sortDirection) {
							case SortDirection.Ascending:
								if(columnStyle is JanusGridColumnStyle) {
									(columnStyle as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Ascending;
								}
								else if(columnStyle is JanusGridBoolColumn) {
									(columnStyle as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Ascending;
								}
								break;
							case SortDirection.Descending:
								if(columnStyle is JanusGridColumnStyle) {
									(columnStyle as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Descending;
								}
								else if(columnStyle is JanusGridBoolColumn) {
									(columnStyle as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Descending;
								}
								break;
						}
					}

					// add column to column collection object of the table style
					myStyle.GridColumnStyles.Add(columnStyle);
				}
			}
			
			// The style's MappingName "DataTable" matches the name the table was created with,
			// which is how the grid applies the style to the view.
			dataGrid.SetDataBinding(dataView, null);
			myStyle.MappingName = "DataTable";
			myStyle.BackColor = Color.White;
			myStyle.AlternatingBackColor = Color.LightGray;
			// Sorting by the grid itself is off; header clicks go to handleDataGridMouseDown and
			// the sort is done by the handler.
			myStyle.AllowSorting = false;
			myStyle.SelectionForeColor = Color.Black;
			myStyle.SelectionBackColor = Color.LightGreen;
			dataGrid.TableStyles.Add(myStyle);

			// The new table gets the ColumnChanged handler once; the old table was disposed above.
			dataTable.ColumnChanged += new DataColumnChangeEventHandler(eventHandler.handleDataColumnChanged);
		}

		public int getSelectedRow()
		{
			log.Debug("L1: JanusGrid.getSelectedRow()");

			// This is the grid's current row, which can differ from the rows marked selected.
			return this.dataGrid.CurrentRowIndex;
		}

		/// <summary>
		/// Scans every table row and returns the selected ones in ascending index order; an empty
		/// table gives an empty array.
		/// </summary>
		public int[] getSelectedRows()
		{
			log.Debug("L1: JanusGrid.getSelectedRows()");

			ArrayList selectedRows = new ArrayList();
			for(int n = 0; n < dataTable.Rows.Count; n++) {
				if(dataGrid.IsSelected(n)) {
					selectedRows.Add(n);
				}
			}
			return selectedRows.ToArray(typeof(int)) as int[];
		}

		/// <summary>
		/// Moves the single selection to the given row and makes it current, then reloads the data
		/// window if the row lies outside the rows filled so far. For example, with rows 0..99
		/// filled, selecting row 150 triggers updateGridData. Indices at or past the row count are
		/// ignored.
		/// </summary>
		public void selectRow(uint iRow)
		{
			log.Debug("L1: selectRow(" + iRow + ")");

			if(iRow >= dataTable.Rows.Count) {
				return;
			}

			if(this.selectedRowIndex >= 0) {
				dataGrid.UnSelect(this.selectedRowIndex);
			}

			dataGrid.Select((int) iRow);
			dataGrid.CurrentRowIndex = (int)iRow;

			this.selectedRowIndex = (int)iRow;

			if(iRow < this.firstFilledRow || iRow > this.lastFilledRow) {
				updateGridData();
			}
		}

		public int getRowCount()
		{
			log.Debug("L1: JanusGrid.getRowCount()");
			
			if(this.dataTable == null) {
				return 0;
			}
			return dataTable.Rows.Count;
		}

		/// <summary>
		/// Grows or shrinks the table to nCount rows at its end, with ColumnChanged detached so the
		/// new empty rows are not pushed to the source. A negative count is ignored.
		/// </summary>
		public void setRowCount(int nCount)
		{
			log.Debug("L1: JanusGrid.setRowCount("+nCount+")");

			if(nCount < 0) {
				return;
			}
			
			dataTable.ColumnChanged -= new DataColumnChangeEventHandler(
				eventHandler.handleDataColumnChanged);

			int rowCount = dataTable.Rows.Count;
			if(rowCount < nCount) {
				dataGrid.SuspendLayout();
				// add rows
				int rowsToAdd = nCount - rowCount;
				for(int i = 0; i < rowsToAdd; i++) {
					DataRow dataRow = dataTable.NewRow();
					dataTable.Rows.Add(dataRow);
					// New rows are accepted at once so their empty values are not pending changes.
					dataRow.AcceptChanges();
				}
				dataGrid.ResumeLayout(true);
			}
			else if(nCount < rowCount) {
				int rowsToRemove = rowCount - nCount;
				dataGrid.SuspendLayout();
				// remove rows
				for(int i = 0; i < rowsToRemove; i++) {
					// Rows are removed from the end, so existing indices below nCount keep their
					// rows.
					dataTable.Rows.RemoveAt(dataTable.Rows.Count - 1);
				}
				dataGrid.ResumeLayout(true);
			}

			dataTable.ColumnChanged += new DataColumnChangeEventHandler(
				eventHandler.handleDataColumnChanged);
		}

		/// <summary>
		/// Fills dataRowValues with the row index and each cell's ToString text, column by column,
		/// including keyed columns that have no style; returns false for an index outside the
		/// table.
		/// </summary>
		public bool getDataRowAsStrings(int iRow,
			IJanusGridDataRowAsStrings dataRowValues)
		{
			log.Debug("L1: JanusGrid.getDataRowAsStrings()");
			
			if(iRow >= 0 && iRow < getRowCount()) {
				dataRowValues.setRowIndex(iRow);

				for(int i = 0, last = dataTable.Columns.Count; i < last; i++) {
					dataRowValues.setColumnValue(i,
						dataTable.Rows[iRow][i].ToString());
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Inverse of convertCharWidthToPixel: a 120-pixel column at 6 pixels per character gives
		/// 20. Out-of-range indices and columns without a style give 0.
		/// </summary>
		public int getColumnWidthInChars(int iCol)
		{
			log.Debug("L1: JanusGrid.getColumnWidthInChars()");

			GridColumnStylesCollection colStyles = dataGrid.TableStyles[0].GridColumnStyles;
			// The style is found by name: a KeyedObjectReference column has none.
			DataGridColumnStyle colStyle = iCol >= 0 && iCol < dataTable.Columns.Count ? colStyles[dataTable.Columns[iCol].ColumnName] : null;
			if(colStyle != null) {

				return (int)(colStyle.Width / averageCharWidth());
			}
			return 0;
		}

		public void removeGridDataRow(long iRow)
		{
			log.Debug("L1: JanusGrid.removeGridDataRow()");

			// Removal shifts every following row down by one index while the tracking lists keep
			// their stored numbers.
			if(iRow >= 0 && iRow < dataTable.Rows.Count) {
				dataTable.ColumnChanged -= new DataColumnChangeEventHandler(
					eventHandler.handleDataColumnChanged);
				dataTable.Rows.RemoveAt((int)iRow);
				dataTable.ColumnChanged += new DataColumnChangeEventHandler(
					eventHandler.handleDataColumnChanged);
				Invalidate(); Update();
			}
		}

		/// <summary>
		/// Resets the row's tracking to the given status: it is removed from all three lists first,
		/// then added back as the status asks. Changed adds only changedRowsIds, Invalid adds
		/// invalidRowsIds and changedRowsIds, InvalidValues adds all three, and any other status
		/// leaves the row in none. The grid then adapts the row's selection color.
		/// </summary>
		public void setGridDataRowStatus(long iRow, DataRowStatus status)
		{
			log.Debug("L1: JanusGrid.setGridDataRowStatus("+iRow+", "+status+")");
			
			this.invalidRowValueRowsIds.Remove((int)iRow);
			this.invalidRowsIds.Remove((int)iRow);
			this.changedRowsIds.Remove((int)iRow);
			
			switch(status) {
				case DataRowStatus.Changed:
					if(!changedRowsIds.Contains((int)iRow)) {
						changedRowsIds.Add((int)iRow);
					}
					break;
				case DataRowStatus.Invalid:
					if(!invalidRowsIds.Contains((int)iRow)) {
						invalidRowsIds.Add((int)iRow);
					}
					if(!changedRowsIds.Contains((int)iRow)) {
						changedRowsIds.Add((int)iRow);
					}
					break;
				case DataRowStatus.InvalidValues:
					if(!invalidRowsIds.Contains((int)iRow)) {
						invalidRowsIds.Add((int)iRow);
					}
					if(!invalidRowValueRowsIds.Contains((int)iRow)) {
						invalidRowValueRowsIds.Add((int)iRow);
					}
					if(!changedRowsIds.Contains((int)iRow)) {
						changedRowsIds.Add((int)iRow);
					}
					break;
			
			}
			
			this.dataGrid.adaptSelectionBackColor((int)iRow);
		}

		public void refreshGrid()
		{
			log.Debug("L1: JanusGrid.refreshGrid()");

			Invalidate(true);
			Update();
		}

		/// <summary>
		/// Abort needs any changed row; Apply needs changed rows and no invalid ones; the object
		/// variants check only the current row, which must be changed and, for apply, not invalid.
		/// </summary>
		public bool getJanusGridActionEnabled(JanusGridActionId id)
		{
			log.Debug("L1: getJanusGridActionEnabled("+id+")");
			switch(id) {
				case JanusGridActionId.IdActionAbort:
					return this.changedRowsIds.Count > 0;
				case JanusGridActionId.IdActionApply:
					return (this.invalidRowsIds.Count == 0 &&
						this.changedRowsIds.Count > 0);
				case JanusGridActionId.IdActionAbortObject:
					return this.changedRowsIds.Contains(this.dataGrid.CurrentRowIndex);
				case JanusGridActionId.IdActionApplyObject:
					return this.changedRowsIds.Contains(this.dataGrid.CurrentRowIndex) &&
						!this.invalidRowsIds.Contains(this.dataGrid.CurrentRowIndex);
				default:
					return false;
			}
		}

		/// <summary>
		/// Cancels the edit in the current row and its cell editor like updateGridData does, but
		/// keeps the tracking lists and the editing row.
		/// </summary>
		public void cancelEditOperation()
		{
			if(currentEditingRow != null) {
				currentEditingRow.CancelEdit();
				DataGridCell cell = dataGrid.CurrentCell;
				DataGridColumnStyle col = dataGrid.TableStyles[0].GridColumnStyles[cell.ColumnNumber];
				if(col is JanusGridColumnStyle) {
					((JanusGridColumnStyle)col).abort(cell.RowNumber);
				}
				else if(col is JanusGridBoolColumn) {
					((JanusGridBoolColumn)col).abort(cell.RowNumber);
				}
			}
		}

		#endregion

		#region registration
		 /// <summary>
		 /// Called during COM registration to add the control's entries under its CLSID key. The
		 /// version is the assembly's major and minor number, with "0.0" written as "1.0".
		 /// </summary>
		 [ComRegisterFunction] 
		private static void ComRegisterFunction(Type t) 
		{
			RegistryKey ctrlKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + t.GUID.ToString("B"),true);
			ctrlKey.CreateSubKey("Control");
			ctrlKey.CreateSubKey("Implemented Categories\\{40FC6ED4-2438-11CF-A3DB-080036F12502}");
			ctrlKey.CreateSubKey("MiscStatus").SetValue("","131457");
			ctrlKey.CreateSubKey("TypeLib").SetValue("",
				Marshal.GetTypeLibGuidForAssembly(t.Assembly).ToString("B"));
			string version = t.Assembly.GetName().Version.Major.ToString() + "." + t.Assembly.GetName().Version.Minor.ToString();
			if(version == "0.0") {
				version = "1.0";
			}

			ctrlKey.CreateSubKey("Version").SetValue("", version);
			ctrlKey.Close();
		} 

		[ComUnregisterFunction] 
		private static void ComUnregisterFunction(Type t) 
		{
			// DeleteSubKeyTree throws ArgumentException when the key does not exist, and that case
			// is ignored.
			try {
				Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + t.GUID.ToString("B") );
			} catch( ArgumentException ){ }
		} 
	
		#endregion

		#region Properties
		public int FirstFilledRow {
			get {
				return this.firstFilledRow;
			}
		}

		public int LastFilledRow {
			get {
				return this.lastFilledRow;
			}
		}


		public JanusGrid.EventHandler JanusGridEventHandler {
			get {
				return this.eventHandler;
			}
		}
		
		public int CurrentEditingRowIndex
		{
			get
			{
				return currentEditingRowIndex;
			}
		}

		/// <summary>
		/// Returns the live list, so changes made by the caller affect this grid's tracking.
		/// </summary>
		public ArrayList ChangedRowsIds
		{
			get
			{
				return changedRowsIds;
			}
		}

		public ArrayList InvalidRowsIds
		{
			get
			{
				return invalidRowsIds;
			}
		}

		public IJanusGridHandler JanusGridHandler
		{
			get
			{
				return janusGridHandler;
			}
		}

		public DataTable DataTable
		{
			get
			{
				return dataTable;
			}
		}

		#endregion

		#region Component Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.dataGrid = new JanusDataGrid(this, eventHandler);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid
			// 
			this.dataGrid.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right;
			this.dataGrid.CaptionVisible = false;
			this.dataGrid.DataMember = "";
			this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(240, 112);
			this.dataGrid.TabIndex = 0;
			this.dataGrid.BorderStyle = BorderStyle.Fixed3D;
			// 
			// JanusGrid
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.dataGrid});
			this.Name = "JanusGrid";
			this.Size = new System.Drawing.Size(240, 112);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Receives the grid's events and callbacks; as a nested class it reads and writes
		/// JanusGrid's private state directly.
		/// </summary>
		public class EventHandler
		{
			private JanusGrid janusGrid;

			// Logger
			private static readonly log4net.ILog log
				= log4net.LogManager.GetLogger(typeof(JanusGrid.EventHandler));			

			public EventHandler(JanusGrid janusGrid)
			{
				log.Debug("L1: JanusGrid.EventHandler.EventHandler()");
			
				this.janusGrid = janusGrid;
			}

			/// <summary>
			/// For an edit in the row being edited, the cell is first pushed to the source, then
			/// the changed row is found and reloaded from the source so the grid shows the source's
			/// normalized values.
			/// </summary>
			public void handleDataColumnChanged(object sender, DataColumnChangeEventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler."
					+ "handleDataRowChanged(" + sender + ")");

				// the sender of the event is always the data table
				if(e.Row == janusGrid.currentEditingRow) {
					// event occured in current row
					janusGrid.applyGridDataCell(janusGrid.currentEditingRowIndex, e.Column.Ordinal);
				}

				// get index of the row important which got changed
				for(int rowIndex = 0; rowIndex < janusGrid.dataTable.Rows.Count; rowIndex++) {
					// The row index is found by a linear search comparing row references.
					if(janusGrid.dataTable.Rows[rowIndex] == e.Row) {
						IJanusGridDataRow dataRowData = janusGrid.janusGridData.getJanusGridDataRow(rowIndex);
						if(dataRowData != null) {
							// The reload runs with ColumnChanged detached, so it does not fire
							// this handler again.
							janusGrid.updateGridDataRow(e.Row, (uint)rowIndex, dataRowData, true);
						}
						break;
					}
				}
			}

			/// <summary>
			/// Asks the data source to start editing a row and returns whether the grid may edit
			/// it. Moving to another row first aborts the previous row's editing, and a refusal
			/// clears the editing state. The same row again returns true without asking the source.
			/// The row's selection color is adapted on every path, including refusal.
			/// </summary>
			public bool handleDataColumnEditingStart(int rowIndex)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleDataColumnEditingStart(" + rowIndex + ")");

				if(janusGrid.currentEditingRowIndex != -1 && janusGrid.currentEditingRowIndex != rowIndex) {
					janusGrid.janusGridData.abortGridDataRowEditing(
						janusGrid.currentEditingRowIndex);
				}

				janusGrid.Invalidate(); janusGrid.Update();

				try {
				
				if(janusGrid.currentEditingRowIndex != rowIndex) {
					IJanusGridErrorInfo errorInfo;
					janusGrid.janusGridData.startGridDataRowEditing(rowIndex,
						out errorInfo);
					if(errorInfo == null) {
						janusGrid.currentEditingRowIndex = rowIndex;
						janusGrid.currentEditingRow =
							janusGrid.dataTable.Rows[rowIndex];
						return true;
					}
					else {
						janusGrid.currentEditingRowIndex = -1;
						janusGrid.currentEditingRow = null;
						janusGrid.Invalidate(); janusGrid.Update();
						return false;
					}
				}
				else {
					return true;
				}
				}
				finally {
					janusGrid.dataGrid.adaptSelectionBackColor(rowIndex);
				}
			}

			/// <summary>
			/// Reloads one row from the source and repaints; indices at or past the row count are
			/// ignored.
			/// </summary>
			public void applyAndUpdateGridDataRow(int rowNumber)
			{
				log.Debug("L1: applyAndUpdateGridDataRow()");

				if(rowNumber < janusGrid.dataTable.Rows.Count) {
					IJanusGridDataRow dataRowValues = 
						janusGrid.janusGridData.getJanusGridDataRow(rowNumber);
					
					if(dataRowValues != null) {
						janusGrid.updateGridDataRow(
							janusGrid.dataTable.Rows[rowNumber], 
							(uint)rowNumber, dataRowValues, true);
					}
				}
			}

			/// <summary>
			/// Handles clicks on the grid headers. A row header click commits the current row and
			/// reports a new selection, except on the empty row after the last one, which asks the
			/// handler for a new object. A column header click either cycles the direction of the
			/// current sort column or makes a sortable column the new ascending one, then sends the
			/// sort expression to the handler and reloads from the top.
			/// </summary>
			public void handleDataGridMouseDown(object sender, MouseEventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleDataGridRowHeadingClicked()");
				
				if(janusGrid.janusGridHandler == null) {
					return;
				}

				if(!janusGrid.dataGrid.Focused) {
					janusGrid.dataGrid.Focus();
				}

				Point p = new Point( e.X, e.Y );
				DataGrid.HitTestInfo hti = janusGrid.dataGrid.HitTest(p);
				if(hti.Type == DataGrid.HitTestType.RowHeader) {
					// The index equal to the row count is the grid's empty new-row line below the
					// data.
					if(hti.Row == janusGrid.DataTable.Rows.Count) {
						// last row, which is empty, clicked -> create
						// new row at the end
						if(hti.Column == -1) {
							createNewRow();
						}
					}
					else {
						if(janusGrid.dataGrid.CurrentRowIndex >= 0 &&
							janusGrid.dataGrid.CurrentRowIndex < janusGrid.DataTable.Rows.Count) {

							DataRow dataRow = janusGrid.dataTable.Rows[janusGrid.dataGrid.CurrentRowIndex];
							dataRow.EndEdit();
							if(janusGrid.dataGrid.CurrentRowIndex != janusGrid.selectedRowIndex) {
								janusGrid.janusGridHandler.handleDataRowSelectionChanged(
									janusGrid.dataGrid.CurrentRowIndex);
								janusGrid.selectedRowIndex = janusGrid.dataGrid.CurrentRowIndex;
							}
						}
					}
				}
				else if(hti.Type == DataGrid.HitTestType.ColumnHeader) {
					bool isSortedNow = false;
					DataGridTableStyle tableStyle = janusGrid.dataGrid.TableStyles[0];
					// check if there is a sort direction at the column up to now
					if(janusGrid.sortColumn >= 0 && janusGrid.sortColumn == hti.Column) {
						DataGridColumnStyle sortedColumn = tableStyle.GridColumnStyles[janusGrid.sortColumn];
						if(sortedColumn is JanusGridColumnStyle) {
							(sortedColumn as JanusGridColumnStyle).nextColumnSortDirection();
							isSortedNow = true;
						}
						else if(sortedColumn is JanusGridBoolColumn) {
							(sortedColumn as JanusGridBoolColumn).nextColumnSortDirection();
							isSortedNow = true;

						}
					}
					else {
						// remove sort direction at old sort column
						int oldSortColumn = janusGrid.sortColumn;
				
						// set new sort direction at new sort column
						DataGridColumnStyle column = tableStyle.GridColumnStyles[hti.Column];
						if(column is JanusGridColumnStyle) {
							if((column as JanusGridColumnStyle).Sortable) {
								(column as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Ascending;
								janusGrid.sortColumn = hti.Column;
								isSortedNow = true;
							}
						}
						else if(column is JanusGridBoolColumn) {
							if((column as JanusGridBoolColumn).Sortable) {
								(column as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Ascending;
								janusGrid.sortColumn = hti.Column;
								isSortedNow = true;
							}
						}
						// The old column is only reset when the new one accepted sorting, so a
						// click on a non-sortable header keeps the current sort.
						if(isSortedNow && oldSortColumn >= 0) {
							DataGridColumnStyle oldColumn = tableStyle.GridColumnStyles[oldSortColumn];
							if(oldColumn is JanusGridColumnStyle) {
								(oldColumn as JanusGridColumnStyle).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
							}
							else if(oldColumn is JanusGridBoolColumn) {
								(oldColumn as JanusGridBoolColumn).ColumnSortDirection = JanusGridColumnStyle.SortDirection.Unsorted;
							}
						}
					}
					if(isSortedNow) {
						JanusGridColumnStyle.SortDirection sortDirection =
							JanusGridColumnStyle.SortDirection.Unsorted;
						DataGridColumnStyle sortedColumn = tableStyle.GridColumnStyles[janusGrid.sortColumn];
						if(sortedColumn is JanusGridColumnStyle) {
							sortDirection = (sortedColumn as JanusGridColumnStyle).ColumnSortDirection;
						}
						else if(sortedColumn is JanusGridBoolColumn) {
							sortDirection = (sortedColumn as JanusGridBoolColumn).ColumnSortDirection;
						}
						
						// The info lookup goes through the data column index because style indices
						// skip keyed columns.
						IJanusGridColumnInfo columnInfo = janusGrid.janusGridInfo.getColumnInfo(janusGrid.dataTable.Columns.IndexOf(sortedColumn.MappingName));
						string sSortColumn = "";
						// For a column named Price, Ascending gives "+Price" and Descending
						// "-Price"; for a relation column they are "Ref_Price" and "-Ref_Price".
						// Unsorted sends an empty expression.
						switch(sortDirection) {
							case JanusGridColumnStyle.SortDirection.Ascending:
								if(columnInfo.isRelationColumn())
								{
									sSortColumn = "Ref_"+columnInfo.getColumnName();
								}
								else
								{
									sSortColumn = "+"+columnInfo.getColumnName();
								}
								break;
							case JanusGridColumnStyle.SortDirection.Descending:
								if(columnInfo.isRelationColumn())
								{
									sSortColumn = "-Ref_"+columnInfo.getColumnName();
								}
								else
								{
									sSortColumn = "-"+columnInfo.getColumnName();
								}
								break;
						}
						janusGrid.JanusGridHandler.handleSortExpressionChanged(sSortColumn);
						// After a new sort the view goes back to row 0 and the data window is
						// refilled from there.
						janusGrid.dataGrid.scrollToRow(0);
						janusGrid.updateGridData();
					}
					else if(hti.Column >= 0) {
	                    // non-sortable column header clicked
						janusGrid.JanusGridHandler.handleInvalidSortColumn((uint)janusGrid.dataTable.Columns.IndexOf(tableStyle.GridColumnStyles[hti.Column].MappingName));
					}
				}
				janusGrid.Refresh();
			}

			/// <summary>
			/// The cursor position is used because the double-click event carries no coordinates;
			/// on a row header the first selected row is reported.
			/// </summary>
			public void handleGridDoubleClick(object sender, System.EventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleGridDoubleClick()");
			
				if(janusGrid.janusGridHandler == null) {
					return;
				}
				
				Point p = janusGrid.dataGrid.PointToClient( Cursor.Position );
				DataGrid.HitTestInfo hti = janusGrid.dataGrid.HitTest(p);
				if(hti.Type == DataGrid.HitTestType.RowHeader) {
					for(int rowNum = 0; rowNum < janusGrid.dataTable.Rows.Count; rowNum++) {
						if(janusGrid.dataGrid.IsSelected(rowNum)) {
							janusGrid.janusGridHandler.handleDataRowDoubleClicked(rowNum);
							janusGrid.Invalidate(); janusGrid.Update();
							break;
						}
					}
				}
			}

			/// <summary>
			/// Reloads when the visible rows now reach past the filled window: with rows 10..35
			/// filled and 30 rows visible from 10, row 39 is beyond 35.
			/// </summary>
			public void handleDataGridResized(object sender,
				System.EventArgs e) {
				
				log.Debug("L1: JanusGrid.EventHandler.handleDataGridResized()");
				
				if(janusGrid.firstFilledRow + janusGrid.dataGrid.getMaxVisibleRowCount()-1
					> janusGrid.lastFilledRow) {
					janusGrid.updateGridData();
				}
			}


			/// <summary>
			/// The edit in progress is cancelled first, then the four items are rebuilt with texts
			/// from the info object and enabled by getJanusGridActionEnabled.
			/// </summary>
			public void handleContextMenuPopup(object sender, System.EventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleContextMenuPopup()");
			
				if(janusGrid.janusGridInfo != null) {
					janusGrid.cancelEditOperation();
					
					janusGrid.ContextMenu.MenuItems.Clear();
					MenuItem miAbort = new MenuItem(
						janusGrid.janusGridInfo.getUserInterfaceText(JanusGridTextId.IdContextMenuAbort),
						new System.EventHandler(handleContextMenuAbort));
					miAbort.Enabled = janusGrid.getJanusGridActionEnabled(JanusGridActionId.IdActionAbort);
					janusGrid.ContextMenu.MenuItems.Add(miAbort);
					MenuItem miApply = new MenuItem(
						janusGrid.janusGridInfo.getUserInterfaceText(JanusGridTextId.IdContextMenuApply),
						new System.EventHandler(handleContextMenuApply));
					miApply.Enabled = janusGrid.getJanusGridActionEnabled(JanusGridActionId.IdActionApply);
					janusGrid.ContextMenu.MenuItems.Add(miApply);
					MenuItem miAbortObject = new MenuItem(
						janusGrid.janusGridInfo.getUserInterfaceText(JanusGridTextId.IdContextMenuAbortObject),
						new System.EventHandler(handleContextMenuAbortObject));
					miAbortObject.Enabled = janusGrid.getJanusGridActionEnabled(JanusGridActionId.IdActionAbortObject);
					janusGrid.ContextMenu.MenuItems.Add(miAbortObject);
					MenuItem miApplyObject = new MenuItem(
						janusGrid.janusGridInfo.getUserInterfaceText(JanusGridTextId.IdContextMenuApplyObject),
						new System.EventHandler(handleContextMenuApplyObject));
					miApplyObject.Enabled = janusGrid.getJanusGridActionEnabled(JanusGridActionId.IdActionApplyObject);
					janusGrid.ContextMenu.MenuItems.Add(miApplyObject);
				}
			}

			public void handleContextMenuAbort(object sender, System.EventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleContextMenuAbort()");
			
				if(janusGrid.janusGridHandler != null) {
					janusGrid.janusGridHandler.handleAbortGridDataEditing();
				}
			}

			public void handleContextMenuApply(object sender, System.EventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleContextMenuApply()");
			
				if(janusGrid.janusGridHandler != null) {
					janusGrid.janusGridHandler.handleApplyGridDataEditing();
				}
			}

			public void handleContextMenuAbortObject(object sender, System.EventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleContextMenuAbortObject()");
			
				if(janusGrid.janusGridHandler != null) {
					// The current row is only passed on when it has changes, matching the
					// IdActionAbortObject rule.
					if(janusGrid.changedRowsIds.Contains(janusGrid.dataGrid.CurrentRowIndex)) {
						janusGrid.janusGridHandler.handleAbortRowEditing(
							janusGrid.dataGrid.CurrentRowIndex);
					}
				}
			}

			public void handleContextMenuApplyObject(object sender, System.EventArgs e)
			{
				log.Debug("L1: JanusGrid.EventHandler.handleContextMenuApplyObject()");
			
				if(janusGrid.janusGridHandler != null) {
				 	// Repeats the IdActionApplyObject rule so the handler is only called for a
				 	// changed, valid current row.
				 	if(janusGrid.dataGrid.CurrentRowIndex >= 0 &&
				 		janusGrid.changedRowsIds.Contains(janusGrid.dataGrid.CurrentRowIndex)
						 && !janusGrid.invalidRowsIds.Contains(
						 janusGrid.dataGrid.CurrentRowIndex)) {
						janusGrid.janusGridHandler.handleApplyRowEditing(
							janusGrid.dataGrid.CurrentRowIndex);
					}
				}
			}

			/// <summary>
			/// Reports a new current row once; selectedRowIndex is shared with the mouse handler
			/// and selectRow so each change is reported one time.
			/// </summary>
			public void handleCurrentCellChanged(object sender, System.EventArgs e)
			{
				if(janusGrid.dataGrid.CurrentRowIndex >= 0
					&& janusGrid.dataGrid.CurrentRowIndex != janusGrid.selectedRowIndex) {

					janusGrid.janusGridHandler.handleDataRowSelectionChanged(
						janusGrid.dataGrid.CurrentRowIndex);
					janusGrid.selectedRowIndex = janusGrid.dataGrid.CurrentRowIndex;

				}
			}

			/// <summary>
			/// Only forwards to the handler; rows appear when the source later changes the row
			/// count.
			/// </summary>
			public void createNewRow()
			{
				log.Debug("L1: createNewRow()");
				janusGrid.janusGridHandler.createNewObject();
			}

			/// <summary>
			/// The grid itself keeps no overwrite state; the handler answers for each column and
			/// row.
			/// </summary>
			public bool isAttributeOverwritten(uint iCol, uint iRow)
			{
				log.Debug("L1: isAttributeOverwritten("+iCol+", "+iRow+")");

				return janusGrid.janusGridHandler.isAttributeOverwritten(iCol, iRow);
			}
		}
	}
}
