/*
 * Tests the example's PersonControl inside its JanusDotNetControlContainer. The constructor builds
 * the model with Model.Create and asks ControlHost for the container, and xUnit builds a new
 * instance for each test, so no test sees another's edits. Tests either read the control's typed
 * properties after the first update, or edit the control and then check the XML that
 * getControlDataAsXml writes. The XML is queried with XPath: top-level object elements hold
 * attribute children, and relation elements hold the related objects with an optional action.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AppServer;
using de.talviza;
using de.talviza.gui.control;
using Example;
using UserCode;
using Xunit;

namespace Tests
{
	// C1, C2, C4: the control container hosting the example's user control, as the host joins them.
	public class ControlTest
	{
		private readonly JanusDotNetControlContainer container;
		private readonly PersonControl control;

		public ControlTest()
		{
			ClientInfoImpl client;
			Server server = Model.Create(out client);
			container = new ControlHost(server, client).CreateContainer();
			// The control is the container's first child. The cast throws if it is anything else,
			// so a wrong layout fails every test here in the constructor.
			control = (PersonControl)container.Controls[0];
		}

		/// <summary>
		/// Reads the container's state at the moment of the call, so a test sees each change it
		/// made before calling.
		/// </summary>
		private XmlDocument ControlData()
		{
			string xml;
			container.getControlDataAsXml(out xml);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		private static string Value(XmlDocument doc, string attribute)
		{
			// SelectSingleNode gives null when no attribute of that name exists under a top-level
			// object, so InnerText then throws and fails the test instead of returning a value.
			return doc.SelectSingleNode("/data/object/attribute[@name='" + attribute + "']").InnerText;
		}

		[Fact]
		public void UpdateFillsMappedObjects()
		{
			Assert.Equal("Anna", control.PersonName);
			Assert.Equal(41, control.Age);
			Assert.Equal(5000.5, control.Salary);
			Assert.True(control.Active);
			Assert.Equal(new DateTime(2019, 4, 1), control.Since.DateTime);
			// The expected text has no zero padding, so 8:30:00 reads as "8:30:0".
			Assert.Equal("8:30:0", control.Start.ToString());
			Assert.Equal(new DateTime(2024, 3, 5, 9, 7, 0), control.LastModified);
			Assert.Equal("USD", control.Budget.CurrencyName);
			// The ids are sorted before they are compared, so the test does not depend on the
			// order in which the relation yields the projects.
			Assert.Equal(new[] { "3:4", "3:5" }, control.Projects.Cast<ProjectMapping>().Select(p => p.ObjectId).OrderBy(id => id));
			Assert.Equal("1:1", control.ObjectId);
			Assert.Equal("Anna", control.Controls.OfType<TextBox>().First().Text);
		}

		[Fact]
		public void UnchangedValuesConvertBackAsGiven()
		{
			XmlDocument doc = ControlData();
			Assert.Equal("true", Value(doc, "active"));
			Assert.Equal("5000.5", Value(doc, "salary"));
			Assert.Equal("2019-4-1", Value(doc, "since"));
			Assert.Equal("8:30:0", Value(doc, "start"));
			Assert.Equal("5.3.2024 9:7:0", Value(doc, "modified"));
			Assert.Equal("1234.5 USD", Value(doc, "budget"));
			// The element for project 3:5's hours must exist, or InnerText would throw, and it
			// must be empty, so an unset value is still written.
			Assert.Equal("", doc.SelectSingleNode("//object[@oid='3:5']/attribute[@name='hours']").InnerText);

			// A property of one derived type resolves whatever the other derived types are, and an
			// item that selects an attribute writes its value back there.
			AttributeMapping.MappingItem item = new AttributeMapping.MappingItem("@title", "Title", "title", false);
			item.setPropertyInfo(typeof(MappingObjectAdapter), new[] { typeof(ProjectMapping), typeof(OtherMapping) });
			XmlDocument node = new XmlDocument();
			node.LoadXml("<object title='Alpha'/>");
			ProjectMapping project = new ProjectMapping();
			item.setPropertyValue(project, node.DocumentElement);
			Assert.Equal("Alpha", project.Title);
			project.Title = "Beta";
			item.setNodeValue(project, node.DocumentElement);
			Assert.Equal("Beta", node.DocumentElement.GetAttribute("title"));
		}

		/// <summary>
		/// Adds no Title property. It is passed beside ProjectMapping so that the lookup must cope
		/// with a derived type that lacks the property.
		/// </summary>
		private class OtherMapping : MappingObjectAdapter
		{
		}

		[Fact]
		public void ControlDataHoldsChangesAndDeltas()
		{
			control.Controls.OfType<TextBox>().First().Text = "Anne";
			control.Controls.OfType<CheckBox>().First().Checked = false;
			ProjectMapping created = (ProjectMapping)control.createNewObject(control, "projects");
			created.Title = "Gamma";
			ProjectMapping alpha = control.Projects.Cast<ProjectMapping>().First(p => p.ObjectId == "3:4");
			ProjectMapping beta = control.Projects.Cast<ProjectMapping>().First(p => p.ObjectId == "3:5");
			// Deleting and disconnecting the committed projects both succeed. Deleting the object
			// made in this test returns false.
			Assert.True(control.deleteObject(alpha));
			Assert.True(control.disconnectObject(control, beta, "projects"));
			Assert.False(control.deleteObject(created));

			XmlDocument doc = ControlData();
			Assert.Equal("Anne", Value(doc, "name"));
			Assert.Equal("false", Value(doc, "active"));
			// Created objects are looked up by __MappingId, which is "M_" followed by their
			// ObjectId.
			Assert.Null(doc.SelectSingleNode("//object[@__MappingId='M_" + created.ObjectId + "']"));
			Assert.NotNull(doc.SelectSingleNode("/data/object[@action='delete' and @oid='3:4' and @class='Project']"));
			// The disconnected project appears only under a relation marked disconnect. The
			// assertion below checks that no plain relation element also lists it.
			Assert.NotNull(doc.SelectSingleNode("/data/object/relation[@role='projects' and @action='disconnect']/object[@oid='3:5']"));
			Assert.Null(doc.SelectSingleNode("/data/object/relation[not(@action)]/object[@oid='3:5']"));

			// A delayed refresh redraws on the control's own thread.
			Assert.NotEqual(IntPtr.Zero, container.Handle);
			int redrawThread = 0;
			container.Invalidated += (sender, e) => redrawThread = Thread.CurrentThread.ManagedThreadId;
			container.refresh(10);
			// Pumps the test thread's message queue for up to about one second, 100 waits of 10
			// ms, and stops as soon as Invalidated has fired.
			for (int i = 0; i < 100 && redrawThread == 0; i++) {
				Thread.Sleep(10);
				Application.DoEvents();
			}
			// A zero here would mean that Invalidated never fired within the wait.
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, redrawThread);
		}

		[Fact]
		public void CreatedObjectIsWrittenWithItsValues()
		{
			ProjectMapping created = (ProjectMapping)control.createNewObject(control, "projects");
			created.Title = "Gamma";
			// A new object's id starts with "NEW_" until it is stored.
			Assert.StartsWith("NEW_", created.ObjectId);
			XmlNode node = ControlData().SelectSingleNode("/data/object/relation[@role='projects']/object[@__MappingId='M_" + created.ObjectId + "']");
			Assert.Equal("Project", node.Attributes["class"].Value);
			Assert.Equal("Gamma", node.SelectSingleNode("attribute[@name='title']").InnerText);
			Assert.Null(control.createNewObject(control, "noSuchRole"));
		}

		[Fact]
		public void PerformanceCounterMeasuresElapsedTime()
		{
			PerformanceCounter counter = new PerformanceCounter();
			counter.start();
			Thread.Sleep(30);
			double first = counter.getElapsed_ms();
			// A 30 ms sleep must show at least 25 ms; 5000 is the upper bound.
			Assert.InRange(first, 25, 5000);
			Assert.True(counter.getElapsedTicks() >= 0);
		}
	}
}
