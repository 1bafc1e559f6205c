/*
 * Declares the contracts between the data grid and its host. The host drives the grid through
 * IJanusGridAccess and hands it three objects of its own: IJanusGridInfo describes the columns,
 * IJanusGridData serves rows and takes edits, and IJanusGridHandler receives events and relation
 * requests. Rows travel as IJanusGridDataRow objects whose typed getters and setters carry one
 * value per column. The example host sets all three objects before createGrid, then calls
 * setRowCount and updateGridData, and afterwards answers the grid's calls into these objects.
 */
using System;

namespace de.talviza.gui.dataGrid
{
	using SortDirection = JanusGridColumnStyle.SortDirection;

	/// <summary>
	/// The grid's COM interface towards the client application that hosts it; JanusGrid implements it.
	/// </summary>
	public interface IJanusGridAccess
	{
		/// <summary>
		/// The example host sets all three objects before calling createGrid.
		/// </summary>
		void setJanusGridInfo(IJanusGridInfo gridInfo);
		void setJanusGridData(IJanusGridData gridData);
		void setJanusGridHandler(IJanusGridHandler gridHandler);
		void setWidth(int width);
		int getWidth();
		void setHeight(int height);
		int getHeight();
		bool applyGridData(out int iInvalidRow);
		void updateGridData();
		/// <summary>
		/// Takes a long, although row counts and selections are int; the example host passes its
		/// int row indexes.
		/// </summary>
		void updateGridDataRow(long iInvalidRow);
		void createGrid();
		int getSelectedRow();
		int[] getSelectedRows();
		void selectRow(uint iRow);
		int getRowCount();
		/// <summary>
		/// The example host calls this after createGrid, and again after appending a row, before
		/// loading that row with updateGridDataRow.
		/// </summary>
		void setRowCount(int nCount);
		/// <summary>
		/// The caller supplies the collector; the grid writes into it through setRowIndex and
		/// setColumnValue.
		/// </summary>
		bool getDataRowAsStrings(int iRow, IJanusGridDataRowAsStrings dataRowValues);
		int getColumnWidthInChars(int iCol);
		void removeGridDataRow(long iRow);
		/// <summary>
		/// The example host calls this right after updateGridDataRow for rows it still holds edits
		/// for, so their marks show again after a reload.
		/// </summary>
		void setGridDataRowStatus(long iRow, DataRowStatus status);
		void refreshGrid();
		bool getJanusGridActionEnabled(JanusGridActionId id);
		void cancelEditOperation();
	}

	/// <summary>
	/// Handed in by the host: reacts to the grid's events and answers for relations and permissions.
	/// </summary>
	public interface IJanusGridHandler
	{
		/// <summary>
		/// Event methods take int indexes, while the relation and permission methods take uint
		/// ones.
		/// </summary>
		void handleDataCellChanged(int columnIndex, int rowIndex);
		void handleDataRowSelectionChanged(int rowIndex);
		void handleDataRowDoubleClicked(int rowIndex);
		/// <summary>
		/// In the example host the expression is a column name with an optional '+' or '-' and an
		/// optional 'Ref_' part; an empty string means unsorted.
		/// </summary>
		void handleSortExpressionChanged(string sortExpression);
		void handleInvalidSortColumn(uint columnIndex);
		void handleAbortGridDataEditing();
		void handleApplyGridDataEditing();
		void handleAbortRowEditing(int rowIndex);
		void handleApplyRowEditing(int rowIndex);
		void createNewObject();
		bool isAttributeOverwritten(uint columnIndex, uint rowIndex);
		bool getWritePermission(uint columnIndex, uint rowIndex);
		/// <summary>
		/// The two arrays are parallel: texts[i] is the text shown for oids[i].
		/// </summary>
		void getPossibleRelationObjects(uint columnIndex, uint rowIndex, out string[] oids, out string[] texts);
		/// <summary>
		/// Returns the display text and passes the oid out; the example host gives empty strings
		/// for both when nothing is connected.
		/// </summary>
		string getConnectedRelationObject(uint columnIndex, uint rowIndex, out string oid);
		void connectRelationObject(uint columnIndex, uint rowIndex, string oid);
		void disconnectRelationObject(uint columnIndex, uint rowIndex);
		void selectRelationObject(uint columnIndex, uint rowIndex);
		void editRelationObject(uint columnIndex, uint rowIndex);
		void createRelationObject(uint columnIndex, uint rowIndex);
		void deleteRelationObject(uint columnIndex, uint rowIndex);
	}

	/// <summary>
	/// Handed in by the host: the rows of the grid and their editing.
	/// </summary>
	public interface IJanusGridData
	{
		/// <summary>
		/// The range is inclusive; the example host clamps it to its table and answers with
		/// updateGridDataRow for each row.
		/// </summary>
		void handleGridComponentNeedsData(int firstRow, int lastRow);
		/// <summary>
		/// The example host returns a copy, so changes made to it reach the table only through
		/// applyGridDataCellEditing and an apply. It returns null for an index out of range.
		/// </summary>
		IJanusGridDataRow getJanusGridDataRow(int rowIndex);
		void startGridDataRowEditing(int rowIndex, out IJanusGridErrorInfo errorInfo);
		void abortGridDataRowEditing(int rowIndex);
		/// <summary>
		/// dataRow carries the edited values; a non-null errorInfo marks the value as refused.
		/// </summary>
		void applyGridDataCellEditing(int rowIndex, int columnIndex, IJanusGridDataRow dataRow, bool silent, out IJanusGridErrorInfo errorInfo);
	}

	/// <summary>
	/// Handed in by the host: the columns of the grid.
	/// </summary>
	public interface IJanusGridInfo
	{
		int getColumnCount();
		IJanusGridColumnInfo getColumnInfo(int columnIndex);
		/// <summary>
		/// Returns the column name and passes its direction out.
		/// </summary>
		string getDefaultSortColumn(out SortDirection sortDirection);
		bool isNewAllowed();
		string getUserInterfaceText(JanusGridTextId textId);
	}

	/// <summary>
	/// getCurrencyInfo and getColumnValue take indexes from zero up to, but not including,
	/// getCurrencyInfoCount and getColumnValueCount.
	/// </summary>
	public interface IJanusGridColumnInfo
	{
		string getColumnName();
		string getColumnErgName();
		JanusGridColumnType getColumnType();
		JanusGridColumnAlignment getAlignment();
		JanusGridColumnButtons getColumnButtons();
		int getPreferredColumnWidth();
		bool isColumnReadonly();
		bool isColumnOverwriteable();
		bool isColumnMandatory();
		bool isColumnSortable();
		bool isRelationColumn();
		int getCurrencyInfoCount();
		IJanusGridCurrencyInfo getCurrencyInfo(int index);
		int getColumnValueCount();
		IJanusGridColumnValue getColumnValue(int index);
	}

	public interface IJanusGridCurrencyInfo
	{
		string getName();
	}

	public interface IJanusGridColumnValue
	{
		int getId();
		string getStringValue();
	}

	/// <summary>
	/// One row's values, read by the grid when it shows the row and written when a cell is applied.
	/// </summary>
	public interface IJanusGridDataRow
	{
		/// <summary>
		/// isValueSet tells an unset value apart from a set one; each getter reads the column as
		/// its own type.
		/// </summary>
		bool isValueSet(int columnIndex);
		void setValueNotSet(int columnIndex);
		bool getBooleanValue(int columnIndex);
		void setBooleanValue(int columnIndex, bool value);
		void getIntegerValue(int columnIndex, out int value);
		void setIntegerValue(int columnIndex, int value);
		void getStringValue(int columnIndex, out string value);
		void setStringValue(int columnIndex, string value);
		/// <summary>
		/// Double values travel as strings in both directions.
		/// </summary>
		void getDoubleValue(int columnIndex, out string value);
		void setDoubleValue(int columnIndex, string value);
		void getDateValue(int columnIndex, out int year, out int month, out int day);
		void setDateValue(int columnIndex, int year, int month, int day);
		void getTimeValue(int columnIndex, out int hour, out int minute, out int second, out int millisecond);
		void setTimeValue(int columnIndex, int hour, int minute, int second, int millisecond);
		void getCurrencyValue(int columnIndex, out string value, out string currencyName);
		void setCurrencyValue(int columnIndex, string value, string currencyName);
		void setCurrencyName(int columnIndex, string currencyName);
	}

	public interface IJanusGridErrorInfo
	{
		JanusGridErrorInfoType getType();
	}

	public interface IJanusGridDataRowAsStrings
	{
		void setRowIndex(int rowIndex);
		void setColumnValue(int columnIndex, string value);
	}
}
