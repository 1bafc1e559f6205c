using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

using log4net;

using System.Configuration.Install;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataGrid {
	/// <summary>
	/// Summary description for JanusDataGrid.
	/// </summary>
	public class JanusDataGrid : DataGrid {

		/*
		MEMBERS
		*/
		private static readonly ILog log = LogManager.GetLogger(typeof(JanusDataGrid));

		private JanusGrid						janusGrid;

		private JanusGrid.EventHandler			eventHandler;

		private bool							vertScrollBarBoxMoving;
		private Timer							timer;
		private Image							imageUpArrow;
		private Image							imageDownArrow;

		public JanusDataGrid(JanusGrid janusGrid, JanusGrid.EventHandler eventHandler)
		{
			log.Debug("L1: JanusDataGrid.JanusDataGrid()");

			timer				= new Timer();
			timer.Tick			+= new EventHandler(handleTimerElapsed);
			// The user must pause a thumb drag for 250 ms before the data is reloaded.
			timer.Interval		= 250; // 0.25 seconds

			// set references
			this.eventHandler	= eventHandler;
			this.janusGrid		= janusGrid;
			
			// register events
			MouseDown			+= new MouseEventHandler(eventHandler.handleDataGridMouseDown);
			VertScrollBar.Scroll	+= new ScrollEventHandler(handleVertScrollBarScrolled);
			VertScrollBar.ValueChanged += new EventHandler(handleVertScrollBarValueChanged);
			HorizScrollBar.Scroll+= new ScrollEventHandler(handleHorizScrollBarScrolled);
			Resize				+= new EventHandler(eventHandler.handleDataGridResized);
			Enter				+= new EventHandler(handleEnter);
			Leave				+= new EventHandler(handleLeave);

			// try getting resources
			Assembly assembly	= Assembly.GetExecutingAssembly();
			try {
				imageUpArrow	= Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.upArrow.gif"));
				imageDownArrow	= Image.FromStream(assembly.GetManifestResourceStream("de.talviza.gui.dataGrid.res.downArrow.gif"));
			}
			catch (Exception) {}
		}

		/*
		METHODS
		*/
		public int getFirstVisibleRow()
		{
			log.Debug("L1: JanusDataGrid.getFirstVisibleRow()");

			if (VertScrollBar != null)
				return VertScrollBar.Value / VertScrollBar.SmallChange;
			else
				return 0;
		}

		public void scrollToRow(int row)
		{
			if (VertScrollBar != null)
			{
				// The caller reloads the data, so the value change asks for no rows of its own.
				VertScrollBar.ValueChanged -= new EventHandler(handleVertScrollBarValueChanged);
				VertScrollBar.Value = row;
				VertScrollBar.ValueChanged += new EventHandler(handleVertScrollBarValueChanged);
				if (janusGrid.DataTable.Rows.Count > 0)
					GridVScrolled(VertScrollBar, new ScrollEventArgs(ScrollEventType.ThumbPosition, row));
			}
		}

		public int getMaxVisibleRowCount()
		{
			log.Debug("L1: JanusDataGrid.getMaxVisibleRowCount()");

			if (VertScrollBar != null)
                return VertScrollBar.LargeChange;
			else
				return (this.ClientSize.Height / PreferredRowHeight) - 1;
		}

		public bool isVertScrollBar(object obj)
		{
			log.Debug("L1: JanusDataGrid.isVertScrollBar()");

			return obj == VertScrollBar;
		}

		// Mono's DataGrid flags a running edit here; .NET's DataGrid has no such field.
		private static readonly FieldInfo monoIsEditing = typeof(DataGrid).GetField("is_editing", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Selects the row of an edit that is starting. Mono's Select ends the current edit first,
		/// which clears its editing flag, so Mono would start the edit anew on each later click or
		/// key; the flag is set again here.
		/// </summary>
		public static void selectEditedRow(DataGrid dataGrid, int rowIndex)
		{
			dataGrid.Select(rowIndex);
			if (monoIsEditing != null)
				monoIsEditing.SetValue(dataGrid, true);
		}

		/// <summary>
		/// Adapts the selection back color of the current row.
		/// </summary>
		/// <param name="rowIndex"></param>
		public void adaptSelectionBackColor(int rowIndex)
		{
			log.Debug("L1: adaptSelectionBackColor(" + rowIndex + ")");

			// set style back color
			if (janusGrid.InvalidRowsIds.Contains(rowIndex))
				TableStyles[0].SelectionBackColor = Color.Red;
			// changed element
			else if (janusGrid.ChangedRowsIds.Contains(rowIndex))
				TableStyles[0].SelectionBackColor = Color.Yellow;
			// regular
			else
				TableStyles[0].SelectionBackColor = Color.LightGreen;

			log.Debug("L1: adaptSelectionBackColor()#: " + TableStyles[0].SelectionBackColor + " " + janusGrid.ChangedRowsIds.Count);
		}

		/*
		EVENTS
		*/
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A click with exactly Ctrl held skips the base handling, which also skips raising
			// MouseDown to subscribers such as eventHandler; Ctrl+Shift still passes through.
			if (ModifierKeys != Keys.Control)
				base.OnMouseDown(e);
		}

		/// <summary>
		/// Mono raises Enter on the grid when the focus moves between its own editing controls, and
		/// its DataGrid then starts the running edit anew, which drops what was typed or toggled.
		/// .NET raises no Enter there, so it is passed on only while no edit runs.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			if (monoIsEditing == null || !(bool)monoIsEditing.GetValue(this))
				base.OnEnter(e);
		}

		protected override void OnPaint(PaintEventArgs evtArgs)
		{
			base.OnPaint(evtArgs);

			// Sort arrows are read from TableStyles[0] only; without a table style there is
			// nothing to draw.
			if (TableStyles.Count == 0)
				return;

			Graphics g = evtArgs.Graphics;

			Size borderSize = SystemInformation.Border3DSize;
			Brush backBrush = SystemBrushes.Control;
			int leftOffset = borderSize.Width + TableStyles[0].RowHeaderWidth;

			int horScrollPos = HScrollPosition;
			int currentOffset = 0;

			// get columns
			JanusGridColumnStyle.SortDirection sortDirection;
			foreach (DataGridColumnStyle style in TableStyles[0].GridColumnStyles)
			{
				// Every column style must be a JanusGridColumnStyle or a JanusGridBoolColumn; any
				// other type yields null here and throws.
				sortDirection = style is JanusGridColumnStyle ? 
					(style as JanusGridColumnStyle).ColumnSortDirection : (style as JanusGridBoolColumn).ColumnSortDirection;

				// no arrows for no sort direction
				Image sortingIcon = null;
				switch (sortDirection)
				{
					case JanusGridColumnStyle.SortDirection.Ascending: sortingIcon = imageUpArrow; break;
					case JanusGridColumnStyle.SortDirection.Descending: sortingIcon = imageDownArrow; break;
				}
			
				if (sortingIcon != null)
				{
					// calculate image and cell position
					int right = style.Width - sortingIcon.Width;

					// this is the column to paint the sort image.
					if (currentOffset >= horScrollPos)
					{
						// Example: border 2 and row header 20 give leftOffset 22; a column at 100,
						// width 80, icon width 8 and scroll 0 put the icon at x = 100 + 22 + 72 -
						// 4 = 190.
						Point imagePoint = new Point(
							currentOffset + leftOffset + right - horScrollPos - 4,
							borderSize.Height + (TableStyles[0].PreferredRowHeight - sortingIcon.Height) / 2 + 2);
						// The filled rectangle covers header text under the icon, starting 4 px
						// left of it and 6 px wider.
						Rectangle cell = new Rectangle(imagePoint.X - 4,
							borderSize.Height + 2,
							sortingIcon.Width + 6, PreferredRowHeight - 4);

						// FillRectangle
						g.FillRectangle(backBrush, cell);
						// DrawImage.
						g.DrawImage(sortingIcon, imagePoint);
					}
				}

				currentOffset += style.Width;
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Prevent losing focus if CurrentCell == null
			if (keyData == Keys.Delete)
				return true;

			return base.ProcessCmdKey(ref msg, keyData);
		}

		private int HScrollPosition
		{
			get
			{
				// Reads the first HScrollBar child; 0 when there is none.
				foreach (Control control in Controls)
				{
					if (control is HScrollBar)
					{
						return ((HScrollBar)control).Value;
					}
				}
				return 0;
			}
		}

		private void handleVertScrollBarScrolled(object sender, ScrollEventArgs e)
		{
			log.Debug("L1: handleVertScrollBarScrolled()");

			// check if thumb track
			if (e.Type == ScrollEventType.ThumbTrack)
			{
				// During a drag only a repaint happens; the data reload waits for ThumbPosition or
				// for the timer.
				vertScrollBarBoxMoving = true;

				// restart the timer upon each valueChanged event, i.e. the user has to
				// pause for thumbTrackInterval milliseconds for the event to fire!
				if (timer.Enabled) timer.Stop();
				timer.Start(); // this triggers the Tick event after the interval
			}
			else if (e.Type == ScrollEventType.ThumbPosition)
			{
				timer.Stop();
				vertScrollBarBoxMoving = false;
			}

			if (!vertScrollBarBoxMoving)
			{
				int firstVisRow = getFirstVisibleRow();
				// Mono's keys can make the partly visible row below the view current; it then
				// counts as visible.
				int visRowCount = getMaxVisibleRowCount();
				if (CurrentRowIndex == firstVisRow + visRowCount)
					visRowCount++;
				// Data is reloaded only when the visible window leaves
				// FirstFilledRow..LastFilledRow, e.g. first row 50 with 20 visible reaches 69,
				// past a filled range ending at 60.
				if (firstVisRow < janusGrid.FirstFilledRow || firstVisRow + visRowCount - 1 > janusGrid.LastFilledRow)
					janusGrid.updateGridData();
				else
				{
					janusGrid.Invalidate();
					janusGrid.Update();
				}
			}
			else
			{
				Invalidate();
				Update();
			}
		}

		/// <summary>
		/// The wheel and the keys move the view by setting the scroll bar's value, which raises no
		/// Scroll event, so the rows now in view are asked for here. While the scroll bar holds the
		/// mouse (arrow, track or thumb drag), its Scroll events do that.
		/// </summary>
		private void handleVertScrollBarValueChanged(object sender, EventArgs e)
		{
			if (!VertScrollBar.Capture)
				handleVertScrollBarScrolled(sender, new ScrollEventArgs(ScrollEventType.EndScroll, VertScrollBar.Value));
		}

		private void handleHorizScrollBarScrolled(object sender, ScrollEventArgs e)
		{
			log.Debug("L1: handleHorizScrollBarScrolled()");

			Invalidate();
			Update();
		}

		private void handleTimerElapsed(object sender, EventArgs e)
		{
			log.Debug("L1: JanusDataGrid.handleTimerElapsed(" + sender + ")");

			// #2003-06-27# manually invoke the vertScrollBarScrolled event which takes
			// care for updating the data!
			// all because the ThumbPosition event is not fired :-(
			VertScrollBar.Scroll -= new ScrollEventHandler(handleVertScrollBarScrolled);

			// mind to unregister!
			this.timer.Stop();
			this.vertScrollBarBoxMoving = false;

			try {
				handleVertScrollBarScrolled(this, new ScrollEventArgs(ScrollEventType.ThumbPosition, VertScrollBar.Value));
			}
			finally {
				VertScrollBar.Scroll += new ScrollEventHandler(handleVertScrollBarScrolled);
			}
		}

		private void handleEnter(object sender, EventArgs e)
		{
		}

		private void handleLeave(object sender, EventArgs e)
		{
			// RowNumber and ColumnNumber are -1 without a current cell; otherwise the pending edit
			// is committed before focus leaves.
			if (CurrentCell.RowNumber >= 0 && CurrentCell.ColumnNumber >= 0)
				EndEdit(TableStyles[0].GridColumnStyles[CurrentCell.ColumnNumber], 
					CurrentCell.RowNumber, false);
		}

	}

	[RunInstaller(true)]
	public class DataGridInstaller : Installer
	{
		public DataGridInstaller()
		{
		}

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install (stateSaver);

			Assembly assembly = this.GetType().Assembly;

			// The counter is kept per assembly version; 1 means first install, so only then is the
			// assembly registered for COM, and -1 means the registry update failed.
			int result = updateGridInstallerReferenceCounter(1, assembly.GetName().Version.ToString());
			if (result == 1) // first use
			{
				// register assembly for COM
				RegistrationServices rs = new RegistrationServices();
				bool failed = (rs.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase) == false);

				if (failed == true) 
					throw new InstallException("Failed to register dataGrid for COM");
			}
			else if (result == -1)
				throw new InstallException("Error during increment of reference counter for DataGrid");
		}

		public override void Uninstall(System.Collections.IDictionary savedState)
		{
			// unregister assembly
			base.Uninstall(savedState);

			Assembly assembly = this.GetType().Assembly;

			int result = updateGridInstallerReferenceCounter(-1, assembly.GetName().Version.ToString());
			// Only the last uninstall (count 0) unregisters from COM; a -1 from the counter is
			// ignored here and leaves the registration in place.
			if (result == 0)
			{
				// unregister assembly from COM
				RegistrationServices rs = new RegistrationServices();
				rs.UnregisterAssembly(assembly);
			}
		}

		private int updateGridInstallerReferenceCounter(int amount, string version) {
			Microsoft.Win32.RegistryKey hklm = null;
			Microsoft.Win32.RegistryKey talviza_key = null;
			Microsoft.Win32.RegistryKey dotnetCOM_key = null;
			Microsoft.Win32.RegistryKey dataGrid_key = null;
			Microsoft.Win32.RegistryKey version_key = null;

			try {
				hklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
				if (hklm == null) return -1;

				// evtl. Key erstellen
				talviza_key = hklm.OpenSubKey("talviza software AG", true);
				if (talviza_key == null)
				{
					talviza_key = hklm.CreateSubKey("talviza software AG");
				}
				if (talviza_key == null) return -1;

				dotnetCOM_key = talviza_key.OpenSubKey("DotnetCOMWrapper", true);
				if (dotnetCOM_key == null)
				{
					dotnetCOM_key = talviza_key.CreateSubKey("DotnetCOMWrapper");
				}
				if (dotnetCOM_key == null) return -1;

				dataGrid_key = dotnetCOM_key.OpenSubKey("DataGrid", true);
				if (dataGrid_key == null)
				{
					dataGrid_key = dotnetCOM_key.CreateSubKey("DataGrid");
				}
				if (dataGrid_key == null) return -1;

				// jetzt die einzelne Versionsnummer des Moduls in der Registry hochzaehlen bzw. anlegen
				version_key = dataGrid_key.OpenSubKey(version, true);
				if (version_key == null)
				{
					version_key = dataGrid_key.CreateSubKey(version);
				}
				if (version_key == null) return -1;

				// eine potentiell schon vorher existent Referenzvariable lesen
				int currentCount = 0;
				object oCount = version_key.GetValue("ReferenceCounter");
				// A missing value or a value that is not an int counts as 0.
				if (oCount != null && oCount is int) {
					currentCount = (int)oCount;
				}

				// jetzt den uebergeben Wert auf die Referenzvariable draufrechnen
				currentCount = currentCount + amount;

				// At zero or below, the version key is removed and each parent key is deleted
				// bottom-up once it is empty; a deleted key is closed at once and its reference cleared,
				// so finally does not close it again.
				if (currentCount > 0) {
					// die neue Referenzvariable speichern
					version_key.SetValue("ReferenceCounter", currentCount);
				}
				else {
					// diese Modul Version wird von keinem anderen Projekt mehr benutzt
					version_key.DeleteValue("ReferenceCounter");
					dataGrid_key.DeleteSubKey(version);
					version_key.Close();
					version_key = null;

					if (dataGrid_key.SubKeyCount == 0) {
						dotnetCOM_key.DeleteSubKey("DataGrid");
						dataGrid_key.Close();
						dataGrid_key = null;
					}

					if (dotnetCOM_key.SubKeyCount == 0) {
						talviza_key.DeleteSubKey("DotnetCOMWrapper");
						dotnetCOM_key.Close();
						dotnetCOM_key = null;
					}

					if (talviza_key.SubKeyCount == 0 && talviza_key.ValueCount == 0) {
						hklm.DeleteSubKey("talviza software AG");
						talviza_key.Close();
						talviza_key = null;
					}
				}

				return currentCount;
			}
			catch (Exception) {
				return -1;
			}
			finally {
				// Keys are closed from the innermost outward, and only those still held.
				if (version_key != null)
					version_key.Close();
				if (dataGrid_key != null)
					dataGrid_key.Close();
				if (dotnetCOM_key != null)
					dotnetCOM_key.Close();
				if (talviza_key != null)
					talviza_key.Close();
				if (hklm != null)
					hklm.Close();
			}
		}

	}
}
