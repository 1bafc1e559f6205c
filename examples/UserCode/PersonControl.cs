/*
 * Shows a person in a WinForms control. setControlData copies the mapped properties into text
 * boxes, a check box and the project list. getControlData parses the boxes back, where empty text
 * gives each type's empty marker and text that fails to parse keeps the old value. Buttons, the
 * context menu and drag and drop hand project creation, deletion, linking, disconnecting and
 * events to the JanusDotNetControl base calls. After those changes ProjectList is rebuilt from
 * Projects.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using de.talviza;
using de.talviza.gui.control;

namespace UserCode
{
	/// <summary>A project in the person's relation "projects", mapped from the host's data XML.</summary>
	public class ProjectMapping : MappingObjectAdapter
	{
		public string Title { get; set; }
		/// <summary>
		/// int.MinValue stands for no hours.
		/// </summary>
		public int Hours { get; set; }

		public override string ToString()
		{
			// A project titled Docs with no hours shows as "Docs (- h)" followed by its object id.
			return Title + " (" + (Hours == int.MinValue ? "-" : Hours.ToString()) + " h) " + ObjectId;
		}
	}

	/// <summary>
	/// The application's user control: shows a person's attributes and projects, and gives the
	/// edits back through its mapped properties.
	/// </summary>
	public class PersonControl : JanusDotNetControl
	{
		/// <summary>
		/// Used both to show and to parse LastModified, so a shown value parses back to the same
		/// second; components have no leading zeros.
		/// </summary>
		private const string DATE_TIME_FORMAT = "d.M.yyyy H:m:s";
		private readonly TextBox nameBox = new TextBox(), ageBox = new TextBox(), salaryBox = new TextBox(),
			sinceBox = new TextBox(), startBox = new TextBox(), modifiedBox = new TextBox(), budgetBox = new TextBox();
		private readonly CheckBox activeBox = new CheckBox { Text = "active" };
		/// <summary>
		/// Filled only from Projects by ShowProjects; the Delete and Disconnect buttons act on its
		/// selected item.
		/// </summary>
		public readonly ListBox ProjectList = new ListBox();

		public string PersonName { get; set; }
		public int Age { get; set; }
		public double Salary { get; set; }
		public bool Active { get; set; }
		public Date Since { get; set; }
		public Time Start { get; set; }
		public DateTime LastModified { get; set; }
		public Currency Budget { get; set; }
		/// <summary>
		/// Selected casts items to ProjectMapping, so entries of any other type can be shown but
		/// never deleted or disconnected.
		/// </summary>
		public ArrayList Projects { get; } = new ArrayList();

		public PersonControl()
		{
			string[] labels = { "Name", "Age", "Salary", "Since", "Start", "Modified", "Budget" };
			TextBox[] boxes = { nameBox, ageBox, salaryBox, sinceBox, startBox, modifiedBox, budgetBox };
			// Rows are 26 px apart, so the seven boxes end at y 164 and the check box sits on the
			// next row at 192.
			for (int i = 0; i < boxes.Length; i++) {
				Controls.Add(new Label { Text = labels[i], Bounds = new Rectangle(8, 8 + i * 26, 70, 22) });
				boxes[i].Bounds = new Rectangle(80, 8 + i * 26, 160, 22);
				Controls.Add(boxes[i]);
			}
			activeBox.Bounds = new Rectangle(80, 192, 160, 22);
			ProjectList.Bounds = new Rectangle(260, 8, 220, 120);
			// Only the check box reports a change; edits in the text boxes are not signalled here.
			activeBox.Click += (s, e) => setModified();
			Controls.Add(activeBox);
			Controls.Add(ProjectList);
			// The buttons stack at x 260 under the list, which ends at y 128, 26 px apart.
			AddButton("New project", 134, (s, e) => createNewObject(this, "projects"));
			// A project leaves Projects only when deleteObject succeeds; the list is redrawn in
			// either case.
			AddButton("Delete", 160, (s, e) => { if (Selected != null && deleteObject(Selected)) Projects.Remove(Selected); ShowProjects(); });
			// Unlike Delete, this does not remove the project from Projects, so the redraw still
			// shows it.
			AddButton("Disconnect", 186, (s, e) => { if (Selected != null) disconnectObject(this, Selected, "projects"); ShowProjects(); });
			AddButton("Raise event", 212, (s, e) => raiseEvent("personEvent", this));
			AddButton("Apply", 238, (s, e) => apply());
			ContextMenu = new ContextMenu();
			// The items are cleared and rebuilt at each popup so they belong to the current
			// ObjectId.
			ContextMenu.Popup += (s, e) => { ContextMenu.MenuItems.Clear(); addJanusContextMenuItems(ObjectId, ContextMenu); };
			// Only objects created under this control, as by "New project", trigger a redraw.
			MappingObjectCreated += (s, e) => { if (e.ParentObject == this) ShowProjects(); };
		}

		private ProjectMapping Selected
		{
			get { return ProjectList.SelectedItem as ProjectMapping; }
		}

		private void AddButton(string text, int y, EventHandler click)
		{
			Button button = new Button { Text = text, Bounds = new Rectangle(260, y, 110, 24) };
			button.Click += click;
			Controls.Add(button);
		}

		public override void setControlData()
		{
			nameBox.Text = PersonName;
			// int.MinValue and NaN are the empty markers and show as empty text, matching what
			// getControlData gives back for empty text.
			ageBox.Text = Age == int.MinValue ? "" : Age.ToString();
			// The invariant culture keeps a dot as the decimal separator whatever the locale, as
			// in the parse below.
			salaryBox.Text = double.IsNaN(Salary) ? "" : Salary.ToString(CultureInfo.InvariantCulture);
			activeBox.Checked = Active;
			sinceBox.Text = Since.Valid ? Since.ToString() : "";
			startBox.Text = Start.Valid ? Start.ToString() : "";
			// A default DateTime has zero ticks and shows as empty.
			modifiedBox.Text = LastModified.Ticks > 0 ? LastModified.ToString(DATE_TIME_FORMAT) : "";
			budgetBox.Text = Budget.ToString();
			ShowProjects();
		}

		private void ShowProjects()
		{
			ProjectList.Items.Clear();
			foreach (object project in Projects)
				ProjectList.Items.Add(project);
		}

		public override void getControlData()
		{
			PersonName = nameBox.Text;
			// Empty text gives int.MinValue; "abc" or a value beyond int range keeps the previous
			// Age.
			Age = Parse(ageBox.Text, int.MinValue, Age, int.Parse);
			Salary = Parse(salaryBox.Text, double.NaN, Salary, s => double.Parse(s, CultureInfo.InvariantCulture));
			Active = activeBox.Checked;
			// For Since, Start and LastModified the empty value is the current one, so clearing
			// the box does not clear the property.
			Since = Parse(sinceBox.Text, Since, Since, Date.parse);
			Start = Parse(startBox.Text, Start, Start, Time.parse);
			LastModified = Parse(modifiedBox.Text, LastModified, LastModified, s => DateTime.ParseExact(s, DATE_TIME_FORMAT, null));
			// Empty text gives Currency.NaN.
			Budget = Parse(budgetBox.Text, Currency.NaN, Budget, Currency.parse);
		}

		/// <summary>Empty text gives <paramref name="empty"/>; text that does not parse keeps the previous value.</summary>
		private static T Parse<T>(string text, T empty, T previous, Func<string, T> parse)
		{
			// Only the exact empty string counts; whitespace goes to the parser.
			if (text == "")
				return empty;
			try
			{
				// Only FormatException and OverflowException are caught; any other exception from
				// the parser propagates.
				return parse(text);
			}
			catch (Exception e) when (e is FormatException || e is OverflowException)
			{
				return previous;
			}
		}

		public override bool notifyControl(string notification)
		{
			Console.WriteLine("PersonControl.notifyControl: " + notification);
			// Logs the notification and reports it as handled.
			return true;
		}

		public override void changeReferenceObject(object refObject)
		{
			Console.WriteLine("PersonControl.changeReferenceObject: " + ((IMappingObject)refObject).ObjectId);
		}

		/// <summary>A project dragged over the list can be connected to this person.</summary>
		public override de.talviza.gui.control.DragDropEffects handleDragOver(int x, int y, string className, string objectId,
			out string parentObjectId, out string relationRole)
		{
			// Only the exact class name "Project" can be linked; anything else gives None and
			// empty out values.
			bool project = className == "Project";
			parentObjectId = project ? ObjectId : "";
			relationRole = project ? "projects" : "";
			return project ? de.talviza.gui.control.DragDropEffects.Link : de.talviza.gui.control.DragDropEffects.None;
		}

		public override void handleDragDrop(int x, int y, string className, string objectId)
		{
			// Title and hours are unknown at drop time, so the new entry shows as " (- h)" with
			// its id.
			ProjectMapping project = new ProjectMapping { ObjectId = objectId, Title = "", Hours = int.MinValue };
			// Takes the first child of the first object attribute mapping, so at least one of each
			// must exist.
			project.addAttributeMappingForObject(ObjectAttributeMappings[0].ChildMappings[0]);
			// The result of connectObject is only printed; the list is redrawn whatever it is.
			Console.WriteLine("PersonControl.handleDragDrop: connect " + objectId + " = " + connectObject(this, project, "projects"));
			ShowProjects();
		}
	}
}
