/*
 * Tests the data description editor by driving its modal dialog from code and checking the XML it
 * returns; the last test also reads the model XML directly. Show first calls Drive, which starts a
 * background thread that waits for each named form to be on top and posts that step onto the
 * form's own thread, and then blocks in show until the dialog closes. A step that throws stores
 * its exception in the shared failure field and closes its form, and Show rethrows it afterwards.
 * Export trims the returned text so the tests can query it with XPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using de.talviza.gui.dataSpecifier;
using Example;
using Xunit;

namespace Tests
{
	// D1, D3: the data description editor opened through DataDescriptionEditorAccess.show and driven in code.
	public class SpecTest
	{
		/// <summary>
		/// Read once for the type from model.xml beside the application and passed unchanged to
		/// every show call.
		/// </summary>
		private static readonly string ModelXml = File.ReadAllText(Path.Combine(ControlHost.ApplicationPath, "model.xml"));
		/// <summary>
		/// Set on the dialog's thread by a failing step and read on the test thread once show has
		/// returned.
		/// </summary>
		private Exception failure;

		/// <summary>
		/// Looks through the controls Helpers.All yields for the form; First throws if no control
		/// has the name, and the cast throws if it has another type.
		/// </summary>
		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)Helpers.All(form).First(c => c.Name == name);
		}

		private static TreeNode ModelNode(Form form, string className)
		{
			// Class nodes are the children of the model tree's first root node and are matched by
			// their shown text, such as "Person".
			return Find<TreeView>(form, "modelTree").Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == className);
		}

		/// <summary>
		/// Runs each step, on the dialog's thread, once the form it names is the top open form; a
		/// failing step closes that form.
		/// </summary>
		private void Drive(params (string form, Action<Form> act)[] steps)
		{
			// A separate thread is needed because show blocks the test thread until the dialog
			// closes; IsBackground keeps a stuck thread from holding the process open.
			new Thread(() => {
				foreach (var step in steps) {
					Form form = null;
					// Polls every 100 ms, up to 200 times, so a form has about 20 seconds to come
					// on top.
					for (int i = 0; i < 200 && form == null; i++) {
						Thread.Sleep(100);
						// The last visible open form counts as the top one; a step named ""
						// matches a form whose Name is empty.
						Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
						form = top != null && top.Name == step.form ? top : null;
					}
					// Controls may only be touched on the thread that owns the form, so the step
					// is posted there and this thread goes on without waiting for it.
					form.BeginInvoke((Action)(() => {
						// Closing the form on failure ends the modal show call, so the test fails
						// instead of waiting on a dialog nobody will close.
						try { step.act(form); }
						catch (Exception ex) { failure = ex; form.Close(); }
					}));
					// Gives the posted step time to run and any dialog it opens time to appear;
					// otherwise the editor could still be on top and the next editor step would
					// run too early.
					Thread.Sleep(300);
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Pairs a step with the editor form's Name, so Drive runs it only while the editor itself
		/// is on top.
		/// </summary>
		private static (string, Action<Form>) Editor(Action<Form> act)
		{
			return ("DataDescriptionEditor", act);
		}

		/// <summary>
		/// Returns show's result and its XML through xml; the specs output is dropped and the three
		/// other optional arguments are null.
		/// </summary>
		private bool Show(string root, string file, Language language, out string xml, params (string, Action<Form>)[] steps)
		{
			string specs;
			// Must come before show, which does not return until the steps have closed the dialog.
			Drive(steps);
			bool ok = new DataDescriptionEditorAccess().show(ModelXml, root, file, language, null, null, null, out xml, out specs);
			// The step's exception becomes the inner exception, so the original assertion or
			// lookup error stays visible.
			if (failure != null)
				throw new Exception("the step failed", failure);
			return ok;
		}

		/// <summary>
		/// Adds an extent for the named class: the class is selected in the model tree, the
		/// description root is selected, and the first context menu entry is clicked.
		/// </summary>
		private static void AddExtent(Form editor, string className)
		{
			Find<TreeView>(editor, "modelTree").SelectedNode = ModelNode(editor, className);
			TreeView descriptions = Find<TreeView>(editor, "descriptionTree");
			descriptions.SelectedNode = descriptions.Nodes[0];
			descriptions.ContextMenu.MenuItems[0].PerformClick();
		}

		[Fact]
		public void AddedExtentIsExportedAndCancelGivesNothing()
		{
			DataDescriptionEditorAccess access = new DataDescriptionEditorAccess();
			string xml, specs;
			Drive(Editor(editor => {
				AddExtent(editor, "Company");
				Find<Button>(editor, "btnOk").PerformClick();
			}));
			// Calls show directly so the same access object is used for both runs; failure is
			// checked once at the end.
			Assert.True(access.show(ModelXml, "export", null, Language.uk, null, null, null, out xml, out specs));
			XmlDocument doc = Export(xml);
			Assert.Equal("export", doc.DocumentElement.GetAttribute("rootTag"));
			// Only the class was added, yet its attribute city is in the export, so an extent
			// without chosen attributes exports the class's attributes.
			Assert.NotNull(doc.SelectSingleNode("/XmlDescription/ExtentDescription[@className='Company']/Attribute[@name='city']"));

			// The same access again, left through the form's cancel button (Escape).
			Drive(Editor(editor => editor.CancelButton.PerformClick()));
			// Leaving through the cancel button makes show return false and leaves xml empty.
			Assert.False(access.show(ModelXml, "export", null, Language.uk, null, null, null, out xml, out specs));
			Assert.Equal("", xml);
			Assert.Null(failure);
		}

		[Fact]
		public void SavedDescriptionLoadsAndExportsTheSame()
		{
			string first, again, reloaded;
			Assert.True(Show("export", null, Language.de, out first, Editor(editor => {
				AddExtent(editor, "Person");
				Find<Button>(editor, "btnOk").PerformClick();
			})));
			// The description is written as UTF-16 text, so loading through show must read that
			// encoding.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, first, Encoding.Unicode);

			// Loaded through show's descriptionFile argument, saved with Save to the same file.
			Assert.True(Show("", file, Language.de, out again, Editor(editor => {
				Find<Button>(editor, "buttonSaveDesc").PerformClick();
				Find<Button>(editor, "btnOk").PerformClick();
			})));
			Assert.Equal(first, again);
			// After Save has rewritten the file, its declaration no longer names utf-16.
			Assert.DoesNotContain("encoding=\"utf-16\"", File.ReadAllText(file));

			// Reloading with another language gives the same XML, so the chosen language does not
			// change the export.
			Assert.True(Show("", file, Language.uk, out reloaded, Editor(editor => Find<Button>(editor, "btnOk").PerformClick())));
			Assert.Equal(first, reloaded);
			File.Delete(file);
		}

		[Fact]
		public void AddIsOfferedOnlyWhereTheDescriptionTakesTheElement()
		{
			string xml;
			Show("export", null, Language.de, out xml, Editor(editor => {
				TreeView model = Find<TreeView>(editor, "modelTree");
				TreeView descriptions = Find<TreeView>(editor, "descriptionTree");
				// The first toolbar button is the add button whose Enabled state is checked below.
				ToolBarButton add = Find<ToolBar>(editor, "toolBar1").Buttons[0];
				TreeNode person = ModelNode(editor, "Person");
				TreeNode attribute = person.Nodes.Cast<TreeNode>().First(n => n.Text == "[Attributes]").Nodes[0];

				// With the description root selected, an attribute cannot be added but a class
				// can.
				descriptions.SelectedNode = descriptions.Nodes[0];
				model.SelectedNode = attribute;
				Assert.False(add.Enabled);
				model.SelectedNode = person;
				Assert.True(add.Enabled);
				descriptions.ContextMenu.MenuItems[0].PerformClick();

				// With the new extent selected, the rule turns around: a class is refused and an
				// attribute accepted.
				descriptions.SelectedNode = descriptions.Nodes[0].Nodes[0];
				Assert.False(add.Enabled);
				model.SelectedNode = attribute;
				Assert.True(add.Enabled);
				Find<Button>(editor, "btnCancel").PerformClick();
			}));
		}

		/// <summary>
		/// The model node is selected before the description node, and the menu entry is picked by
		/// position; in these tests 0 adds, 2 opens the selected description's properties, 3
		/// deletes, and 1 opens an object or relation dialog depending on the model selection.
		/// </summary>
		private static void SelectAndChoose(Form editor, TreeNode modelNode, TreeNode descriptionNode, int menuEntry)
		{
			Find<TreeView>(editor, "modelTree").SelectedNode = modelNode;
			Find<TreeView>(editor, "descriptionTree").SelectedNode = descriptionNode;
			Find<TreeView>(editor, "descriptionTree").ContextMenu.MenuItems[menuEntry].PerformClick();
		}

		private static void Confirm(Form dialog, string textBox, string text)
		{
			Find<TextBox>(dialog, textBox).Text = text;
			Find<Button>(dialog, "btnOk").PerformClick();
		}

		[Fact]
		public void PropertyDialogsChangeTheExport()
		{
			string xml;
			// Captured by the first step so later steps, which run as separate lambdas, can reach
			// the same tree.
			TreeView descriptions = null;
			Assert.True(Show("export", null, Language.uk, out xml,
				Editor(editor => {
					descriptions = Find<TreeView>(editor, "descriptionTree");
					AddExtent(editor, "Person");
					// Entry 2 on the root opens the model properties form, which the next step
					// fills in.
					SelectAndChoose(editor, ModelNode(editor, "Person"), descriptions.Nodes[0], 2);
				}),
				("ModelDescriptionPropsForm", dialog => {
					Assert.Equal("Model properties", dialog.Text);
					Confirm(dialog, "tbRootTag", "people");
				}),
				Editor(editor => SelectAndChoose(editor, ModelNode(editor, "Person"), descriptions.Nodes[0].Nodes[0], 2)),
				("ExtentDescriptionPropsForm", dialog => Confirm(dialog, "tbSortExpr", "-age")),
				Editor(editor => SelectAndChoose(editor, ModelNode(editor, "Person").Nodes[0], descriptions.Nodes[0], 1)),
				("ObjectDescriptionPropsForm", dialog => Confirm(dialog, "tbObjectId", "anna")),
				Editor(editor => SelectAndChoose(editor,
					ModelNode(editor, "Person").Nodes.Cast<TreeNode>().First(n => n.Text == "employer"), descriptions.Nodes[0].Nodes[0], 1)),
				("RelationDescriptionPropsForm", dialog => Confirm(dialog, "tbFilterExpr", "city = 'Bremen'")),
				Editor(editor => Find<Button>(editor, "btnOk").PerformClick())));

			XmlDocument doc = Export(xml);
			Assert.Equal("people", doc.DocumentElement.GetAttribute("rootTag"));
			Assert.NotNull(doc.SelectSingleNode("/XmlDescription/ExtentDescription[@className='Person' and @sort='-age']"));
			Assert.NotNull(doc.SelectSingleNode("/XmlDescription/ObjectDescription[@className='Person' and @oid='anna']"));
			Assert.NotNull(doc.SelectSingleNode("//ExtentDescription/RelationDescription[@relName='employer' and @filter=\"city = 'Bremen'\"]"));
		}

		private static TreeNode Child(TreeNode node, string text)
		{
			return node.Nodes.Cast<TreeNode>().First(n => n.Text == text);
		}

		/// <summary>
		/// Drops any text before the root element, such as a declaration; if "&lt;XmlDescription"
		/// is absent, IndexOf gives -1 and Substring throws.
		/// </summary>
		private static XmlDocument Export(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml.Substring(xml.IndexOf("<XmlDescription")));
			return doc;
		}

		[Fact]
		public void AllAttributesReplaceExplicitOnesInTheTreeAndTheExport()
		{
			string xml, reloaded;
			Assert.True(Show("export", null, Language.de, out xml, Editor(editor => {
				TreeView descriptions = Find<TreeView>(editor, "descriptionTree");
				TreeNode person = ModelNode(editor, "Person"), attributes = Child(person, "[Attributes]"), employer = Child(person, "employer");
				AddExtent(editor, "Person");
				TreeNode extent = descriptions.Nodes[0].Nodes[0];
				// Adding salary first and then the whole [Attributes] node makes the extent list
				// all attributes in model order instead of salary alone.
				SelectAndChoose(editor, Child(attributes, "salary"), extent, 0);
				SelectAndChoose(editor, attributes, extent, 0);

				// A relation description takes the related class's attributes from the relation's own [Attributes] node.
				SelectAndChoose(editor, employer, extent, 0);
				// The relation description was added last, so it is the extent's last child.
				TreeNode relation = extent.LastNode;
				SelectAndChoose(editor, Child(employer.Nodes[0], "city"), relation, 0);
				Find<TreeView>(editor, "modelTree").SelectedNode = employer.Nodes[0];
				// With the relation selected, the relation's own [Attributes] node can be added,
				// which again replaces city by all attributes.
				Assert.True(Find<ToolBar>(editor, "toolBar1").Buttons[0].Enabled);
				descriptions.ContextMenu.MenuItems[0].PerformClick();
				Find<Button>(editor, "btnOk").PerformClick();
			})));
			// The extent's three attributes come first, then the related class's two from the
			// relation.
			Assert.Equal(new[] { "name", "age", "salary", "name", "city" },
				Export(xml).SelectNodes("//Attribute/@name").Cast<XmlNode>().Select(a => a.Value));

			// Reloaded, the relation shows one "Attributes [all]"; an added attribute replaces it in the tree and the export.
			string file = Path.GetTempFileName();
			File.WriteAllText(file, xml, Encoding.Unicode);
			Assert.True(Show("", file, Language.uk, out reloaded, Editor(editor => {
				TreeNode relation = Find<TreeView>(editor, "descriptionTree").Nodes[0].Nodes[0].LastNode;
				Assert.Equal(new[] { "Attributes [all]" }, relation.Nodes.Cast<TreeNode>().Select(n => n.Text));
				TreeNode employer = Child(ModelNode(editor, "Person"), "employer");
				Find<TreeView>(editor, "modelTree").SelectedNode = employer;
				SelectAndChoose(editor, Child(employer.Nodes[0], "name"), relation, 0);
				// The explicit attribute replaces the "all" node instead of being listed next to
				// it.
				Assert.Equal(new[] { "Attribute [name]" }, relation.Nodes.Cast<TreeNode>().Select(n => n.Text));
				Find<Button>(editor, "btnOk").PerformClick();
			})));
			File.Delete(file);
			Assert.Equal(new[] { "name" }, Export(reloaded).SelectNodes("//RelationDescription/Attribute/@name").Cast<XmlNode>().Select(a => a.Value));
		}

		/// <summary>
		/// Adding age to an owner that shows "all" leaves only age, and deleting it with entry 3
		/// brings back "Attributes [all]".
		/// </summary>
		private static void AddAndDeleteAge(Form editor, TreeNode owner)
		{
			SelectAndChoose(editor, Child(Child(ModelNode(editor, "Person"), "[Attributes]"), "age"), owner, 0);
			Assert.Equal(new[] { "Attribute [age]" }, owner.Nodes.Cast<TreeNode>().Select(n => n.Text));
			SelectAndChoose(editor, ModelNode(editor, "Person"), owner.Nodes[0], 3);
			Assert.Equal(new[] { "Attributes [all]" }, owner.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void DeletingTheLastAttributeExportsAllAgain()
		{
			string xml;
			TreeView descriptions = null;
			Assert.True(Show("export", null, Language.uk, out xml,
				Editor(editor => {
					descriptions = Find<TreeView>(editor, "descriptionTree");
					AddExtent(editor, "Person");
					AddAndDeleteAge(editor, descriptions.Nodes[0].Nodes[0]);
					SelectAndChoose(editor, ModelNode(editor, "Person").Nodes[0], descriptions.Nodes[0], 1);
				}),
				("ObjectDescriptionPropsForm", dialog => Confirm(dialog, "tbObjectId", "anna")),
				Editor(editor => {
					// The object description was added after the extent, so it is the root's
					// second child.
					AddAndDeleteAge(editor, descriptions.Nodes[0].Nodes[1]);
					Find<Button>(editor, "btnOk").PerformClick();
				})));
			XmlDocument doc = Export(xml);
			foreach (string owner in new[] { "ExtentDescription", "ObjectDescription" })
				Assert.Equal(new[] { "name", "age", "salary" },
					doc.SelectNodes("/XmlDescription/" + owner + "/Attribute/@name").Cast<XmlNode>().Select(a => a.Value));
		}

		[Fact]
		public void RefusedObjectIdLeavesTheEarlierOne()
		{
			string xml;
			TreeView descriptions = null;
			// The second object id is refused: the message box step closes the box, the properties
			// form stays open and is cancelled, so the first id stays in the export.
			Assert.True(Show("export", null, Language.uk, out xml,
				Editor(editor => {
					descriptions = Find<TreeView>(editor, "descriptionTree");
					SelectAndChoose(editor, ModelNode(editor, "Person").Nodes[0], descriptions.Nodes[0], 1);
				}),
				("ObjectDescriptionPropsForm", dialog => Confirm(dialog, "tbObjectId", "anna")),
				Editor(editor => SelectAndChoose(editor, ModelNode(editor, "Person").Nodes[0], descriptions.Nodes[0].Nodes[0], 2)),
				("ObjectDescriptionPropsForm", dialog => Confirm(dialog, "tbObjectId", "1bad")),
				("", messageBox => messageBox.Close()),
				("ObjectDescriptionPropsForm", dialog => Find<Button>(dialog, "btnCancel").PerformClick()),
				Editor(editor => Find<Button>(editor, "btnOk").PerformClick())));
			Assert.NotNull(Export(xml).SelectSingleNode("/XmlDescription/ObjectDescription[@className='Person' and @oid='anna']"));
		}

		[Fact]
		public void ModelReadsForwardReferencesAndCardinalities()
		{
			XmlDocument doc = new XmlDocument();
			// Employee names Person as its super class; Same checks that the reference resolves to
			// the one Person object.
			doc.Load(new XmlValidatingReader(new XmlTextReader(new StringReader(ModelXml))));
			JModel model = JModel.createJModelFromXml(doc.DocumentElement);

			JClass person = model.getJClass("example.Person");
			Assert.Same(person, model.getJClass("example.Employee").SuperClass);
			Assert.Equal(JRelation.CardinalityT.ZeroOrOne, person.getJRelation("employer", "Company").Cardinality);
			JClass company = model.getJClass("example.Company");
			Assert.Equal(JRelation.CardinalityT.ZeroToMany, company.getJRelation("employees", "Person").Cardinality);
			Assert.Equal(JRelation.CardinalityT.OneToMany, company.getJRelation("departments", "Department").Cardinality);
			Assert.Equal(JRelation.CardinalityT.One, model.getJClass("example.Department").getJRelation("company", "Company").Cardinality);

			// The class is looked up by its id "a" and the relation by its name and the related
			// class name "A"; the cardinality text "2..3" is not one of the recognised forms, so
			// it gives Unspecified.
			doc.LoadXml("<Model name='m'><Class id='a' name='A'><Relation name='r' relClass='a' cardinality='2..3' /></Class></Model>");
			Assert.Equal(JRelation.CardinalityT.Unspecified,
				JModel.createJModelFromXml(doc.DocumentElement).getJClass("a").getJRelation("r", "A").Cardinality);
		}
	}
}
