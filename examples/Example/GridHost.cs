/*
 * Keeps an in-memory table of sample rows and serves it to a JanusGrid through the grid's
 * column-info, data and handler interfaces. The constructor fills and sorts the table, wires the
 * three interfaces, creates the grid and loads every row. Edits arrive as row copies through
 * applyGridDataCellEditing and wait in Pending, with refused rows also held in InvalidRows. An
 * apply writes the valid ones into Table, an abort drops them, and a sort first applies what it
 * can. Relation changes bypass Pending and change Table at once; most callbacks also print a
 * trace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using de.talviza.gui.dataGrid;

namespace Example
{
	/// <summary>
	/// The client application's part for 001: an in-memory table that a JanusGrid shows and edits,
	/// through the grid's info, data and handler interfaces.
	/// </summary>
	public class GridHost : IJanusGridInfo, IJanusGridData, IJanusGridHandler
	{
		/// <summary>
		/// A column description with settable fields. Values holds the currency names of a Currency
		/// column and the allowed values of any other column; Sortable defaults to true and Width
		/// to 10.
		/// </summary>
		private class ColumnInfo : IJanusGridColumnInfo
		{
			public string Name, ErgName;
			public JanusGridColumnType Type;
			public JanusGridColumnAlignment Alignment;
			public JanusGridColumnButtons Buttons;
			public bool Readonly, Overwriteable, Mandatory, Sortable = true, Relation;
			public string[] Values = new string[0];
			public int Width = 10;

			public string getColumnName() { return Name; }
			public string getColumnErgName() { return ErgName; }
			public JanusGridColumnType getColumnType() { return Type; }
			public JanusGridColumnAlignment getAlignment() { return Alignment; }
			public JanusGridColumnButtons getColumnButtons() { return Buttons; }
			public int getPreferredColumnWidth() { return Width; }
			public bool isColumnReadonly() { return Readonly; }
			public bool isColumnOverwriteable() { return Overwriteable; }
			public bool isColumnMandatory() { return Mandatory; }
			public bool isColumnSortable() { return Sortable; }
			public bool isRelationColumn() { return Relation; }
			/// <summary>
			/// A Currency column reports its Values as currencies and no column values; every other
			/// type does the reverse. So price, with Values {EUR, USD}, yields two currencies and
			/// zero values.
			/// </summary>
			public int getCurrencyInfoCount() { return Type == JanusGridColumnType.Currency ? Values.Length : 0; }
			/// <summary>
			/// Builds a fresh Value on each call; its Id is the index into Values.
			/// </summary>
			public IJanusGridCurrencyInfo getCurrencyInfo(int index) { return new Value { Id = index, Text = Values[index] }; }
			public int getColumnValueCount() { return Type == JanusGridColumnType.Currency ? 0 : Values.Length; }
			public IJanusGridColumnValue getColumnValue(int index) { return new Value { Id = index, Text = Values[index] }; }
		}

		/// <summary>
		/// One class serves as both currency and column value; getName and getStringValue both
		/// return Text.
		/// </summary>
		private class Value : IJanusGridCurrencyInfo, IJanusGridColumnValue
		{
			public int Id;
			public string Text;
			public string getName() { return Text; }
			public int getId() { return Id; }
			public string getStringValue() { return Text; }
		}

		/// <summary>
		/// Every refusal is reported as AttributeValueInvalid.
		/// </summary>
		private class ErrorInfo : IJanusGridErrorInfo
		{
			public JanusGridErrorInfoType getType() { return JanusGridErrorInfoType.AttributeValueInvalid; }
		}

		/// <summary>One row: per column a bool, int, string, DateTime or {amount, currency}; null is not set.</summary>
		public class Row : IJanusGridDataRow
		{
			/// <summary>
			/// One slot per column, in column order. Double values stay strings; Date, Time and
			/// Timestamp all hold a DateTime; Currency holds a two-string array.
			/// </summary>
			public object[] Values;
			/// <summary>
			/// Per-column flags read by isAttributeOverwritten; Copy shares this array rather than
			/// cloning it.
			/// </summary>
			public bool[] Overwritten;
			/// <summary>
			/// Oids of the connected owner and group: 'o' or 'g' followed by an index into Owners
			/// or Groups. A disconnect sets them to null.
			/// </summary>
			public string OwnerOid, GroupOid;

			public Row Copy()
			{
				// Values is cloned shallowly, so a copy's Currency slot shares its string[] with
				// the original. The sharing ends when setCurrencyValue or setCurrencyName puts a
				// new array into that slot.
				return new Row { Values = (object[])Values.Clone(), Overwritten = Overwritten, OwnerOid = OwnerOid, GroupOid = GroupOid };
			}

			/// <summary>
			/// Unset or non-DateTime slots read as 0001-01-01 00:00, so the date and time getters
			/// do not throw on them.
			/// </summary>
			private DateTime Time(int c) { return Values[c] is DateTime ? (DateTime)Values[c] : new DateTime(1, 1, 1); }
			public bool isValueSet(int c) { return Values[c] != null; }
			public void setValueNotSet(int c) { Values[c] = null; }
			public bool getBooleanValue(int c) { return Values[c] is bool && (bool)Values[c]; }
			public void setBooleanValue(int c, bool v) { Values[c] = v; }
			/// <summary>
			/// Unboxes directly, so the slot must hold an int.
			/// </summary>
			public void getIntegerValue(int c, out int v) { v = (int)Values[c]; }
			public void setIntegerValue(int c, int v) { Values[c] = v; }
			/// <summary>
			/// An unset or non-string slot reads as the empty string.
			/// </summary>
			public void getStringValue(int c, out string v) { v = Values[c] as string ?? ""; }
			public void setStringValue(int c, string v) { Values[c] = v; }
			public void getDoubleValue(int c, out string v) { v = Values[c] as string ?? ""; }
			public void setDoubleValue(int c, string v) { Values[c] = v; }
			public void getDateValue(int c, out int y, out int m, out int d) { y = Time(c).Year; m = Time(c).Month; d = Time(c).Day; }
			/// <summary>
			/// Keeps the stored time of day: setting 2024-05-03 on a slot holding 2024-01-01 08:30
			/// gives 2024-05-03 08:30.
			/// </summary>
			public void setDateValue(int c, int y, int m, int d) { Values[c] = new DateTime(y, m, d) + Time(c).TimeOfDay; }
			public void getTimeValue(int c, out int h, out int m, out int s, out int ms) { h = Time(c).Hour; m = Time(c).Minute; s = Time(c).Second; ms = Time(c).Millisecond; }
			/// <summary>
			/// Keeps the stored date: setting 09:15:00.000 on 2024-01-01 08:30 gives 2024-01-01
			/// 09:15. An unset slot gets the date 0001-01-01.
			/// </summary>
			public void setTimeValue(int c, int h, int m, int s, int ms) { Values[c] = Time(c).Date + new TimeSpan(0, h, m, s, ms); }
			/// <summary>
			/// The slot must hold a {amount, currency} array; index 0 is the amount.
			/// </summary>
			public void getCurrencyValue(int c, out string v, out string name) { string[] a = (string[])Values[c]; v = a[0]; name = a[1]; }
			public void setCurrencyValue(int c, string v, string name) { Values[c] = new[] { v, name }; }
			/// <summary>
			/// Replaces the amount with an empty string while it sets the currency.
			/// </summary>
			public void setCurrencyName(int c, string name) { Values[c] = new[] { "", name }; }
		}

		/// <summary>
		/// Collects what the grid writes: a 'row n:' label, then the values in the order they
		/// arrive.
		/// </summary>
		private class RowAsStrings : IJanusGridDataRowAsStrings
		{
			public readonly List<string> Texts = new List<string>();
			public void setRowIndex(int rowIndex) { Texts.Add("row " + rowIndex + ":"); }
			public void setColumnValue(int columnIndex, string value) { Texts.Add(value); }
		}

		/// <summary>
		/// Display names for owners and groups; the oid 'o1' or 'g1' selects the name at index 1.
		/// </summary>
		private static readonly string[] Owners = { "Anna", "Ben", "Carla" }, Groups = { "Sales", "Support", "Research" };
		/// <summary>
		/// Column order is fixed. Code below addresses columns by position: 1 quantity, 2 name, 3
		/// weight, 8 status, 9 tag, 11 owner. Each row's Values follows this order.
		/// </summary>
		private readonly List<ColumnInfo> columns = new List<ColumnInfo> {
			new ColumnInfo { Name = "active", ErgName = "Active", Type = JanusGridColumnType.Boolean, Alignment = JanusGridColumnAlignment.Center },
			new ColumnInfo { Name = "qty", ErgName = "Quantity", Type = JanusGridColumnType.Integer, Alignment = JanusGridColumnAlignment.Right, Readonly = true, Overwriteable = true },
			new ColumnInfo { Name = "name", ErgName = "Name", Type = JanusGridColumnType.String, Mandatory = true },
			new ColumnInfo { Name = "weight", ErgName = "Weight", Type = JanusGridColumnType.Double, Alignment = JanusGridColumnAlignment.Right },
			new ColumnInfo { Name = "due", ErgName = "Due", Type = JanusGridColumnType.Date, Width = 18 },
			new ColumnInfo { Name = "start", ErgName = "Start", Type = JanusGridColumnType.Time, Width = 16 },
			new ColumnInfo { Name = "changed", ErgName = "Changed", Type = JanusGridColumnType.Timestamp, Sortable = false, Width = 27 },
			new ColumnInfo { Name = "price", ErgName = "Price", Type = JanusGridColumnType.Currency, Readonly = true, Overwriteable = true, Width = 20, Values = new[] { "EUR", "USD" } },
			new ColumnInfo { Name = "status", ErgName = "Status", Type = JanusGridColumnType.Enumeration_Fixed, Values = new[] { "new", "active", "retired" } },
			new ColumnInfo { Name = "tag", ErgName = "Tag", Type = JanusGridColumnType.Enumeration_Extensible, Values = new[] { "red", "green" } },
			new ColumnInfo { Name = "key", ErgName = "Key", Type = JanusGridColumnType.KeyedObjectReference, Relation = true },
			new ColumnInfo { Name = "owner", ErgName = "Owner", Type = JanusGridColumnType.ObjectReference, Relation = true, Width = 22,
				Buttons = JanusGridColumnButtons.NewEditButton | JanusGridColumnButtons.SelectButton | JanusGridColumnButtons.DisconnectButton | JanusGridColumnButtons.DeleteButton },
			new ColumnInfo { Name = "group", ErgName = "Group", Type = JanusGridColumnType.DropDownListReference, Relation = true, Width = 18,
				Buttons = JanusGridColumnButtons.NewEditButton | JanusGridColumnButtons.DeleteButton },
		};
		/// <summary>
		/// Committed rows in display order. Its indexes are the grid's row indexes, so Sort changes
		/// which row each index means.
		/// </summary>
		public readonly List<Row> Table = new List<Row>();
		/// <summary>
		/// Edited copies by row index, waiting for an apply or abort; getJanusGridDataRow prefers
		/// them over Table.
		/// </summary>
		public readonly Dictionary<int, Row> Pending = new Dictionary<int, Row>();
		/// <summary>
		/// Pending rows whose last applied cell was refused; Apply skips these.
		/// </summary>
		public readonly HashSet<int> InvalidRows = new HashSet<int>();
		public readonly JanusGrid Grid = new JanusGrid();
		/// <summary>
		/// A leading '-' sorts descending, and '+' or no sign sorts ascending; a 'Ref_' part is
		/// removed before the column name is matched.
		/// </summary>
		public string SortExpression = "+name";
		/// <summary>
		/// -1 until the grid reports a selection.
		/// </summary>
		public int SelectedRow = -1;

		public GridHost(int rows)
		{
			for (int i = 0; i < rows; i++)
				AddRow(i);
			// Sorting before the grid exists makes the first load follow SortExpression.
			Sort();
			// The three interfaces are set before createGrid; then the row count is set, and
			// updateGridData loads the rows.
			Grid.setJanusGridInfo(this);
			Grid.setJanusGridData(this);
			Grid.setJanusGridHandler(this);
			Grid.Dock = DockStyle.Fill;
			Grid.createGrid();
			Grid.setRowCount(Table.Count);
			Grid.updateGridData();
		}

		private void AddRow(int i)
		{
			// Sample values derived from i. For i = 4: active false, quantity 40, name 'Item E4',
			// weight '1', due 2024-01-05, start 12:04, changed 2024-03-01 16:00, price {'6',
			// 'EUR'}, status 'active', tag 'red', key 'K4', owner and group at index 1.
			Table.Add(new Row {
				Values = new object[] { i % 3 == 0, i * 10, "Item " + (char)('A' + i % 26) + i, (i * 0.25).ToString(CultureInfo.InvariantCulture),
					new DateTime(2024, 1, 1).AddDays(i), new DateTime(1, 1, 1, 8 + i % 10, i % 60, 0), new DateTime(2024, 3, 1, 12, 0, 0).AddHours(i),
					new[] { (i * 1.5).ToString(CultureInfo.InvariantCulture), i % 2 == 0 ? "EUR" : "USD" }, columns[8].Values[i % 3],
					columns[9].Values[i % 2], "K" + i, Owners[i % 3], Groups[i % 3] },
				Overwritten = new bool[columns.Count], OwnerOid = "o" + i % 3, GroupOid = "g" + i % 3 });
			// Quantity is marked overwritten on even rows, and price on rows where i % 3 is 0 or
			// 2.
			Table[Table.Count - 1].Overwritten[1] = i % 2 == 0;
			Table[Table.Count - 1].Overwritten[7] = i % 3 != 1;
		}

		/// <summary>Sorts the table by the sort expression ("+name", "-name", "Ref_owner", "-Ref_owner"; "" leaves it).</summary>
		private void Sort()
		{
			// '-Ref_owner' becomes 'owner'; an empty or unknown name leaves the table as it is.
			string name = SortExpression.TrimStart('+', '-').Replace("Ref_", "");
			int c = columns.FindIndex(col => col.Name == name);
			if (c < 0)
				return;
			// Currency slots sort by their parsed amount, with unparsable amounts first as
			// double.MinValue; other slots are compared as they are.
			Func<Row, object> key = r => r.Values[c] is string[] ? (double.TryParse(((string[])r.Values[c])[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double amount) ? amount : double.MinValue) : r.Values[c];
			// LINQ ordering is stable, so rows with equal keys keep their previous order.
			List<Row> sorted = (SortExpression.StartsWith("-") ? Table.OrderByDescending(key) : Table.OrderBy(key)).ToList();
			// Table is readonly, so it is refilled in place.
			Table.Clear();
			Table.AddRange(sorted);
		}

		/// <summary>The grid in a window of its own, wide enough for every column: Mono's DataGrid does not move its cells sideways.</summary>
		public Form CreateForm()
		{
			Form form = new Form { Text = "grid", ClientSize = new System.Drawing.Size(1250, 420) };
			form.Controls.Add(Grid);
			return form;
		}

		// IJanusGridInfo
		public int getColumnCount() { return columns.Count; }
		/// <summary>
		/// Returns the live ColumnInfo, not a copy.
		/// </summary>
		public IJanusGridColumnInfo getColumnInfo(int columnIndex) { return columns[columnIndex]; }
		public bool isNewAllowed() { return true; }

		/// <summary>
		/// An empty expression gives Unsorted and an empty name; '-due' gives Descending and 'due';
		/// '+name' gives Ascending and 'name'.
		/// </summary>
		public string getDefaultSortColumn(out JanusGridColumnStyle.SortDirection sortDirection)
		{
			sortDirection = SortExpression.StartsWith("-") ? JanusGridColumnStyle.SortDirection.Descending
				: SortExpression == "" ? JanusGridColumnStyle.SortDirection.Unsorted : JanusGridColumnStyle.SortDirection.Ascending;
			return SortExpression.TrimStart('+', '-').Replace("Ref_", "");
		}

		public string getUserInterfaceText(JanusGridTextId textId)
		{
			switch (textId) {
				case JanusGridTextId.IdContextMenuAbort: return "Abort all changes";
				case JanusGridTextId.IdContextMenuApply: return "Apply all changes";
				case JanusGridTextId.IdContextMenuAbortObject: return "Abort this row";
				// Any other id, including IdContextMenuApplyObject, gets this last text.
				default: return "Apply this row";
			}
		}

		// IJanusGridData
		public void handleGridComponentNeedsData(int firstRow, int lastRow)
		{
			Console.WriteLine("handleGridComponentNeedsData " + firstRow + ".." + lastRow);
			// Clamps the inclusive range to the table: for 5..12 over 8 rows it reloads rows 5, 6
			// and 7.
			for (int i = Math.Max(firstRow, 0); i <= lastRow && i < Table.Count; i++) {
				Grid.updateGridDataRow(i);
				// The grid drops its row marks on a reload; pending rows keep theirs, refused ones as invalid.
				if (Pending.ContainsKey(i))
					Grid.setGridDataRowStatus(i, InvalidRows.Contains(i) ? DataRowStatus.InvalidValues : DataRowStatus.Changed);
			}
		}

		/// <summary>
		/// A pending row takes precedence, so further edits build on earlier ones. Either way the
		/// grid gets a copy and cannot change stored rows directly.
		/// </summary>
		public IJanusGridDataRow getJanusGridDataRow(int rowIndex)
		{
			if (rowIndex < 0 || rowIndex >= Table.Count)
				return null;
			Row row;
			return (Pending.TryGetValue(rowIndex, out row) ? row : Table[rowIndex]).Copy();
		}

		/// <summary>
		/// Editing may always start; errorInfo stays null.
		/// </summary>
		public void startGridDataRowEditing(int rowIndex, out IJanusGridErrorInfo errorInfo)
		{
			Console.WriteLine("startGridDataRowEditing " + rowIndex);
			errorInfo = null;
		}

		/// <summary>
		/// Only prints; the row's pending changes stay until an apply or abort handler runs.
		/// </summary>
		public void abortGridDataRowEditing(int rowIndex)
		{
			Console.WriteLine("abortGridDataRowEditing " + rowIndex + " (its changes wait for apply or abort)");
		}

		/// <summary>Keeps the edited row as pending; a negative quantity or weight, or an empty name, is invalid.</summary>
		public void applyGridDataCellEditing(int rowIndex, int columnIndex, IJanusGridDataRow dataRow, bool silent, out IJanusGridErrorInfo errorInfo)
		{
			// The cast needs a Row, the type that getJanusGridDataRow hands out.
			Row row = (Row)dataRow;
			// The row is stored even when invalid, so the refused value stays visible and
			// editable.
			Pending[rowIndex] = row;
			object value = row.Values[columnIndex];
			double number;
			// Only the edited cell is checked: a quantity below zero, an empty or unset name, or a
			// weight that is not a non-negative invariant-culture number. For example, weight
			// '-0.5' or 'abc' is refused, and '2.5' passes.
			bool invalid = (columnIndex == 1 && value is int && (int)value < 0)
				|| (columnIndex == 2 && "" == (value as string ?? ""))
				|| (columnIndex == 3 && !(double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number >= 0));
			// The mark follows the last applied cell: a valid edit in any column removes it.
			if (invalid) InvalidRows.Add(rowIndex); else InvalidRows.Remove(rowIndex);
			errorInfo = invalid ? new ErrorInfo() : null;
			Console.WriteLine("applyGridDataCellEditing row " + rowIndex + " " + columns[columnIndex].Name + " = "
				+ (value is string[] ? string.Join(" ", (string[])value) : Convert.ToString(value, CultureInfo.InvariantCulture)) + (invalid ? " (invalid)" : ""));
		}

		// IJanusGridHandler
		public void handleDataCellChanged(int columnIndex, int rowIndex) { Console.WriteLine("handleDataCellChanged " + columns[columnIndex].Name + " row " + rowIndex); }
		public void handleDataRowSelectionChanged(int rowIndex) { SelectedRow = rowIndex; Console.WriteLine("handleDataRowSelectionChanged " + rowIndex); }

		/// <summary>
		/// Asks the grid for the row's shown texts and prints them joined by ' | '.
		/// </summary>
		public void handleDataRowDoubleClicked(int rowIndex)
		{
			RowAsStrings strings = new RowAsStrings();
			Grid.getDataRowAsStrings(rowIndex, strings);
			Console.WriteLine("handleDataRowDoubleClicked " + string.Join(" | ", strings.Texts));
		}

		public void handleSortExpressionChanged(string sortExpression)
		{
			Console.WriteLine("handleSortExpressionChanged '" + sortExpression + "'");
			// Valid pending rows are written back before sorting, because the sort reorders Table
			// while Pending stays keyed by the old indexes. Invalid rows stay pending under their
			// old index.
			Apply(Pending.Keys.ToList());
			SortExpression = sortExpression;
			Sort();
		}

		public void handleInvalidSortColumn(uint columnIndex) { Console.WriteLine("handleInvalidSortColumn " + columns[(int)columnIndex].Name); }
		/// <summary>
		/// The keys are copied to a list first, because Abort and Apply remove entries from Pending
		/// as they go.
		/// </summary>
		public void handleAbortGridDataEditing() { Abort(Pending.Keys.ToList()); }
		public void handleApplyGridDataEditing() { Apply(Pending.Keys.ToList()); }
		public void handleAbortRowEditing(int rowIndex) { Abort(new List<int> { rowIndex }); }
		public void handleApplyRowEditing(int rowIndex) { Apply(new List<int> { rowIndex }); }

		/// <summary>
		/// Each row is reloaded from Table, which the edits never touched, and the grid is
		/// repainted once at the end.
		/// </summary>
		private void Abort(List<int> rows)
		{
			foreach (int row in rows) {
				Pending.Remove(row);
				InvalidRows.Remove(row);
				Grid.updateGridDataRow(row);
				Console.WriteLine("aborted row " + row);
			}
			Grid.refreshGrid();
		}

		/// <summary>Writes the valid pending rows into the table; invalid rows stay pending.</summary>
		private void Apply(List<int> rows)
		{
			// Rows still in InvalidRows are skipped and keep both their pending copy and their
			// mark.
			foreach (int row in rows.Where(r => !InvalidRows.Contains(r))) {
				// The pending copy itself becomes the table row; no further copy is taken.
				Table[row] = Pending[row];
				Pending.Remove(row);
				Grid.updateGridDataRow(row);
				Console.WriteLine("applied row " + row);
			}
			Grid.refreshGrid();
		}

		/// <summary>
		/// Appends a sample row at the end, whatever the sort order, and raises the row count
		/// before loading that row.
		/// </summary>
		public void createNewObject()
		{
			AddRow(Table.Count);
			Console.WriteLine("createNewObject: row " + (Table.Count - 1));
			Grid.setRowCount(Table.Count);
			Grid.updateGridDataRow(Table.Count - 1);
		}

		/// <summary>
		/// Reads the committed row, not a pending copy.
		/// </summary>
		public bool isAttributeOverwritten(uint columnIndex, uint rowIndex) { return Table[(int)rowIndex].Overwritten[columnIndex]; }
		public bool getWritePermission(uint columnIndex, uint rowIndex) { return true; }

		/// <summary>
		/// Offers the groups for every column and row: oids g0, g1 and g2 with their names.
		/// </summary>
		public void getPossibleRelationObjects(uint columnIndex, uint rowIndex, out string[] oids, out string[] texts)
		{
			oids = Groups.Select((g, i) => "g" + i).ToArray();
			texts = Groups;
		}

		/// <summary>
		/// Reads the group oid whatever the column: 'g2' gives the third group name, and a null oid
		/// gives empty text and an empty oid.
		/// </summary>
		public string getConnectedRelationObject(uint columnIndex, uint rowIndex, out string oid)
		{
			oid = Table[(int)rowIndex].GroupOid ?? "";
			return oid == "" ? "" : Groups[int.Parse(oid.Substring(1))];
		}

		/// <summary>Relation changes go straight to the table; the grid shows the row again.</summary>
		private void SetRelation(uint columnIndex, uint rowIndex, string oid, string action)
		{
			// Writes the committed row directly; a pending copy of the same row is left as it was.
			Row row = Table[(int)rowIndex];
			// Column 11 is owner; any other column is treated as group.
			string[] texts = columnIndex == 11 ? Owners : Groups;
			// The digits after the oid's first letter index the name list, so 'g2' gives
			// Groups[2]; a null oid sets the text to an empty string.
			row.Values[columnIndex] = oid == null ? "" : texts[int.Parse(oid.Substring(1))];
			if (columnIndex == 11) row.OwnerOid = oid; else row.GroupOid = oid;
			Console.WriteLine(action + " " + columns[(int)columnIndex].Name + " row " + rowIndex + " -> " + row.Values[columnIndex]);
			Grid.updateGridDataRow(rowIndex);
		}

		public void connectRelationObject(uint columnIndex, uint rowIndex, string oid) { SetRelation(columnIndex, rowIndex, oid, "connectRelationObject"); }
		public void disconnectRelationObject(uint columnIndex, uint rowIndex) { SetRelation(columnIndex, rowIndex, null, "disconnectRelationObject"); }
		public void deleteRelationObject(uint columnIndex, uint rowIndex) { SetRelation(columnIndex, rowIndex, null, "deleteRelationObject"); }

		public void selectRelationObject(uint columnIndex, uint rowIndex)
		{
			string oid = Table[(int)rowIndex].OwnerOid;
			// Cycles through owners: 'o2' moves to 'o0', and a row with no owner gets 'o1'.
			SetRelation(columnIndex, rowIndex, "o" + ((oid == null ? 0 : int.Parse(oid.Substring(1))) + 1) % Owners.Length, "selectRelationObject");
		}

		/// <summary>
		/// Only prints; no row changes.
		/// </summary>
		public void editRelationObject(uint columnIndex, uint rowIndex) { Console.WriteLine("editRelationObject " + columns[(int)columnIndex].Name + " row " + rowIndex); }
		public void createRelationObject(uint columnIndex, uint rowIndex) { Console.WriteLine("createRelationObject " + columns[(int)columnIndex].Name + " row " + rowIndex); }
	}
}
