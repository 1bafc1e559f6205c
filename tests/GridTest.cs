/*
 * Tests JanusGrid on the example's GridHost with 300 rows. The constructor shows the host's form
 * and pumps its messages, then takes the JanusDataGrid inside the grid control. Tests read cells
 * from the grid's DataTable and drive edits by moving CurrentCell and pumping messages. They reach
 * members that are not public, such as DataGridColumnStyle.Abort and Control.OnLeave, by
 * reflection. The host stands for the data side: Table holds its rows, Pending the values the grid
 * handed back, and SortExpression the sort the grid asked for.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.talviza.gui.dataGrid;
using Example;
using Xunit;

namespace Tests
{
	// G1, G2, G3: JanusGrid on the example host's table, as the host joins them.
	public class GridTest : IDisposable
	{
		private readonly GridHost host;
		private readonly Form form;
		private readonly JanusDataGrid dataGrid;

		public GridTest()
		{
			host = new GridHost(300);
			form = host.CreateForm();
			form.Show();
			// Lets the shown form handle its pending messages before the grid control is looked
			// up.
			Application.DoEvents();
			dataGrid = (JanusDataGrid)host.Grid.Controls[0];
		}

		/// <summary>
		/// xUnit calls this after each test, so every test starts on its own form and host.
		/// </summary>
		public void Dispose()
		{
			form.Dispose();
		}

		private string Cell(int row, string column)
		{
			// Convert.ToString turns null and DBNull into "", so a cell of a row that has not been
			// filled yet reads as empty.
			return Convert.ToString(host.Grid.DataTable.Rows[row][column]);
		}

		private void ClickHeader(int styleIndex)
		{
			// Uses the bounds of row 0's cell in that column and presses 5 px in from its left
			// edge and 5 px above it, which lands on the column header.
			Rectangle cell = dataGrid.GetCellBounds(0, styleIndex);
			host.Grid.JanusGridEventHandler.handleDataGridMouseDown(dataGrid, new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y - 5, 0));
		}

		[Fact]
		public void RowsOfEveryColumnTypeComeFromTheHostOnDemand()
		{
			GridHost.Row first = host.Table[0];
			// One column of each kind: bool, number, text, date, time, timestamp, currency, enum,
			// list, and two references.
			Assert.Equal(true, host.Grid.DataTable.Rows[0]["active"]);
			Assert.Equal("0", Cell(0, "qty"));
			Assert.Equal(first.Values[2], Cell(0, "name"));
			Assert.Equal("0", Cell(0, "weight"));
			Assert.Equal(new DateTime(2024, 1, 1), host.Grid.DataTable.Rows[0]["due"]);
			Assert.Equal(new DateTime(1, 1, 1, 8, 0, 0), host.Grid.DataTable.Rows[0]["start"]);
			Assert.Equal(new DateTime(2024, 3, 1, 12, 0, 0), host.Grid.DataTable.Rows[0]["changed"]);
			JanusGridCurrencyColumn.CurrencyData price = (JanusGridCurrencyColumn.CurrencyData)host.Grid.DataTable.Rows[0]["price"];
			Assert.Equal("0", price.CurrencyValue);
			Assert.Equal("EUR", price.CurrencyName);
			Assert.Equal("new", Cell(0, "status"));
			Assert.Equal("red", Cell(0, "tag"));
			Assert.Equal("Anna", Cell(0, "owner"));
			Assert.Equal("Sales", Cell(0, "group"));

			// Keys onto a row past the filled window, also one that Mono leaves partly visible
			// below the view: the row is loaded and passing over it writes nothing.
			EditCell(0, 2);
			EditCell(70, 2);
			Assert.Equal(host.Table[70].Values[2], Cell(70, "name"));
			// The first row after the filled window.
			int row = host.Grid.LastFilledRow + 1;
			EditCell(row - 1, 8);
			EditCell(row, 8);
			EditCell(row + 1, 8);
			Assert.Equal(host.Table[row].Values[8], Cell(row, "status"));
			// Passing over cells without typing leaves nothing pending.
			Assert.Empty(host.Pending);

			// Row 250 lies beyond the filled window until the grid shows it.
			Assert.Equal("", Cell(250, "name"));
			// The console output shows that selecting the row asked the host for data.
			string output = Helpers.ConsoleOutput(() => host.Grid.selectRow(250));
			Assert.Contains("handleGridComponentNeedsData", output);
			Assert.Equal(host.Table[250].Values[2], Cell(250, "name"));

			// A view moved by keys loads its rows, and the blank check box it edits first writes nothing.
			EditCell(0, 0);
			EditCell(150, 0);
			Assert.Equal(host.Table[150].Values[2], Cell(150, "name"));
			Assert.Empty(host.Pending);
		}

		[Fact]
		public void EditReachesTheHostAndMarksTheRow()
		{
			string weight = Cell(2, "weight");
			// Marks the start of an edit of row 2 before its cell is assigned. The assignment then
			// reaches the host's Pending entry for that row.
			host.Grid.JanusGridEventHandler.handleDataColumnEditingStart(2);
			host.Grid.DataTable.Rows[2]["weight"] = new JanusGridTextBoxColumn.Data("-1");
			// The host refuses "-1", so the row is marked invalid and selected rows turn red.
			// Apply is disabled, and applyGridData fails and reports row 2.
			Assert.Equal("-1", host.Pending[2].Values[3]);
			Assert.Contains(2, host.Grid.InvalidRowsIds.ToArray());
			dataGrid.adaptSelectionBackColor(2);
			Assert.Equal(Color.Red, dataGrid.TableStyles[0].SelectionBackColor);
			Assert.False(host.Grid.getJanusGridActionEnabled(JanusGridActionId.IdActionApply));
			int invalidRow;
			Assert.False(host.Grid.applyGridData(out invalidRow));
			Assert.Equal(2, invalidRow);
			// A reload keeps the marks of the rows that the host still holds.
			host.Grid.updateGridData();
			Assert.Contains(2, host.Grid.InvalidRowsIds.ToArray());

			// Abort through the context menu restores the row.
			host.Grid.JanusGridEventHandler.handleContextMenuAbort(null, EventArgs.Empty);
			Assert.Equal(weight, Cell(2, "weight"));
			Assert.Empty(host.Grid.InvalidRowsIds);

			host.Grid.JanusGridEventHandler.handleDataColumnEditingStart(2);
			host.Grid.DataTable.Rows[2]["weight"] = new JanusGridTextBoxColumn.Data("2.5");
			dataGrid.adaptSelectionBackColor(2);
			// A valid value marks the row as changed, which shows yellow.
			Assert.Equal(Color.Yellow, dataGrid.TableStyles[0].SelectionBackColor);
			host.Grid.updateGridData();
			Assert.True(host.Grid.getJanusGridActionEnabled(JanusGridActionId.IdActionApply));
			host.Grid.JanusGridEventHandler.handleContextMenuApply(null, EventArgs.Empty);
			Assert.Equal("2.5", host.Table[2].Values[3]);
			Assert.Empty(host.Pending);

			// Text typed and aborted, as Mono's DataGrid aborts it on Escape, reaches nothing.
			EditCell(2, 2);
			DataGridColumnStyle name = dataGrid.TableStyles[0].GridColumnStyles[2];
			((DataGridTextBoxColumn)name).TextBox.Text = "xyz";
			Abort(name, 2);
			EditCell(2, 9);
			Helpers.All(dataGrid).OfType<ComboBox>().Single(b => b.Visible).Text = "blue";
			Abort(dataGrid.TableStyles[0].GridColumnStyles[9], 2);
			EditCell(2, 7);
			Abort(dataGrid.TableStyles[0].GridColumnStyles[7], 2);
			Assert.DoesNotContain(Helpers.All(dataGrid).OfType<de.talviza.gui.controls.FlatButton>(), b => b.Visible);
			EditCell(2, 3);
			Assert.Empty(host.Pending);
			Assert.Empty(host.Grid.ChangedRowsIds);

			// Focus leaving the grid commits the typed text.
			((DataGridTextBoxColumn)dataGrid.TableStyles[0].GridColumnStyles[3]).TextBox.Text = "3";
			// OnLeave is protected, so it is invoked by reflection to act as focus leaving the
			// grid.
			typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dataGrid, new object[] { EventArgs.Empty });
			Assert.Equal("3", host.Pending[2].Values[3]);
		}

		private static void Abort(DataGridColumnStyle column, int row)
		{
			// Abort is not public on DataGridColumnStyle, so it is invoked by reflection with the
			// row number.
			typeof(DataGridColumnStyle).GetMethod("Abort", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(column, new object[] { row });
		}

		private void EditCell(int row, int styleIndex)
		{
			// Setting CurrentCell ends the edit of the cell left. DoEvents runs the messages that
			// the move posted before the caller checks the result.
			dataGrid.CurrentCell = new DataGridCell(row, styleIndex);
			Application.DoEvents();
		}

		private void ClickOverwriteToggle()
		{
			// Single throws unless exactly one FlatButton is visible: the one of the cell being
			// edited.
			Helpers.All(dataGrid).OfType<de.talviza.gui.controls.FlatButton>().Single(b => b.Visible).PerformClick();
		}

		[Fact]
		public void OverwriteToggleWritesTheStatusBack()
		{
			// Switched off, an overwritten quantity and price go back as not set.
			int row = host.Table.FindIndex(r => r.Overwritten[1] && r.Overwritten[7]);
			EditCell(row, 1);
			ClickOverwriteToggle();
			EditCell(row, 7);
			// Leaving the price cell hands the quantity back as null, meaning not set.
			Assert.Null(host.Pending[row].Values[1]);
			ClickOverwriteToggle();
			EditCell(row, 2);
			// The price comes back as a string array whose first element is empty.
			Assert.Equal("", ((string[])host.Pending[row].Values[7])[0]);

			// Switched on, the typed quantity goes to the host.
			row = host.Table.FindIndex(r => !r.Overwritten[1]);
			EditCell(row, 1);
			ClickOverwriteToggle();
			((DataGridTextBoxColumn)dataGrid.TableStyles[0].GridColumnStyles[1]).TextBox.Text = "55";
			EditCell(row, 2);
			// The quantity arrives as the number 55, not as text.
			Assert.Equal(55, host.Pending[row].Values[1]);
		}

		[Fact]
		public void ValueNotSetLeavesTheCellEmptyAfterASort()
		{
			int row = host.Table.FindIndex(r => (string)r.Values[2] == "Item I8");
			// The host's value is cleared directly, without the grid. Sorting by quantity
			// ascending then puts this row first, with an empty cell ahead of a 0.
			host.Table[row].Values[1] = null;
			ClickHeader(1);
			Assert.Equal("+qty", host.SortExpression);
			Assert.Equal("", Cell(0, "qty"));
			Assert.Equal("Item I8", Cell(0, "name"));
			Assert.Equal("0", Cell(1, "qty"));
		}

		[Fact]
		public void RowStatusSetByTheHostColoursTheRow()
		{
			host.Grid.setGridDataRowStatus(5, DataRowStatus.Changed);
			Assert.Equal(Color.Yellow, dataGrid.TableStyles[0].SelectionBackColor);
			host.Grid.setGridDataRowStatus(5, DataRowStatus.Invalid);
			Assert.Equal(Color.Red, dataGrid.TableStyles[0].SelectionBackColor);
			int invalidRow;
			// A row marked Invalid still applies; only InvalidValues blocks applyGridData and
			// reports the row.
			Assert.True(host.Grid.applyGridData(out invalidRow));
			host.Grid.setGridDataRowStatus(5, DataRowStatus.InvalidValues);
			Assert.False(host.Grid.applyGridData(out invalidRow));
			Assert.Equal(5, invalidRow);
		}

		private string[] SortedStyles()
		{
			// Bool columns are read through their own type, and every other style through
			// JanusGridColumnStyle. The cast throws for a style of neither type.
			return dataGrid.TableStyles[0].GridColumnStyles.Cast<DataGridColumnStyle>().Where(c => (c is JanusGridBoolColumn
				? ((JanusGridBoolColumn)c).ColumnSortDirection : ((JanusGridColumnStyle)c).ColumnSortDirection) != JanusGridColumnStyle.SortDirection.Unsorted)
				.Select(c => c.MappingName).ToArray();
		}

		[Fact]
		public void SortColumnsAfterTheKeyedColumnAreFoundByName()
		{
			// The keyed column 10 has no style: Owner (column 11) is style 10, Group (column 12) style 11.
			ClickHeader(10);
			Assert.Equal("Ref_owner", host.SortExpression);
			ClickHeader(11);
			Assert.Equal("Ref_group", host.SortExpression);
			Assert.Equal(new[] { "group" }, SortedStyles());
			Assert.Equal(0, host.Grid.getColumnWidthInChars(10));
			Assert.InRange(host.Grid.getColumnWidthInChars(11), 21, 22);

			// A default sort on the last column marks it when the grid is built.
			host.SortExpression = "-group";
			host.Grid.createGrid();
			host.Grid.updateGridData();
			Assert.Equal(new[] { "group" }, SortedStyles());
		}

		[Fact]
		public void HeaderClickSortsThroughTheHostAndSelectionIsReported()
		{
			ClickHeader(2);
			// The host sorts its own Table, so its first row and the grid's first row agree.
			Assert.Equal("-name", host.SortExpression);
			Assert.Equal("Item Z77", host.Table[0].Values[2]);
			Assert.Equal("Item Z77", Cell(0, "name"));
			ClickHeader(2);
			// A second click on the same header clears the sort.
			Assert.Equal("", host.SortExpression);
			// Column 6 cannot be sorted; the grid reports this on the console.
			Assert.Contains("handleInvalidSortColumn changed", Helpers.ConsoleOutput(() => ClickHeader(6)));

			host.Grid.selectRow(5);
			Assert.Equal(5, host.SelectedRow);
			Assert.Equal(5, host.Grid.getSelectedRow());
			string output = Helpers.ConsoleOutput(() => host.handleDataRowDoubleClicked(5));
			Assert.Contains("row 5: | " + Cell(5, "active") + " | " + Cell(5, "qty") + " | " + Cell(5, "name"), output);
		}
	}
}
