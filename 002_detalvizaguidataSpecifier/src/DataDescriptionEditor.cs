using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;

using System.Xml;
using System.Xml.Schema;

namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Class Description Editor for META-Modell
	/// </summary>

	[System.Runtime.InteropServices.ComVisible(false)]
	public class DataDescriptionEditor : Form
	{
		private JModel model;
		private ModelDescription modelDesc;
		private string modelDescriptionXml;
		private ArrayList openedClasses = new ArrayList();
		private EventHandler eventHandler;
		private TreeNode selectedNodeDescTree;
		private TreeNode selectedNodeModelTree;
		private ResourceManager resourceManager;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ImageList imgListToolbar;
		private System.Windows.Forms.TreeView modelTree;
		private System.Windows.Forms.TreeView descriptionTree;
		private System.Windows.Forms.ImageList imgListModelTree;
		private System.Windows.Forms.ImageList imgListDescTree;
		private Language language;
		private System.Windows.Forms.HelpProvider helpProvider;
		private System.Windows.Forms.ContextMenu descTreeMenu;
		private System.Windows.Forms.MenuItem menuAdd;
		private System.Windows.Forms.MenuItem menuAddWithProps;
		private System.Windows.Forms.MenuItem menuProperties;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton tbBtnAdd;
		private System.Windows.Forms.ToolBarButton tbBtnAddProps;
		private System.Windows.Forms.ToolBarButton tbBtnProps;
		private System.Windows.Forms.ToolBarButton tbBtnDelete;
		private System.Windows.Forms.MenuItem menuDelete;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnLoadDescription;
		private System.Windows.Forms.Label labelDescriptionFile;
		private System.Windows.Forms.Button buttonSaveDesc;
		private System.Windows.Forms.Button buttonSaveDescAs;
		private System.Windows.Forms.Label labelDataToExport;
		private System.Windows.Forms.Label labelModelElemets;
		private System.Windows.Forms.ToolBarButton tbBtnSeparator1;
		private System.Windows.Forms.ToolBarButton tbBtnShowErgnames;
		private System.Windows.Forms.ToolBarButton tbBtnShowHelp;
		private System.Windows.Forms.ToolTip toolTip;

		#region Console Application Test

		[STAThread]
		static void Main()
		{
			XmlDocument document = new XmlDocument();
			XmlTextReader reader = new XmlTextReader("d:/tmp/model.xml");
			XmlValidatingReader validatingReader = new XmlValidatingReader(reader);
			// With a handler attached, validation errors are reported through it and loading goes
			// on; only malformed XML ends up in the catch.
			validatingReader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
			try
			{
				document.Load(validatingReader);
			}
			catch (XmlException xmlE)
			{
				reader.Close();
				MessageBox.Show(xmlE.Message);
				return;
			}
			
			reader.Close();
			JModel model = JModel.createJModelFromXml(document.DocumentElement);
			// The test run starts from an empty description that only carries the model name.
			ModelDescription modelDesc = new ModelDescription(model.Name);

			DataDescriptionEditor ddEditor = new DataDescriptionEditor(model, modelDesc, Language.de, null, null, null);
			Application.Run(ddEditor);
		}
		#endregion Console Application Test

		#region Contructor Methods

		/// <summary>
		/// Konstruktor 1:
		/// </summary>
		/// <param name="model">JSAModell Object</param>
		/// <param name="modelDesc">ModelDescription Object</param>
		/// <param name="language">int: language</param>
		/// <param name="openedClasses">string[]: filenames</param>
		/// <param name="descriptionObjectsToCreate">string[]: objectClass</param>
		/// <param name="descriptionObjectIds">string[]: objectIds</param>
		public DataDescriptionEditor(
			JModel model, 
			ModelDescription modelDesc, 
			Language language, 
			string[] openedClasses, 
			string[] descriptionObjectsToCreate,
			string[] descriptionObjectIds)
		{
			this.model = model;
			this.modelDesc = modelDesc;
			this.language = language;
			if (openedClasses != null)
				this.openedClasses.AddRange(openedClasses);

			init();

			if (descriptionObjectsToCreate != null && descriptionObjectsToCreate.Length > 0)
			{
				createDefaultDescriptionObjects(descriptionObjectsToCreate, descriptionObjectIds);
			}
			// Without a description file there is nothing to save to, so only "Save as" stays
			// available.
			buttonSaveDesc.Enabled = false;
		}

		/// <summary>
		/// Konstruktor 2:
		/// </summary>
		/// <param name="model">A model description object (should contain only the name)</param>
		/// <param name="modelDescFile">The description file</param>
		/// <param name="language">int: language</param>
		/// <param name="openedClasses">string[]: names of the classes</param>
		/// <param name="descriptionObjectsToCreate">string[]: </param>
		/// <param name="descriptionObjectIds">string[]: </param>
		public DataDescriptionEditor(JModel model,
									 string modelDescFile,
									 Language language,
									 string[] openedClasses,
									 string[] descriptionObjectsToCreate,
									 string[] descriptionObjectIds)
		{
			this.model = model;
			this.language = language;
			if (openedClasses != null)
				this.openedClasses.AddRange(openedClasses);

			// The stream is closed by loadModelDescription in its finally block, whether loading
			// succeeds or not.
			Stream fileStream = File.OpenText(modelDescFile).BaseStream;
			// Must run before init: resetDescriptionTree reads modelDesc.RootTag, and in this
			// constructor modelDesc only comes from the file. A failed load has already shown its
			// message box before the exception.
			if (!loadModelDescription(fileStream))
			{
				throw new CreateFromXmlException();
			}

			// init creates the controls, so the description tree can only be filled after it.
			init();

			if (descriptionObjectsToCreate != null && descriptionObjectsToCreate.Length > 0)
			{
				createDefaultDescriptionObjects(descriptionObjectsToCreate, descriptionObjectIds);
			}
			else
			{
				createDescriptionTree();
			}

			// Setting the label connects the editor to the file; ConnectedToDescriptionFile and
			// the Save action depend on it.
			labelDescriptionFile.Text = modelDescFile;
		}

		#endregion Contructor Methods

		#region Properties

		/// <summary>
		/// Returns the created ModelDescription as XML documet
		/// </summary>
		/// <returns>Modelldescription as XML</returns>
		public string ModelDescriptionXml
		{
			// Empty until the OK action has exported the description.
			get { return modelDescriptionXml == null ? "" : modelDescriptionXml; }
		}

		/// <summary>
		/// Liefert ein Array aller BESCHREIBUNGSOBJEKT IDs zurück.
		/// </summary>
		public string[] ObjectNames
		{
			get {
				// Same order as ObjectClasses, so the two arrays match index by index, in the
				// shape of the last two constructor arguments.
				ObjectDescription[] oDescs = modelDesc.getObjectDescriptions();
				string[] names = new string[oDescs.Length];
				for (int i = 0; i < oDescs.Length; i++)
				{
					names[i] = oDescs[i].IdObject;
				}
				return names;
			}
		}

		/// <summary>
		/// Liefert ein Array aller Klassennamen der benutzten OBJEKTBESCHREIBUNGEN zurück.
		/// </summary>
		public string[] ObjectClasses
		{
			get
			{
				ObjectDescription[] oDescs = modelDesc.getObjectDescriptions();
				string[] names = new string[oDescs.Length];
				for (int i = 0; i < oDescs.Length; i++)
				{
					names[i] = oDescs[i].JClass.Name;
				}
				return names;
			}
		}

		/// <summary>
		/// True, if the model description is connected to a description xml file
		/// </summary>
		public bool ConnectedToDescriptionFile
		{
			// The label text doubles as the path of the connected file; an empty label means no
			// file.
			get { return labelDescriptionFile.Text != ""; }
		}

		/// <summary>
		/// Setzt den Pfad der Hilfedatei
		/// </summary>
		public string HelpFile
		{
			set {
				// Hilfe-Button aktivieren
				HelpButton = true;
				tbBtnShowHelp.Enabled = true;

				// HelpProvider erstellen und Hilfe für Controls erstellen
				helpProvider = new HelpProvider();
				// Each control gets its own topic page in this help file. Every call creates a new
				// HelpProvider, replacing the one before.
				helpProvider.HelpNamespace = value;

				helpProvider.SetShowHelp(
					modelTree,	
					true);
				helpProvider.SetHelpKeyword(
					modelTree, 
					"data_specifier2.html");
				helpProvider.SetHelpNavigator(
					modelTree,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					descriptionTree,	
					true);
				helpProvider.SetHelpKeyword(
					descriptionTree, 
					"data_specifier3.html");
				helpProvider.SetHelpNavigator(
					descriptionTree,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					toolBar1,	
					true);
				helpProvider.SetHelpKeyword(
					toolBar1, 
					"data_specifier1.html");
				helpProvider.SetHelpNavigator(
					toolBar1,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					btnOk,	
					true);
				helpProvider.SetHelpKeyword(
					btnOk, 
					"data_specifier7.html");
				helpProvider.SetHelpNavigator(
					btnOk,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					btnCancel,	
					true);
				helpProvider.SetHelpKeyword(
					btnCancel, 
					"data_specifier8.html");
				helpProvider.SetHelpNavigator(
					btnCancel,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					btnLoadDescription,	
					true);
				helpProvider.SetHelpKeyword(
					btnLoadDescription, 
					"data_specifier4.html");
				helpProvider.SetHelpNavigator(
					btnLoadDescription,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					buttonSaveDesc,	
					true);
				helpProvider.SetHelpKeyword(
					buttonSaveDesc, 
					"data_specifier5.html");
				helpProvider.SetHelpNavigator(
					buttonSaveDesc,
					HelpNavigator.Topic);

				helpProvider.SetShowHelp(
					buttonSaveDescAs,	
					true);
				helpProvider.SetHelpKeyword(
					buttonSaveDescAs, 
					"data_specifier6.html");
				helpProvider.SetHelpNavigator(
					buttonSaveDescAs,
					HelpNavigator.Topic);
			}
		}

		#endregion Properties

		#region Private Instance Initialization Functions

		/// <summary>
		/// Initialization
		/// </summary>
		private void init()
		{
			// The handler object must exist before initializeComponentsUser wires events to it.
			// InitializeComponent must also come first, because the designer texts are the
			// resource keys translated there.
			eventHandler = new EventHandler(this);
			InitializeComponent();
			initializeComponentsUser();
			resetModelTree();
			resetDescriptionTree();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DataDescriptionEditor));
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.labelDataToExport = new System.Windows.Forms.Label();
			this.descriptionTree = new System.Windows.Forms.TreeView();
			this.descTreeMenu = new System.Windows.Forms.ContextMenu();
			this.menuAdd = new System.Windows.Forms.MenuItem();
			this.menuAddWithProps = new System.Windows.Forms.MenuItem();
			this.menuProperties = new System.Windows.Forms.MenuItem();
			this.menuDelete = new System.Windows.Forms.MenuItem();
			this.imgListDescTree = new System.Windows.Forms.ImageList(this.components);
			this.labelDescriptionFile = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.labelModelElemets = new System.Windows.Forms.Label();
			this.modelTree = new System.Windows.Forms.TreeView();
			this.imgListModelTree = new System.Windows.Forms.ImageList(this.components);
			this.imgListToolbar = new System.Windows.Forms.ImageList(this.components);
			this.buttonSaveDesc = new System.Windows.Forms.Button();
			this.btnLoadDescription = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbBtnAdd = new System.Windows.Forms.ToolBarButton();
			this.tbBtnAddProps = new System.Windows.Forms.ToolBarButton();
			this.tbBtnProps = new System.Windows.Forms.ToolBarButton();
			this.tbBtnDelete = new System.Windows.Forms.ToolBarButton();
			this.tbBtnSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.tbBtnShowErgnames = new System.Windows.Forms.ToolBarButton();
			this.btnCancel = new System.Windows.Forms.Button();
			this.buttonSaveDescAs = new System.Windows.Forms.Button();
			this.tbBtnShowHelp = new System.Windows.Forms.ToolBarButton();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.splitter1);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Location = new System.Drawing.Point(8, 32);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(632, 240);
			this.panel1.TabIndex = 0;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.labelDataToExport);
			this.panel3.Controls.Add(this.descriptionTree);
			this.panel3.Controls.Add(this.labelDescriptionFile);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(272, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(360, 240);
			this.panel3.TabIndex = 2;
			// 
			// labelDataToExport
			// 
			this.labelDataToExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelDataToExport.Location = new System.Drawing.Point(0, 0);
			this.labelDataToExport.Name = "labelDataToExport";
			this.labelDataToExport.Size = new System.Drawing.Size(352, 23);
			this.labelDataToExport.TabIndex = 2;
			this.labelDataToExport.Text = "LABEL_DATA_TO_EXPORT";
			// 
			// descriptionTree
			// 
			this.descriptionTree.AllowDrop = true;
			this.descriptionTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionTree.ContextMenu = this.descTreeMenu;
			this.descriptionTree.ImageList = this.imgListDescTree;
			this.descriptionTree.Location = new System.Drawing.Point(0, 24);
			this.descriptionTree.Name = "descriptionTree";
			this.descriptionTree.Size = new System.Drawing.Size(352, 184);
			this.descriptionTree.TabIndex = 0;
			// 
			// descTreeMenu
			// 
			this.descTreeMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuAdd,
																						 this.menuAddWithProps,
																						 this.menuProperties,
																						 this.menuDelete});
			// 
			// menuAdd
			// 
			this.menuAdd.DefaultItem = true;
			this.menuAdd.Index = 0;
			this.menuAdd.Text = "CONTEXT_MENU_ENTRY_ADD";
			// 
			// menuAddWithProps
			// 
			this.menuAddWithProps.Index = 1;
			this.menuAddWithProps.Text = "CONTEXT_MENU_ENTRY_ADD_WITH_PROPS";
			// 
			// menuProperties
			// 
			this.menuProperties.Index = 2;
			this.menuProperties.Text = "CONTEXT_MENU_ENTY_PROPS";
			// 
			// menuDelete
			// 
			this.menuDelete.Index = 3;
			this.menuDelete.Text = "CONTEXT_MENU_ENTRY_DELETE";
			// 
			// imgListDescTree
			// 
			this.imgListDescTree.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListDescTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListDescTree.ImageStream")));
			this.imgListDescTree.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// labelDescriptionFile
			// 
			this.labelDescriptionFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelDescriptionFile.Location = new System.Drawing.Point(8, 216);
			this.labelDescriptionFile.Name = "labelDescriptionFile";
			this.labelDescriptionFile.Size = new System.Drawing.Size(344, 23);
			this.labelDescriptionFile.TabIndex = 2;
			this.labelDescriptionFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(256, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(16, 240);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.labelModelElemets);
			this.panel2.Controls.Add(this.modelTree);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(256, 240);
			this.panel2.TabIndex = 0;
			// 
			// labelModelElemets
			// 
			this.labelModelElemets.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelModelElemets.Location = new System.Drawing.Point(0, 0);
			this.labelModelElemets.Name = "labelModelElemets";
			this.labelModelElemets.Size = new System.Drawing.Size(256, 24);
			this.labelModelElemets.TabIndex = 1;
			this.labelModelElemets.Text = "LABEL_MODEL_ELEMENTS";
			// 
			// modelTree
			// 
			this.modelTree.AllowDrop = true;
			this.modelTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.modelTree.ImageIndex = 3;
			this.modelTree.ImageList = this.imgListModelTree;
			this.modelTree.Location = new System.Drawing.Point(8, 24);
			this.modelTree.Name = "modelTree";
			this.modelTree.SelectedImageIndex = 3;
			this.modelTree.Size = new System.Drawing.Size(248, 208);
			this.modelTree.TabIndex = 0;
			// 
			// imgListModelTree
			// 
			this.imgListModelTree.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListModelTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListModelTree.ImageStream")));
			this.imgListModelTree.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imgListToolbar
			// 
			this.imgListToolbar.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListToolbar.ImageStream")));
			this.imgListToolbar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// buttonSaveDesc
			// 
			this.buttonSaveDesc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonSaveDesc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSaveDesc.Location = new System.Drawing.Point(144, 280);
			this.buttonSaveDesc.Name = "buttonSaveDesc";
			this.buttonSaveDesc.Size = new System.Drawing.Size(136, 23);
			this.buttonSaveDesc.TabIndex = 1;
			this.buttonSaveDesc.Text = "BUTTON_SAVE_DESCRIPTION";
			// 
			// btnLoadDescription
			// 
			this.btnLoadDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnLoadDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnLoadDescription.Location = new System.Drawing.Point(16, 280);
			this.btnLoadDescription.Name = "btnLoadDescription";
			this.btnLoadDescription.Size = new System.Drawing.Size(120, 23);
			this.btnLoadDescription.TabIndex = 2;
			this.btnLoadDescription.Text = "BUTTON_LOAD_DESCRIPTION";
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(456, 280);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(104, 23);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "BUTTON_CREATE_DATA";
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbBtnAdd,
																						this.tbBtnAddProps,
																						this.tbBtnProps,
																						this.tbBtnDelete,
																						this.tbBtnSeparator1,
																						this.tbBtnShowErgnames,
																						this.tbBtnShowHelp});
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imgListToolbar;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(648, 28);
			this.toolBar1.TabIndex = 4;
			this.toolBar1.Wrappable = false;
			// 
			// tbBtnAdd
			// 
			this.tbBtnAdd.ImageIndex = 0;
			this.tbBtnAdd.ToolTipText = "TOOLBAR_TOOLTIP_ADD";
			// 
			// tbBtnAddProps
			// 
			this.tbBtnAddProps.ImageIndex = 1;
			this.tbBtnAddProps.ToolTipText = "TOOLBAR_TOOLTIP_ADD_WITH_PROPS";
			// 
			// tbBtnProps
			// 
			this.tbBtnProps.ImageIndex = 2;
			this.tbBtnProps.ToolTipText = "TOOLBAR_TOOLTIP_PROPS";
			// 
			// tbBtnDelete
			// 
			this.tbBtnDelete.ImageIndex = 3;
			this.tbBtnDelete.ToolTipText = "TOOLBAR_TOOLTIP_DELETE";
			// 
			// tbBtnSeparator1
			// 
			this.tbBtnSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbBtnShowErgnames
			// 
			this.tbBtnShowErgnames.ImageIndex = 4;
			this.tbBtnShowErgnames.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbBtnShowErgnames.ToolTipText = "TOOLBAR_TOOLTIP_SHOW_ERGNAMES";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(568, 280);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "BUTTON_READY";
			// 
			// buttonSaveDescAs
			// 
			this.buttonSaveDescAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonSaveDescAs.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSaveDescAs.Location = new System.Drawing.Point(288, 280);
			this.buttonSaveDescAs.Name = "buttonSaveDescAs";
			this.buttonSaveDescAs.Size = new System.Drawing.Size(160, 23);
			this.buttonSaveDescAs.TabIndex = 6;
			this.buttonSaveDescAs.Text = "BUTTON_SAVE_DESCRIPTION_AS";
			// 
			// tbBtnShowHelp
			// 
			this.tbBtnShowHelp.ImageIndex = 5;
			this.tbBtnShowHelp.ToolTipText = "TOOLBAR_TOOLTIP_SHOW_HELP";
			// 
			// DataDescriptionEditor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(648, 317);
			this.Controls.Add(this.buttonSaveDescAs);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnLoadDescription);
			this.Controls.Add(this.buttonSaveDesc);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(656, 344);
			this.Name = "DataDescriptionEditor";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TITLE_DATA_DESCRIPTION_EDITOR";
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code

		public static void ValidationCallBack(object sender, ValidationEventArgs args)
		{
			MessageBox.Show(args.Message);
		}

		private void initializeComponentsUser()
		{
			// Resources
			switch(language)
			{
				case Language.de:
					resourceManager = new System.Resources.ResourceManager(
						"de.talviza.gui.dataSpecifier.res.strings_de",
						Assembly.GetExecutingAssembly());
					break;
				case Language.uk:
					resourceManager = new System.Resources.ResourceManager(
						"de.talviza.gui.dataSpecifier.res.strings_uk",
						Assembly.GetExecutingAssembly());
					break;
				// Languages without their own string table fall back to the uk strings.
				default:
					resourceManager = new System.Resources.ResourceManager(
						"de.talviza.gui.dataSpecifier.res.strings_uk",
						Assembly.GetExecutingAssembly());
					break;
			}
		
			// The designer texts are resource keys, replaced here by localized strings. This must
			// run only once, since a second pass would look up the translated text as a key.
			labelModelElemets.Text			= resourceManager.GetString(labelModelElemets.Text);
			labelDataToExport.Text			= resourceManager.GetString(labelDataToExport.Text);
			btnLoadDescription.Text			= resourceManager.GetString(btnLoadDescription.Text);
			buttonSaveDesc.Text				= resourceManager.GetString(buttonSaveDesc.Text);
			buttonSaveDescAs.Text			= resourceManager.GetString(buttonSaveDescAs.Text);
			btnOk.Text						= resourceManager.GetString(btnOk.Text);
			btnCancel.Text					= resourceManager.GetString(btnCancel.Text);
			this.Text						= resourceManager.GetString(this.Text);
			menuAdd.Text					= resourceManager.GetString(menuAdd.Text);
			menuAddWithProps.Text			= resourceManager.GetString(menuAddWithProps.Text);
			menuProperties.Text				= resourceManager.GetString(menuProperties.Text);
			menuDelete.Text					= resourceManager.GetString(menuDelete.Text);
			tbBtnAdd.ToolTipText			= resourceManager.GetString(tbBtnAdd.ToolTipText);
			tbBtnAddProps.ToolTipText		= resourceManager.GetString(tbBtnAddProps.ToolTipText);
			tbBtnDelete.ToolTipText			= resourceManager.GetString(tbBtnDelete.ToolTipText);
			tbBtnProps.ToolTipText			= resourceManager.GetString(tbBtnProps.ToolTipText);
			tbBtnShowErgnames.ToolTipText	= resourceManager.GetString(tbBtnShowErgnames.ToolTipText);
			tbBtnShowHelp.ToolTipText		= resourceManager.GetString(tbBtnShowHelp.ToolTipText);

			// EventHandler
			toolBar1.ButtonClick += new ToolBarButtonClickEventHandler(eventHandler.handleToolBarButtonClick);
			buttonSaveDesc.Click += new System.EventHandler(eventHandler.handleButtonSaveDescClick);
			buttonSaveDescAs.Click += new System.EventHandler(eventHandler.handleButtonSaveDescAsClick);
			btnOk.Click += new System.EventHandler(eventHandler.handleButonOkClick);
			btnLoadDescription.Click += new System.EventHandler(eventHandler.handleButtonLoadDescriptionClick);

			modelTree.ItemDrag += new ItemDragEventHandler(eventHandler.handleModelTreeItemDrag);
			descriptionTree.DragDrop += new DragEventHandler(eventHandler.handleModelTreeItemDrop);
			descriptionTree.DragOver += new DragEventHandler(eventHandler.handleModelTreeItemDragOver);
			descriptionTree.MouseMove += new MouseEventHandler(eventHandler.handleDescriptionTreeMouseMove);
			descriptionTree.MouseLeave += new System.EventHandler(eventHandler.handleDescriptionTreeMouseLeave);

			menuAdd.Click += new System.EventHandler(eventHandler.handleMenuAddClick);
			menuAddWithProps.Click += new System.EventHandler(eventHandler.handleMenuAddWithPropsClick);
			menuProperties.Click += new System.EventHandler(eventHandler.handleMenuPropertiesClick);
			menuDelete.Click += new System.EventHandler(eventHandler.handleMenuDeleteClick);

			descTreeMenu.Popup += new System.EventHandler(eventHandler.handleMenuDescTreePopup);

			// Help Button etc.
			tbBtnShowHelp.Enabled = false;

			// ToolTipp
			this.toolTip = new ToolTip(this.components);
			// Delays are in milliseconds.
			this.toolTip.AutoPopDelay = 5000;
			this.toolTip.InitialDelay = 1000;
			this.toolTip.ReshowDelay = 500;
			this.toolTip.ShowAlways = true;
			this.toolTip.SetToolTip(this.descriptionTree, "Description Tree");
		}
		#endregion Private Instance Initialization Functions

		#region Tree Functions

		/// <summary>
		/// Method to create/initialize, if no model has been selected, the Tree containing the model elements.
		/// </summary>
		private void resetModelTree()
		{
			modelTree.BeginUpdate();
			modelTree.Nodes.Clear();
			modelTree.BeforeSelect += new TreeViewCancelEventHandler(eventHandler.handleBeforeModelTreeNodeSelect);

			// Images 0 to 5 of imgListModelTree stand for model, class, object, all attributes,
			// attribute and relation.
			TreeNode rootNode = new TreeNode(model.Name, 0, 0);
			rootNode.Tag = model;
			modelTree.Nodes.Add(rootNode);

			// Classes
			JClass[] jClasses = model.getJClasses();
			foreach (JClass jClass in jClasses)
			{
				TreeNode classNode = new TreeNode(jClass.Name, 1, 1);
				classNode.Tag = jClass;
				rootNode.Nodes.Add(classNode);
				// Expand already opened classes
				if (openedClasses.Contains(jClass.Id))
				{
					classNode.Expand();
					// Only the first entry of openedClasses becomes the selected node; the others
					// are just expanded.
					if (openedClasses.IndexOf(jClass.Id) == 0)
					{
						modelTree.SelectedNode = classNode;
					}
				}

				// JObject
				TreeNode objectNode = new TreeNode("[Object]", 2, 2);
				objectNode.Tag = jClass.getJObject();
				classNode.Nodes.Add(objectNode);

				// JAllAttributes
				TreeNode attributesNode = new TreeNode("[Attributes]", 3, 3);
				attributesNode.Tag = jClass.getJAllAttributes();
				classNode.Nodes.Add(attributesNode);
				// Expand already opened classes
				if (openedClasses.Contains(jClass.Id))
				{
					attributesNode.Expand();
				}

				// Attributes of the class and its superclasses
				JAttribute[] jAttributes = jClass.getJAttributes(true);
				foreach (JAttribute jAttribute in jAttributes)
				{
					string name = jAttribute.Name;
					// Inherited attributes carry their declaring class in brackets, for example
					// "name [Person]".
					if (jAttribute.DeclaringClass != jClass)
						name += " [" + jAttribute.DeclaringClass.Name + "]";

					TreeNode attributeNode = new TreeNode(name, 4, 4);
					attributeNode.Tag = jAttribute;
					attributesNode.Nodes.Add(attributeNode);
				}

				// All JRelations of the class
				JRelation[] jRelations = jClass.getJRelations(true);
				foreach (JRelation jRelation in jRelations)
				{
					// Label format is "Class.relation => TargetClass".
					string name = jRelation.JClass.Name +
						"." + jRelation.Name +
						" => " + jRelation.RelationClass.Name;

					TreeNode ownRelationNode = new TreeNode(name, 5, 5);
					ownRelationNode.Tag = jRelation;
					classNode.Nodes.Add(ownRelationNode);
				}
			}
			rootNode.Expand();
			modelTree.EndUpdate();

			updateModelTreeNodeText(null);
		}

		/// <summary>
		/// methode to update the text of the Treenodes of the Modeltree
		/// </summary>
		/// <param name="treeNode"> The node in, which the ergnames has to
		///	be substituted by the name, it it is null, all Nodes will be
		/// surjected
		/// </param>
		private void updateModelTreeNodeText(TreeNode treeNode)
		{
			bool showErgNames = tbBtnShowErgnames.Pushed;

			if (treeNode != null)
			{
				JModel jmodel = treeNode.Tag as JModel;
				JClass jclass = treeNode.Tag as JClass;
				JAttribute jattribute = treeNode.Tag as JAttribute;
				JRelation jrelation = treeNode.Tag as JRelation;
				if(jmodel!=null)
				{
					treeNode.Text = showErgNames ? jmodel.ErgName : jmodel.Name;
				}
				else if(jclass!=null)
				{
					treeNode.Text = showErgNames ? jclass.ErgName : jclass.Name;
				}
				else if(jattribute!=null)
				{
					treeNode.Text = showErgNames ? jattribute.ErgName : jattribute.Name;
				}
				else if(jrelation!=null)
				{
					treeNode.Text = showErgNames ? jrelation.ErgName : jrelation.Name;
				}
				foreach (TreeNode node in treeNode.Nodes)
				{
					updateModelTreeNodeText(node);
				}
			}
			else
			{
				modelTree.BeginUpdate();
				foreach (TreeNode node in modelTree.Nodes)
				{
					updateModelTreeNodeText(node);
				}
				modelTree.EndUpdate();
			}
		}

		/// <summary>
		/// Method to create/initialize, if no model has been selected, the tree containing the description elements.
		/// </summary>
		private void resetDescriptionTree()
		{
			descriptionTree.BeginUpdate();
			descriptionTree.Nodes.Clear();
			descriptionTree.BeforeSelect += new TreeViewCancelEventHandler(eventHandler.handleBeforeDescriptionTreeNodeSelect);

			TreeNode rootNode = new TreeNode(modelDesc.RootTag, 0, 0);
			rootNode.Tag = modelDesc;
			descriptionTree.Nodes.Add(rootNode);
			// The root starts as the selected description node, so Add works before the user
			// clicks in the description tree.
			this.selectedNodeDescTree = rootNode;
			this.selectedNodeDescTree.ForeColor = Color.FromKnownColor(KnownColor.ActiveCaptionText);
			this.selectedNodeDescTree.BackColor = Color.FromKnownColor(KnownColor.ActiveCaption);

			descriptionTree.EndUpdate();

			updateDescriptionTreeNodeText(null);
		}

		/// <summary>
		/// Creates description objects for the given class names.
		/// </summary>
		/// <param name="descriptionObjectsToCreate">Class names.</param>
		/// <param name="descriptionObjectIds">Ids for the description objects.</param>
		private void createDefaultDescriptionObjects(
			string[] descriptionObjectsToCreate,
			string[] descriptionObjectIds)
		{
			// Class names and ids are paired by index, so both arrays must have the same length,
			// or nothing is created.
			if (descriptionTree.Nodes.Count != 1
				|| descriptionObjectsToCreate.Length != descriptionObjectIds.Length)
			{
				return;
			}

			descriptionTree.BeginUpdate();

			for (int i = 0; i < descriptionObjectsToCreate.Length; i++)
			{
				string className = descriptionObjectsToCreate[i];
				JClass jClass = model.getJClass(className);
				// Names unknown to the model are skipped without notice.
				if (jClass != null)
				{
					ObjectDescription objectDesc = new ObjectDescription(modelDesc, jClass);
					createAttributeDescriptionsForClass(objectDesc);
					addObjectDescription(objectDesc, jClass, descriptionTree.Nodes[0]);
					// An empty id keeps the id the ObjectDescription was given on creation.
					if (descriptionObjectIds[i] != "")
						objectDesc.IdObject = descriptionObjectIds[i];
				}
			}

			descriptionTree.EndUpdate();
		}

		/// <summary>
		/// methode to update the text of the Treenodes of the Descriptiontree
		/// </summary>
		/// <param name="treeNode"> The node in, which the ergnames has to
		///	be substituted by the name, it it is null, all Nodes will be
		/// surjected
		/// </param>
		private void updateDescriptionTreeNodeText(TreeNode treeNode)
		{
			bool showErgNames = tbBtnShowErgnames.Pushed;

			if (treeNode != null)
			{
				ExtentDescription extentDesc = treeNode.Tag as ExtentDescription;
				ObjectDescription objectDesc = treeNode.Tag as ObjectDescription;
				RelationDescription relationDesc = treeNode.Tag as RelationDescription;
				AttributeDescription attributeDesc = treeNode.Tag as AttributeDescription;
				if (extentDesc != null)
				{
					string className = showErgNames ? extentDesc.JClass.ErgName : extentDesc.JClass.Name;
					treeNode.Text = "Extent [" + className + "]";
				}
				else if (objectDesc != null)
				{
					string className = showErgNames ? objectDesc.JClass.ErgName : objectDesc.JClass.Name;
					treeNode.Text = "Object [" + className + "]";
				}
				else if (relationDesc != null)
				{
					string className = showErgNames ? relationDesc.JRelation.JClass.ErgName : relationDesc.JRelation.JClass.Name;
					string relationName = showErgNames ? relationDesc.JRelation.ErgName : relationDesc.JRelation.Name;
					string relationClassName = showErgNames ? relationDesc.JRelation.RelationClass.ErgName : relationDesc.JRelation.RelationClass.Name;

					treeNode.Text = "Relation [" + className + "." + relationName + " => " + relationClassName + "]";
				}
				else if (attributeDesc!=null)
				{
					string attributeName = showErgNames ? attributeDesc.JAttribute.ErgName : attributeDesc.JAttribute.Name;
					string declaringClassName = showErgNames ? attributeDesc.JAttribute.DeclaringClass.ErgName : attributeDesc.JAttribute.DeclaringClass.Name;
					string desc = "Attribute [" + attributeName;
					// The declaring class is shown only when it differs from the class being
					// described, for example "Attribute [name, Person]".
					if (attributeDesc.DescribingClass != attributeDesc.JAttribute.DeclaringClass)
						desc += ", " + declaringClassName;
					desc += "]";

					treeNode.Text = desc;
				}
				foreach (TreeNode node in treeNode.Nodes)
				{
					updateDescriptionTreeNodeText(node);
				}
			}
			else
			{
				descriptionTree.BeginUpdate();
				foreach (TreeNode node in descriptionTree.Nodes)
				{
					updateDescriptionTreeNodeText(node);
				}
				descriptionTree.EndUpdate();
			}
		}

		/// <summary>
		/// Creates tree nodes for the given description elements, and adds them as sub tree nodes to the given tree node.
		/// </summary>
		private void createDescriptionTree()
		{
			resetDescriptionTree();
			// Create a tree node for each extent
			ExtentDescription[] extentDescs = modelDesc.getExtentDescriptions();
			foreach (ExtentDescription extentDesc in extentDescs)
			{
				// Extents are added before objects, so they appear first under the root.
				createDescriptionTreeNode(descriptionTree.Nodes[0], extentDesc);
			}
			// Create a tree node for each object
			ObjectDescription[] objectDescs = modelDesc.getObjectDescriptions();
			foreach (ObjectDescription objectDesc in objectDescs)
			{
				createDescriptionTreeNode(descriptionTree.Nodes[0], objectDesc);
			}
		}

		/// <summary>
		/// Creates a tree node for the given extent, object, relation or attribute description, and adds it as sub tree node to the given tree node.
		/// </summary>
		/// <param name="treeNode">Parent tree node.</param>
		/// <param name="desc">Extent, object, relation or attribute description.</param>
		private void createDescriptionTreeNode(TreeNode treeNode, AbstractDescription desc)
		{
			if (desc is ExtentDescription)
			{
				ExtentDescription extentDesc = (ExtentDescription) desc;
				TreeNode extentNode = addExtentDescription(
					extentDesc, null, treeNode);
				// A description holding as many attributes as the class has, inherited ones
				// included, keeps the "Attributes [all]" node created by addExtentDescription.
				// Otherwise each attribute gets its own node, and the first of these removes the
				// "all" node. Example: a class with 5 attributes whose description holds 3 shows 3
				// attribute nodes.
				if (extentDesc.getAttributeDescriptions().Length !=
					extentDesc.JClass.getJAttributes(true).Length)
				{
					AttributeDescription[] attrDescs =
						extentDesc.getAttributeDescriptions();
					foreach(AttributeDescription attrDesc in attrDescs)
					{
						createDescriptionTreeNode(extentNode, attrDesc);
					}
				}
				RelationDescription[] relationDescs =
					extentDesc.getRelationDescriptions();
				foreach(RelationDescription relationDesc in relationDescs)
				{
					createDescriptionTreeNode(extentNode, relationDesc);
				}
			}
			else if (desc is ObjectDescription)
			{
				ObjectDescription objectDesc = (ObjectDescription) desc;
				TreeNode objectNode = addObjectDescription(
					objectDesc, null, treeNode);
				// Same rule as for extents: a count equal to all attributes of the class,
				// inherited ones included, is shown as "Attributes [all]".
				if (objectDesc.getAttributeDescriptions().Length !=
					objectDesc.JClass.getJAttributes(true).Length)
				{
					AttributeDescription[] attrDescs =
						objectDesc.getAttributeDescriptions();
					foreach(AttributeDescription attrDesc in attrDescs)
					{
						createDescriptionTreeNode(objectNode, attrDesc);
					}
				}
				RelationDescription[] relationDescs =
					objectDesc.getRelationDescriptions();
				foreach(RelationDescription relationDesc in relationDescs)
				{
					createDescriptionTreeNode(objectNode, relationDesc);
				}
			}
			else if (desc is RelationDescription)
			{
				RelationDescription relationDesc =
					(RelationDescription)desc;
				TreeNode relationNode = addRelationDescription(
					relationDesc, null, treeNode);
				// For relations the count is compared with the attributes of the related class,
				// not the class declaring the relation. All of them keep the "Attributes [all]"
				// node created by addRelationDescription, as for extents.
				if (relationDesc.getAttributeDescriptions().Length !=
					relationDesc.JRelation.RelationClass.getJAttributes(true).Length)
				{
					AttributeDescription[] attrDescs =
						relationDesc.getAttributeDescriptions();
					foreach(AttributeDescription attrDesc in attrDescs)
					{
						createDescriptionTreeNode(relationNode, attrDesc);
					}
				}
				RelationDescription[] relationDescs =
					relationDesc.getRelationDescriptions();
				foreach(RelationDescription theRelationDesc in relationDescs)
				{
					createDescriptionTreeNode(relationNode, theRelationDesc);
				}
			}
			else if (desc is AttributeDescription)
			{
				AttributeDescription attrDesc =
					(AttributeDescription)desc;
				// Passes no description, so addAttributeDescription builds a fresh one under the
				// owner of treeNode.
				addAttributeDescription(null,
					attrDesc.JAttribute, treeNode);
			}
		}

		/// <summary>
		/// Creates tree nodes for all attributes of the tree node's relation.
		/// </summary>
		/// <param name="relationNode">Relation tree node.</param>
		private void createRelationSubTreeNodes(TreeNode relationNode)
		{
			object tag = relationNode.Tag;

			// Relation
			if (tag is JRelation)
			{
				JRelation relation = (JRelation) tag;

				// JAllAttributes
				TreeNode attributesNode = new TreeNode("[Attributes]", 3, 3);
				attributesNode.Tag = relation.RelationClass.getJAllAttributes();
				relationNode.Nodes.Add(attributesNode);

				// Attributes of the class and its superclasses
				JAttribute[] jAttributes = relation.getJAttributes(true);
				foreach (JAttribute jAttribute in jAttributes)
				{
					string name = jAttribute.Name;
					if (jAttribute.DeclaringClass != relation.RelationClass)
						name += " [" + jAttribute.DeclaringClass.Name + "]";

					TreeNode attributeNode = new TreeNode(name, 4, 4);
					attributeNode.Tag = jAttribute;
					attributesNode.Nodes.Add(attributeNode);
				}

				// All JRelations of the class
				JRelation[] jRelations = relation.RelationClass.getJRelations(true);
				foreach (JRelation jRelation in jRelations)
				{
					string name = jRelation.JClass.Name +
						"." + jRelation.Name +
						" => " + jRelation.RelationClass.Name;

					TreeNode ownRelationNode = new TreeNode(name, 5, 5);
					ownRelationNode.Tag = jRelation;
					relationNode.Nodes.Add(ownRelationNode);
				}

			}
		}
		#endregion Tree Functions

		#region ToolBar Functions

		/// <summary>
		/// Update all toolbar buttons.
		/// </summary>
		private void updateToolBar()
		{
			tbBtnAdd.Enabled = eventHandler.isActionEnabled(EventHandler.Action.Add);
			tbBtnAddProps.Enabled = eventHandler.isActionEnabled(EventHandler.Action.AddWithProps);
			tbBtnProps.Enabled = eventHandler.isActionEnabled(EventHandler.Action.Properties);
			tbBtnDelete.Enabled = eventHandler.isActionEnabled(EventHandler.Action.Delete);
		}
		#endregion ToolBar Functions

		#region Add functions

		/// <summary>
		/// Checks whether the selected model element can be added in the selected description tree node.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <param name="withProperties">
		///     True, if model element shall be added with properties,
		///     false, if model element shall be added without properties.
		///     If a model element shall be added with properties, I need an ObjectDescription.
		///     If a model element shall be added without properties, an AttributeDescription is okay.
		/// </param>
		/// <returns>True, if model element can be added in the description tree node.</returns>
		private bool canAddModelElement(object modelTreeTag, TreeNode descTreeNode, bool withProperties)
		{
			// Returns false while no model tree node has ever been selected, even during a drag
			// whose tag arrives in modelTreeTag.
			if (selectedNodeModelTree == null)
				return false;


			// Extents and relations may be added either way. Object descriptions are only offered
			// with properties, and single attributes or "all attributes" only without.
			bool doit = canAddExtentDescription(modelTreeTag, descTreeNode) ||
				canAddRelationDescription(modelTreeTag, descTreeNode);
			if (!withProperties)
				doit = doit || canAddAttributeDescription(modelTreeTag, descTreeNode) ||
					canAddAllAttributes(modelTreeTag, descTreeNode);
			else
				doit = doit || canAddObjectDescription(modelTreeTag, descTreeNode);

			return doit;
		}

		/// <summary>
		/// Checks whether the selected model element of the model tree can be added in the selected description tree node.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <returns>True, if extent description can be added in the description tree node.</returns>
		private bool canAddExtentDescription(object modelTreeTag, TreeNode descTreeNode)
		{
			if (!(modelTreeTag is JClass))
			{
				return false;
			}
			// A null target, an empty area of the description tree, counts as the root.
			// addExtentDescription falls back to the root in the same way.
			if (descTreeNode == null)
			{
				return true;
			}
			return (descTreeNode.Tag is ModelDescription);
			
		}

		/// <summary>
		/// Checks whether the selected model element of the model tree can be added in the selected description tree node.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <returns>True, if object description can be added in the description tree node.</returns>
		private bool canAddObjectDescription(object modelTreeTag, TreeNode descTreeNode)
		{
			if (!(modelTreeTag is JClass.JObject))
			{
				return false;
			}
			if (descTreeNode == null)
			{
				return true;
			}

			return (descTreeNode.Tag is ModelDescription);

		}

		/// <summary>
		/// Checks whether the selected model element of the model tree can be added in the selected description element of the description tree.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <returns>True, if attribute description can be added in the description tree node.</returns>
		private bool canAddAttributeDescription(object modelTreeTag, TreeNode descTreeNode)
		{
			if (!(modelTreeTag is JAttribute))
			{
				return false;
			}

			JAttribute attribute = (JAttribute)modelTreeTag;
			if (descTreeNode == null)
			{
				return false;
			}
			object descTag = descTreeNode.Tag;
			bool doit = false;
			if (	descTag is ExtentDescription ||
					descTag is ObjectDescription ||
					descTag is AttributeDescription ||
					descTag is AllAttributesDescription ||
					descTag is RelationDescription)
			{
				// An attribute or "Attributes [all]" target stands for the description node above
				// it. Extent, object and relation targets stand for themselves.
				TreeNode theNode = (descTag is ExtentDescription ||
									descTag is ObjectDescription ||
									descTag is RelationDescription) ?
					descTreeNode : descTreeNode.Parent;
				JClass jClass = null;
				if (theNode.Tag is ExtentDescription)
					jClass = ((ExtentDescription)theNode.Tag).JClass;
				else if (theNode.Tag is ObjectDescription)
					jClass = ((ObjectDescription)theNode.Tag).JClass;
				else if (theNode.Tag is RelationDescription)
					jClass = ((RelationDescription)theNode.Tag).JRelation.RelationClass;
				// Accepts attributes of the described class itself and those passing isSubClass
				// against it. This matches the model tree, which lists inherited attributes under
				// each class.
				if (jClass == attribute.JClass || jClass.isSubClass(attribute.JClass))
				{
					doit = true;
					for (IEnumerator e = theNode.Nodes.GetEnumerator(); e.MoveNext(); )
					{
						object theTag = ((TreeNode)e.Current).Tag;
						if (theTag is AttributeDescription && attribute == ((AttributeDescription)theTag).JAttribute)
						{
							doit = false;
							break;  // never add the same attribute twice
						}
					}
				}
			}
			return doit;
		}

		/// <summary>
		/// Checks whether all attribute descriptions of the selected description tag can be added in the selected description tree node.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <returns>True, if all the attribute descriptions of the selected description tag can be added to the selected description tree node.</returns>
		private bool canAddAllAttributes(object modelTreeTag, TreeNode descTreeNode)
		{
			if (!(modelTreeTag is JClass.JAllAttributes))
			{
				return false;
			}

			JClass jClass = ((JClass.JAllAttributes)modelTreeTag).JClass;
			if (descTreeNode == null)
			{
				return false;
			}

			object descTag = descTreeNode.Tag;
			if (descTag is ExtentDescription ||
				descTag is ObjectDescription ||
				descTag is RelationDescription ||
				descTag is AttributeDescription)
			{

				// An attribute target stands for its parent description. "Attributes [all]" can
				// only sit at index 0, so one look at the first child tells whether the owner
				// already shows all attributes.
				TreeNode theNode = 	(descTag is AttributeDescription) ?
					descTreeNode.Parent : descTreeNode;
				if (theNode.Nodes.Count > 0 && theNode.Nodes[0].Tag is AllAttributesDescription)
					return false;

				if (theNode.Tag is ExtentDescription)
					return ((ExtentDescription)theNode.Tag).JClass == jClass;
				else if (theNode.Tag is ObjectDescription)
					return ((ObjectDescription)theNode.Tag).JClass == jClass;
				else if (theNode.Tag is RelationDescription)
					return ((RelationDescription)theNode.Tag).JRelation.RelationClass == jClass;
			}
			return false;
		}

		/// <summary>
		/// Checks whether the selected model element of the model tree can be added in the selected description element of the description tree.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <returns>True, if relation description can be added in the description tree node, false otherwise.</returns>
		private bool canAddRelationDescription(object modelTreeTag, TreeNode descTreeNode)
		{
			if (!(modelTreeTag is JRelation))
			{
				return false;
			}

			JRelation relation = (JRelation)modelTreeTag;
			if (descTreeNode == null)
			{
				return false;
			}

			JClass jClass = null;
			if (descTreeNode.Tag is ExtentDescription)
				jClass = ((ExtentDescription)descTreeNode.Tag).JClass;
			else if (descTreeNode.Tag is ObjectDescription)
				jClass = ((ObjectDescription)descTreeNode.Tag).JClass;
			else if (descTreeNode.Tag is RelationDescription)
				jClass = ((RelationDescription)descTreeNode.Tag).JRelation.RelationClass;
			// The relation fits if its declaring class equals, is a superclass of, or is a
			// subclass of the class described at the target. Root and attribute targets leave
			// jClass null and are refused.
			return jClass != null && (
				jClass == relation.JClass ||
				jClass.isSuperClass(relation.JClass) || jClass.isSubClass(relation.JClass));
		}

		/// <summary>
		/// Adds a model element in the description tree.
		/// </summary>
		/// <param name="modelDescription">Model element description.</param>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeNode">Selected description tree node.</param>
		private void addModelElement(object modelDescription, object modelTreeTag, TreeNode descTreeNode)
		{
			// Class => Extent
			if (modelTreeTag is JClass || modelDescription is ExtentDescription)
			{
				TreeNode theNode = addExtentDescription(
					(ExtentDescription)modelDescription, (JClass)modelTreeTag, descTreeNode);
				createAttributeDescriptionsForClass(theNode.Tag);
			}

			// JObject => Object
			else if (modelTreeTag is JClass.JObject || modelDescription is ObjectDescription)
			{
				TreeNode theNode = addObjectDescription(
					(ObjectDescription)modelDescription, ((JClass.JObject)modelTreeTag).JClass, descTreeNode);
				createAttributeDescriptionsForClass(theNode.Tag);
			}

			// Attribute => Attribute
			else if (modelTreeTag is JAttribute || modelDescription is AttributeDescription)
			{
				addAttributeDescription(
					(AttributeDescription)modelDescription, (JAttribute)modelTreeTag, descTreeNode);
			}

			// JAllAttributes => Attribute
			else if (modelTreeTag is JClass.JAllAttributes)
			{
				// Explicit attribute nodes and their descriptions are replaced by one "Attributes
				// [all]" node, then descriptions for every attribute are created for the owner.
				addAllAttributes(descTreeNode);
				
				// create the class' and the superclasses' own attribute descriptions
				TreeNode theNode = descTreeNode.Tag is AttributeDescription ?
					descTreeNode.Parent : descTreeNode;
				removeAttributeDescriptions(theNode.Tag);
				createAttributeDescriptionsForClass(theNode.Tag);
			}

			// JRelation => Relation
			else if (modelTreeTag is JRelation || modelDescription is RelationDescription)
			{
				TreeNode theNode = addRelationDescription(
					(RelationDescription)modelDescription, (JRelation)modelTreeTag, descTreeNode);
				createAttributeDescriptionsForClass(theNode.Tag);
			}
			else
			{
				return;
			}

			updateToolBar();
		}

		/// <summary>
		/// Adds an extent description and updates the model description.
		/// </summary>
		/// <param name="extentDesc">
		///     Extent description to be set, if an already created extent
		///     description shall be added in the description tree.
		///     If the value is null, an new extent description will be created.
		/// </param>
		/// <param name="aClass">Class of the extent description.</param>
		/// <param name="descTreeNode">
		///     Tree node to be selected.
		///     If the value is null, the root node will be selected.
		/// </param>
		/// <returns>Created tree node.</returns>
		private TreeNode addExtentDescription(ExtentDescription extentDesc, JClass aClass, TreeNode descTreeNode)
		{
			descriptionTree.BeginUpdate();
			if (extentDesc == null)
				extentDesc = new ExtentDescription(modelDesc, aClass);
			
			string nodeText = "Extent [" + extentDesc.JClass.Name + "]";
			TreeNode theNode = new TreeNode(nodeText, 1, 1);
			theNode.Tag = extentDesc;
			if (descTreeNode == null)
				descTreeNode = descriptionTree.Nodes[0];
			descTreeNode.Nodes.Add(theNode);

			descTreeNode.Expand();

			// Images 4 and 8 mark "all attributes" without and with skipped specified attributes.
			// Attribute nodes use 5 and 9, and editDescription relies on the same pairs.
			int index = extentDesc.SkipSpecifiedAttributes ? 8 : 4;
			TreeNode attrNode = new TreeNode("Attributes [all]", index, index);
			attrNode.Tag = new AllAttributesDescription();
			theNode.Nodes.Add(attrNode);
			theNode.Expand();
			descriptionTree.EndUpdate();
			return theNode;
		}

		/// <summary>
		/// Adds an object description and updates the model description.
		/// </summary>
		/// <param name="objectDesc">
		///     Object description to be set, if an already created object
		///     description shall be added in the description tree.
		///     If the value is null, an new object description will be created.
		/// </param>
		/// <param name="aClass">Class of the object description.</param>
		/// <param name="descTreeNode">
		///     Tree node to be selected.
		///     If the value is null, the root node will be selected.
		/// </param>
		/// <returns>Created tree node.</returns>
		private TreeNode addObjectDescription(ObjectDescription objectDesc, JClass aClass, TreeNode descTreeNode)
		{
			descriptionTree.BeginUpdate();
			if (objectDesc == null)
				objectDesc = new ObjectDescription(modelDesc, aClass);
			
			string nodeText = "Object [" + objectDesc.JClass.Name + "]";
			TreeNode theNode = new TreeNode(nodeText, 2, 2);
			theNode.Tag = objectDesc;
			if (descTreeNode == null)
				descTreeNode = descriptionTree.Nodes[0];
			descTreeNode.Nodes.Add(theNode);

			descTreeNode.Expand();

			int index = objectDesc.SkipSpecifiedAttributes ? 8 : 4;
			TreeNode attrNode = new TreeNode("Attributes [all]", index, index);
			attrNode.Tag = new AllAttributesDescription();
			theNode.Nodes.Add(attrNode);
			theNode.Expand();
			descriptionTree.EndUpdate();
			return theNode;
		}

		/// <summary>
		/// Adds an attribute description and updates the model description.
		/// </summary>
		/// <param name="attrDesc">
		///     Attribute description to be set, if an already created attribute
		///     description shall be added in the description tree.
		///     If the value is null, an new attribute description will be created.
		/// </param>
		/// <param name="attr">JAttribute of the attribute description.</param>
		/// <param name="descTreeNode">
		///     Tree node to be selected.
		///     If the value is null, nothing will be done.
		/// </param>
		private void addAttributeDescription(AttributeDescription attrDesc, JAttribute attr, TreeNode descTreeNode)
		{
			if (descTreeNode == null)
				return;
			descriptionTree.BeginUpdate();

			TreeNode theNode;
			int         index;

			// determine index of the attribute's tree node and the node where it shall appear
			if (descTreeNode.Tag is AttributeDescription)
			{
				// Dropped on an existing attribute: the new node takes that attribute's position
				// and pushes it down. Example: children [A, B, Relation] with B as target give
				// index 1 and the result [A, new, B, Relation].
				index = descTreeNode.Index;
				theNode = descTreeNode.Parent;
			}
			else if (descTreeNode.Tag is AllAttributesDescription)
			{
				index = 0;
				theNode = descTreeNode.Parent;
				// remove the all attributes node
				theNode.Nodes.RemoveAt(0); // (equal to descTreeNode)
				// While the owner showed "Attributes [all]", it held a description for every
				// attribute, filled by createAttributeDescriptionsForClass. These are removed so
				// that from now on only explicitly added attributes remain.
				removeAttributeDescriptions(theNode.Tag);
			}
			else
			{
				theNode = descTreeNode;
				index = 0;
				// Counts the explicit attribute nodes at the head of the child list, so the new
				// one goes after them and before any relation node. Example: children [A, B,
				// Relation] give index 2 and the result [A, B, new, Relation]. The scan stops at
				// the first node that is not an attribute description.
				for (IEnumerator e = descTreeNode.Nodes.GetEnumerator(); e.MoveNext(); )
				{
					object theTag = ((TreeNode)e.Current).Tag;
					if (theTag is AllAttributesDescription)
					{
						// The "Attributes [all]" node is only ever placed as the first child, so
						// index 0 is that node here. The loop breaks right after the removal, so
						// the enumerator is never advanced over the changed collection.
						descTreeNode.Nodes.RemoveAt(0);
						removeAttributeDescriptions(theNode.Tag);
						break;
					}
					else if (theTag is AttributeDescription)
					{
						index++;
					}
					else
					{
						break;
					}
				}
			}
			
			// if no attribute description is passed, create one
			if (attrDesc == null)
			{
				if (theNode.Tag is ExtentDescription)
					attrDesc = new AttributeDescription((ExtentDescription)(theNode.Tag), attr);
				else if (theNode.Tag is ObjectDescription)
					attrDesc = new AttributeDescription((ObjectDescription)(theNode.Tag), attr);
				else if (theNode.Tag is RelationDescription)
					attrDesc = new AttributeDescription((RelationDescription)(theNode.Tag), attr);
				else
				{
					// Every early return after BeginUpdate must call EndUpdate, or the tree stops
					// repainting.
					descriptionTree.EndUpdate();
					return;
				}
			}

			// set attribute node's image index
			bool skipSpecified = false;
			if (theNode.Tag is ExtentDescription)
			{
				skipSpecified = ((ExtentDescription)(theNode.Tag)).SkipSpecifiedAttributes;
			}
			else if (theNode.Tag is ObjectDescription)
			{
				skipSpecified = ((ObjectDescription)(theNode.Tag)).SkipSpecifiedAttributes;
			}
			else if (theNode.Tag is RelationDescription)
			{
				skipSpecified = ((RelationDescription)(theNode.Tag)).SkipSpecifiedAttributes;
			}

			JClass jClass = attrDesc.DescribingClass;
			string nodeText = "Attribute [" + attrDesc.JAttribute.Name;
			if (jClass != attrDesc.JAttribute.DeclaringClass)
				nodeText += ", " + attrDesc.JAttribute.DeclaringClass.Name;
			nodeText += "]";

			// Must stay in step with the index pairs used by editDescription when the skip flag
			// changes.
			int imgIndex = skipSpecified ? 9 : 5;
			TreeNode attrNode = new TreeNode(nodeText, imgIndex, imgIndex);
			attrNode.Tag = attrDesc;
			theNode.Nodes.Insert(index, attrNode);
			theNode.Expand();
			descriptionTree.EndUpdate();
		}

		/// <summary>
		/// Removes all attribute descriptions of an extent, object or relation description.
		/// </summary>
		/// <param name="description">Tag of the owner's tree node.</param>
		private static void removeAttributeDescriptions(object description)
		{
			if (description is ExtentDescription)
				((ExtentDescription)description).removeAttributeDescriptions();
			else if (description is ObjectDescription)
				((ObjectDescription)description).removeAttributeDescriptions();
			else if (description is RelationDescription)
				((RelationDescription)description).removeAttributeDescriptions();
		}

		/// <summary>
		/// Adds all attribute descriptions.
		/// </summary>
		/// <param name="descTreeNode">
		///     Tree node to be selected.
		///     If the value is null, nothing will be done.
		/// </param>
		private void addAllAttributes(TreeNode descTreeNode)
		{
			if (descTreeNode == null)
				return;
			descriptionTree.BeginUpdate();
			TreeNode theNode = descTreeNode.Tag is AttributeDescription ?
				descTreeNode.Parent : descTreeNode;

			// collect attribute description tree node to be removed
			ArrayList removeChilds = new ArrayList();
			// Nodes are collected first and removed in a second loop, because changing Nodes while
			// enumerating it would invalidate the enumerator.
			for (IEnumerator e = theNode.Nodes.GetEnumerator(); e.MoveNext(); )
			{
				object theTag = ((TreeNode)e.Current).Tag;
				if (theTag is AttributeDescription)
				{
					removeChilds.Add(e.Current);
				}
			}
			// remove tree nodes which contain an attribute description
			for (IEnumerator e = removeChilds.GetEnumerator(); e.MoveNext(); )
			{
				theNode.Nodes.Remove((TreeNode)e.Current);
			}

			bool skipSpecified = false;
			if (theNode.Tag is ExtentDescription)
				skipSpecified = ((ExtentDescription)(theNode.Tag)).SkipSpecifiedAttributes;
			else if (theNode.Tag is ObjectDescription)
				skipSpecified = ((ObjectDescription)(theNode.Tag)).SkipSpecifiedAttributes;
			else if (theNode.Tag is RelationDescription)
				skipSpecified = ((RelationDescription)(theNode.Tag)).SkipSpecifiedAttributes;

			int     index = skipSpecified ? 8 : 4;
			TreeNode attrNode = new TreeNode("Attributes [all]", index, index);
			attrNode.Tag = new AllAttributesDescription();
			theNode.Nodes.Insert(0, attrNode);
			theNode.Expand();
			descriptionTree.EndUpdate();
		}

		/// <summary>
		/// Adds a relation description and updates the model description.
		/// Note that JRelation (model tree) and RelationDescription (description tree) are different.
		/// </summary>
		/// <param name="relationDesc">
		///     Relation description to be set, if an already created relation
		///     description shall be added in the description tree.
		///     If the value is null, an new relation description will be created.
		/// </param>
		/// <param name="relation">
		///     JRelation of the relation description.
		///     Note that JRelation (model tree) and RelationDescription (description tree) are different.
		/// </param>
		/// <param name="descTreeNode">
		///     Tree node to be selected.
		///     If the value is null, nothing will be done.
		/// </param>
		/// <returns>Created tree node.</returns>
		private TreeNode addRelationDescription(RelationDescription relationDesc, JRelation relation, TreeNode descTreeNode)
		{
			if (descTreeNode == null)
			{
				return null;
			}


			if (relationDesc == null)
			{
				if (descTreeNode.Tag is ExtentDescription)
					relationDesc = new RelationDescription((ExtentDescription)descTreeNode.Tag, relation);
				else if (descTreeNode.Tag is ObjectDescription)
					relationDesc = new RelationDescription((ObjectDescription)descTreeNode.Tag, relation);
				else if (descTreeNode.Tag is RelationDescription)
					relationDesc = new RelationDescription((RelationDescription)descTreeNode.Tag, relation);
				else
					return null;
			}

			descriptionTree.BeginUpdate();
			string nodeText = "Relation [" +
				relationDesc.JRelation.JClass.Name + "." +
				relationDesc.JRelation.Name + " => " +
				relationDesc.JRelation.RelationClass.Name + "]";

			TreeNode theNode = new TreeNode(nodeText, 3, 3);
			theNode.Tag = relationDesc;
			descTreeNode.Nodes.Add(theNode);

			descTreeNode.Expand();
			int     index = relationDesc.SkipSpecifiedAttributes ? 8 : 4;

			TreeNode attrNode = new TreeNode("Attributes [all]", index, index);
			attrNode.Tag = new AllAttributesDescription();
			theNode.Nodes.Add(attrNode);
			theNode.Expand();
			descriptionTree.EndUpdate();
			return theNode;
		}

		/// <summary>
		/// Checks the model tree tag and the description tag, creates and returns the appropriate description.
		/// </summary>
		/// <param name="modelTreeTag">Tag of the model tree node.</param>
		/// <param name="descTreeTag">Tag of the selected description tree node.</param>
		/// <returns>The description of the selected model element.</returns>
		private AbstractDescription createDescription(object modelTreeTag, object descTreeTag)
		{
			AbstractDescription theDesc = null;

			// Class => Extent
			if (modelTreeTag is JClass)
			{
				theDesc = new ExtentDescription(modelDesc, (JClass)modelTreeTag);
			}

			// JObject => Object
			else if (modelTreeTag is JClass.JObject)
			{
				theDesc = new ObjectDescription(modelDesc, ((JClass.JObject)modelTreeTag).JClass);
			}

			// Attribute => Attribute
			else if (modelTreeTag is JAttribute)
			{
				if (descTreeTag is ExtentDescription)
					theDesc = new AttributeDescription(
						(ExtentDescription) descTreeTag, (JAttribute) modelTreeTag);
				else if (descTreeTag is ObjectDescription)
					theDesc = new AttributeDescription(
						(ObjectDescription) descTreeTag, (JAttribute) modelTreeTag);
				else if (descTreeTag is RelationDescription)
					theDesc = new AttributeDescription(
						(RelationDescription) descTreeTag, (JAttribute) modelTreeTag);
			}
			// Relation => Relation
			else if (modelTreeTag is JRelation)
			{
				if (descTreeTag is ExtentDescription)
					theDesc = new RelationDescription(
						(ExtentDescription) descTreeTag, (JRelation)modelTreeTag);
				else if (descTreeTag is ObjectDescription)
					theDesc = new RelationDescription(
						(ObjectDescription) descTreeTag, (JRelation)modelTreeTag);
				else if (descTreeTag is RelationDescription)
					theDesc = new RelationDescription(
						(RelationDescription) descTreeTag, (JRelation)modelTreeTag);
			}
			return theDesc;
		}

		/// <summary>
		/// Creates attribute descriptions for own attributes of the description's class and its superclasses.
		/// </summary>
		/// <param name="description">Extent, object or relation description, which has just been added.</param>
		private void createAttributeDescriptionsForClass(object description)
		{
			JAttribute[] jAttributes = null;

			if (description is ExtentDescription)
				jAttributes = ((ExtentDescription)description).JClass.getJAttributes(true);
			else if (description is ObjectDescription)
				jAttributes = ((ObjectDescription)description).JClass.getJAttributes(true);
			else if (description is RelationDescription)
				jAttributes = ((RelationDescription)description).JRelation.RelationClass.getJAttributes(true);
			

			// The new AttributeDescription objects are not kept here; passing the parent to the
			// constructor is what ties them to it. The argument must be an extent, object or
			// relation description, otherwise jAttributes stays null and the loop throws.
			foreach (JAttribute jAttribute in jAttributes)
			{
				if (description is ExtentDescription)
					new AttributeDescription((ExtentDescription)description, jAttribute);
				else if (description is ObjectDescription)
					new AttributeDescription((ObjectDescription)description, jAttribute);
				else if (description is RelationDescription)
					new AttributeDescription((RelationDescription)description, jAttribute);
			}
		}

		#endregion Add functions

		#region Edit Functions

		/// <summary>
		/// The method is for editing the description objects.
		/// It shows a properties dialog.
		/// The description objects will be changed.
		/// </summary>
		/// <param name="description">Description object.</param>
		/// <param name="descTreeNode">
		///     TreeNode to edit.
		///     If the argument is null, no TreeNode will be edited.
		/// </param>
		/// <returns>
		///     True, if edit was successfull.
		///     False, if edit was cancelled or unsuccessfull.
		/// </returns>
		private bool editDescription(object description, TreeNode descTreeNode)
		{
			bool doit = false;
			bool change = false;
			bool skipSpecifiedNew = false;

			if (description is ModelDescription)
			{
				ModelDescriptionPropsForm form =
					new ModelDescriptionPropsForm((ModelDescription)description, language);
				DialogResult result = form.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					descriptionTree.BeginUpdate();
					// The root node shows RootTag, which the dialog may have changed.
					descriptionTree.Nodes[0].Text = modelDesc.RootTag;
					descriptionTree.EndUpdate();
					doit = true;
				}
			}
			else if (description is ExtentDescription)
			{
				bool skipSpecifiedOld = ((ExtentDescription)description).SkipSpecifiedAttributes;
				ExtentDescriptionPropsForm form =
					new ExtentDescriptionPropsForm((ExtentDescription)description, language);
				if(form.ShowDialog(this)==DialogResult.OK)
				{
					skipSpecifiedNew = ((ExtentDescription)description).SkipSpecifiedAttributes;
					change = (skipSpecifiedOld!=skipSpecifiedNew);
					doit = true;
				}
			}
			else if (description is ObjectDescription)
			{
				bool skipSpecifiedOld = ((ObjectDescription)description).SkipSpecifiedAttributes;
				ObjectDescriptionPropsForm form =
					new ObjectDescriptionPropsForm((ObjectDescription)description, language);
				if(form.ShowDialog(this)==DialogResult.OK)
				{
					skipSpecifiedNew = ((ObjectDescription)description).SkipSpecifiedAttributes;
					change = (skipSpecifiedOld!=skipSpecifiedNew);
					doit = true;
				}
			}
			else if (description is RelationDescription)
			{
				bool skipSpecifiedOld = ((RelationDescription)description).SkipSpecifiedAttributes;
				RelationDescriptionPropsForm form =
					new RelationDescriptionPropsForm((RelationDescription)description, language);
				if(form.ShowDialog(this)==DialogResult.OK)
				{
					skipSpecifiedNew = ((RelationDescription)description).SkipSpecifiedAttributes;
					change = (skipSpecifiedOld!=skipSpecifiedNew);
					doit = true;
				}
			}

			// if "skip specified attributes" attribute has been changed, update TreeNode's iconIndices
			if (change && descTreeNode != null)
			{
				int attrDescImgIndex = skipSpecifiedNew ? 9 : 5;
				int allAttrDescImgIndex = skipSpecifiedNew ? 8 : 4;
				foreach (TreeNode node in descTreeNode.Nodes)
				{
					if (node.Tag is AttributeDescription)
					{
						node.ImageIndex = attrDescImgIndex;
						node.SelectedImageIndex = attrDescImgIndex;
					}
					else if (node.Tag is AllAttributesDescription)
					{
						node.ImageIndex = allAttrDescImgIndex;
						node.SelectedImageIndex = allAttrDescImgIndex;
					}
				}
			}

			return doit;
		}
		#endregion Edit Functions

		#region Delete Functions

		/// <summary>
		/// Removes the selected model element and updates the model description.
		/// </summary>
		/// <param name="descTreeNode">Selected description tree node.</param>
		private void removeModelElement(TreeNode descTreeNode)
		{
			if (descTreeNode == null)
			{
				return;
			}
			descriptionTree.BeginUpdate();

			object tag = descTreeNode.Tag;
			// Taken before Remove, because a removed node no longer has a Parent.
			TreeNode theNode = descTreeNode.Parent;
			if (tag is ExtentDescription)
			{
				((ExtentDescription)tag).Dispose();
				descTreeNode.Remove();
			}
			else if (tag is ObjectDescription)
			{
				((ObjectDescription)tag).Dispose();
				descTreeNode.Remove();
			}
			else if (tag is AttributeDescription)
			{
				((AttributeDescription)tag).Dispose();
				// remember whether node's a single attribute description
				bool singleAttrDesc = (descTreeNode.PrevNode == null);
				// remember the tag of the following node
				object previousTag = (descTreeNode.NextNode != null) ?
					descTreeNode.NextNode.Tag : null;
				descTreeNode.Remove();
				if (singleAttrDesc && !(previousTag is AttributeDescription))
				{
					// recreate the all attributes node and the owner's description for every attribute
					addAllAttributes(theNode);
					createAttributeDescriptionsForClass(theNode.Tag);
				}
			}
			else if (tag is RelationDescription)
			{
				((RelationDescription)tag).Dispose();
				descTreeNode.Remove();
			}

			descriptionTree.EndUpdate();
		}

		/// <summary>
		/// Determines whether the selected description tree node can be removed.
		/// </summary>
		/// <param name="descTreeNode">Selected description tree node.</param>
		/// <returns>
		///     True, if the selected tree node can be removed.
		///     False, if not.
		/// </returns>
		private bool canRemoveModelElement(TreeNode descTreeNode)
		{
			if (descTreeNode == null)
			{
				return false;
			}
			object tag = descTreeNode.Tag;
			// The root and the "Attributes [all]" nodes cannot be deleted.
			return (tag is ExtentDescription ||
				tag is ObjectDescription ||
				tag is AttributeDescription ||
				tag is RelationDescription);
		}
		#endregion Delete Functions

		#region Save/Load Functions

		/// <summary>
		/// Write the selected model description.
		/// </summary>
		/// <param name="sFilename">Filename.</param>
		private void saveModelDescription(string sFilename)
		{
			// Overwrites the file rather than appending, and writes in the system's default ANSI
			// code page.
			StreamWriter streamWriter = new StreamWriter(sFilename, false, Encoding.Default);
			modelDesc.exportToXml(streamWriter);
			streamWriter.Close();

			// After a successful write the editor is connected to this file, so later plain saves
			// go there.
			labelDescriptionFile.Text = sFilename;
			buttonSaveDesc.Enabled = true;
		}

		/// <summary>
		/// Saves the model description to the connected description file.
		/// </summary>
		private void saveModelDescription()
		{
			if (ConnectedToDescriptionFile)
				saveModelDescription(labelDescriptionFile.Text);
		}

		/// <summary>
		/// Creates an xml string of the model description.
		/// </summary>
		private void createModelDescription()
		{
			StringWriter streamWriter = new StringWriter();
			modelDesc.exportToXml(streamWriter);
			modelDescriptionXml = streamWriter.ToString();
		}

		/// <summary>
		/// Loads a model description from a file chosen by the user.
		/// </summary>
		private void loadModelDescription()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			// FilterIndex is 1-based, so the XML filter is preselected.
			openFileDialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*" ;
			openFileDialog.FilterIndex = 1 ;
			openFileDialog.RestoreDirectory = false;

			if(openFileDialog.ShowDialog() == DialogResult.OK)
			{
				Stream dataStream = openFileDialog.OpenFile();
				if (dataStream != null && loadModelDescription(dataStream))
				{
					// Rebuilds the whole description tree from the newly loaded modelDesc;
					// resetDescriptionTree clears the old nodes first.
					createDescriptionTree();
					labelDescriptionFile.Text = openFileDialog.FileName;
					buttonSaveDesc.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Loads the model description from the given stream.
		/// </summary>
		private bool loadModelDescription(Stream inputStream)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver set on the document and both readers, no external DTD or entity is
			// fetched while loading.
			document.XmlResolver = null;
			XmlTextReader reader = new XmlTextReader(inputStream);
			reader.XmlResolver = null;
			XmlValidatingReader validatingReader = new XmlValidatingReader(reader);
			validatingReader.XmlResolver = null;
			// The DTD that the export names (xmlInterface.dtd) is not fetched, so it is not
			// validated against either.
			validatingReader.ValidationType = ValidationType.None;
			try
			{
				document.Load(validatingReader);
			}
			catch (XmlException xmlEx)
			{
				MessageBox.Show(xmlEx.Message);
				return false;
			}
			finally
			{
				// Both the caller's stream and the reader are closed on every path, including the
				// early return after a parse error.
				inputStream.Close();
				reader.Close();
			}
			try
			{
				// modelDesc is replaced only when parsing succeeds. On any XmlException the
				// previous description stays in place and false is returned.
				modelDesc = ModelDescription.createFromXml(document.DocumentElement, model);
			}
			catch (XmlException xmlEx)
			{
				MessageBox.Show(xmlEx.Message);
				return false;
			}
			return true;
		}
		#endregion Save/Load Functions

		#region EventHandler

		[System.Runtime.InteropServices.ComVisible(false)]
		private class EventHandler
		{
			public enum Action
			{
				/// <summary>
				/// Numbering starts at 1, so the default value 0 matches no action.
				/// </summary>
				Add=1,
				AddWithProps,
				SaveDescription,
				SaveDescriptionAs,
				Properties,
				Delete,
				Ok,
				LoadDescription
			}

			private DataDescriptionEditor dataDescriptionEditor;
			private TreeNode toolTipNode = null;
			private bool fModelTreeDragWithMenu = false;
			private bool fModelTreeDrag = false;
			private TreeNode descTreeNodeDrop = null;
			private object modelTreeNodeTagDrag = null;

			public EventHandler(DataDescriptionEditor dataDescriptionEditor)
			{
				this.dataDescriptionEditor = dataDescriptionEditor;
			}

			/// <summary>
			/// Event handler for event BeforeSelect of modelTree.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleBeforeModelTreeNodeSelect(object sender, TreeViewCancelEventArgs e)
			{
				object treeNodeTag = e.Node.Tag;
				// Create sub childs for JRelations if not created yet
				if (treeNodeTag is JRelation)
				{
					if (e.Node.Nodes.Count == 0)
						dataDescriptionEditor.createRelationSubTreeNodes(e.Node);
				}

				// Selection is shown with fixed colors on the previous and the new node, so the
				// chosen node of each tree stays marked while the other tree has focus.
				if (dataDescriptionEditor.selectedNodeModelTree != null)
				{
					dataDescriptionEditor.selectedNodeModelTree.ForeColor = Color.Empty;
					dataDescriptionEditor.selectedNodeModelTree.BackColor  = Color.Empty;
				}
				dataDescriptionEditor.selectedNodeModelTree = e.Node;
				dataDescriptionEditor.selectedNodeModelTree.ForeColor = Color.FromKnownColor(KnownColor.ActiveCaptionText);
				dataDescriptionEditor.selectedNodeModelTree.BackColor  = Color.FromKnownColor(KnownColor.ActiveCaption);
				dataDescriptionEditor.updateToolBar();
			}

			/// <summary>
			/// Event handler for event BeforeSelect of descriptionTree.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleBeforeDescriptionTreeNodeSelect(object sender, TreeViewCancelEventArgs e)
			{
				if (dataDescriptionEditor.selectedNodeDescTree != null)
				{
					dataDescriptionEditor.selectedNodeDescTree.ForeColor = Color.Empty;
					dataDescriptionEditor.selectedNodeDescTree.BackColor  = Color.Empty;
				}
				dataDescriptionEditor.selectedNodeDescTree = e.Node;
				dataDescriptionEditor.selectedNodeDescTree.ForeColor = Color.FromKnownColor(KnownColor.ActiveCaptionText);
				dataDescriptionEditor.selectedNodeDescTree.BackColor  = Color.FromKnownColor(KnownColor.ActiveCaption);
				dataDescriptionEditor.updateToolBar();
			}

			/// <summary>
			/// Event handler for event ButtonClick of toolBar
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleToolBarButtonClick(object sender, ToolBarButtonClickEventArgs e)
			{
				if (e.Button == dataDescriptionEditor.tbBtnAdd)
				{
					handleAction(Action.Add);
				}
				else if (e.Button == dataDescriptionEditor.tbBtnAddProps)
				{
					handleAction(Action.AddWithProps);
				}
				else if (e.Button == dataDescriptionEditor.tbBtnProps)
				{
					handleAction(Action.Properties);
				}
				else if (e.Button == dataDescriptionEditor.tbBtnDelete)
				{
					handleAction(Action.Delete);
				}
				else if (e.Button == dataDescriptionEditor.tbBtnShowErgnames)
				{
					// Set new text
					dataDescriptionEditor.updateModelTreeNodeText(null);
					dataDescriptionEditor.updateDescriptionTreeNodeText(null);
				}
				else if (e.Button == dataDescriptionEditor.tbBtnShowHelp)
				{
					// Zeige Hilfe zum Datendesriptor an
					if (dataDescriptionEditor.helpProvider != null)
					{
						Help.ShowHelp(
							dataDescriptionEditor,
							dataDescriptionEditor.helpProvider.HelpNamespace,
							HelpNavigator.TableOfContents);
					}
				}
			}

			/// <summary>
			/// Event handler for event Click of menu entry Add.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleMenuAddClick(object sender, EventArgs e)
			{
				handleAction(Action.Add);
			}

			/// <summary>
			/// Event handler for event Click of menu entry AddWithProps.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleMenuAddWithPropsClick(object sender, EventArgs e)
			{
				handleAction(Action.AddWithProps);
			}

			/// <summary>
			/// Event handler for event Click of menu entry Properties.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleMenuPropertiesClick(object sender, EventArgs e)
			{
				handleAction(Action.Properties);
			}

			/// <summary>
			/// Event handler for event Click of menu entry Delete.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleMenuDeleteClick(object sender, EventArgs e)
			{
				handleAction(Action.Delete);
			}

			/// <summary>
			/// Event handler for event click of button buttonSave.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleButtonSaveDescClick(object sender, EventArgs e)
			{
				handleAction(Action.SaveDescription);
			}

			/// <summary>
			/// Event handler for event click of button buttonSaveAs.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleButtonSaveDescAsClick(object sender, EventArgs e)
			{
				handleAction(Action.SaveDescriptionAs);
			}

			/// <summary>
			/// Event handler for event click of button btnOk.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleButonOkClick(object sender, EventArgs e)
			{
				handleAction(Action.Ok);
			}

			/// <summary>
			/// Event handler for event Click of Button buttonLoadDescription.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleButtonLoadDescriptionClick(object sender, EventArgs e)
			{
				handleAction(Action.LoadDescription);
			}

			/// <summary>
			/// Event handler for event ItemDrag of modelTree.
			/// Note: This method only starts the drag.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleModelTreeItemDrag(object sender, ItemDragEventArgs e)
			{
				fModelTreeDragWithMenu = false;
				TreeNode treeNode = (TreeNode)e.Item;
				// Drag JClass, JAttribute, JRelation, JObject or JAllAttributes
				if(treeNode.Tag is JClass ||
				   treeNode.Tag is JAttribute ||
				   treeNode.Tag is JRelation ||
				   treeNode.Tag is JClass.JObject ||
				   treeNode.Tag is JClass.JAllAttributes)
				{
					// A right-button drag opens the context menu on drop instead of adding at
					// once. DoDragDrop blocks until the drop or the cancel, so the flag is cleared
					// right after it returns.
					if(e.Button == MouseButtons.Right)
						fModelTreeDragWithMenu = true;
					DataObject data = new DataObject(treeNode.Tag);
					dataDescriptionEditor.modelTree.DoDragDrop(data, DragDropEffects.Link);
					fModelTreeDragWithMenu = false;
				}
			}

			/// <summary>
			/// Event handler for event DragOver of descriptionTree.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleModelTreeItemDragOver(object sender, DragEventArgs e)
			{
				// DragEventArgs carries screen coordinates. GetNodeAt needs client coordinates,
				// unlike the MouseMove handler, whose coordinates are already client-relative.
				Point pt = dataDescriptionEditor.descriptionTree.PointToClient(new Point(e.X, e.Y));
				TreeNode theNode = dataDescriptionEditor.descriptionTree.GetNodeAt(pt);
				object treeNodeTag = null;
				// DataObject stores the tag under its runtime type, so each model type must be
				// asked for by that exact type. A type missing here leaves treeNodeTag null and
				// the drop is refused.
				if (e.Data.GetDataPresent(typeof(JClass)))
				{
					treeNodeTag = e.Data.GetData(typeof(JClass));
				}
				else if (e.Data.GetDataPresent(typeof(JClass.JObject)))
				{
					treeNodeTag = e.Data.GetData(typeof(JClass.JObject));
				}
				else if (e.Data.GetDataPresent(typeof(JClass.JAllAttributes)))
				{
					treeNodeTag = e.Data.GetData(typeof(JClass.JAllAttributes));
				}
				else if (e.Data.GetDataPresent(typeof(JAttribute)))
				{
					treeNodeTag = e.Data.GetData(typeof(JAttribute));
				}
				else if (e.Data.GetDataPresent(typeof(JRelation)))
				{
					treeNodeTag = e.Data.GetData(typeof(JRelation));
				}

				// During a right-button drag only targets valid for "add with properties" are
				// accepted, because that is what the menu will offer. A left-button drag uses the
				// plain add rules.
				if (dataDescriptionEditor.canAddModelElement(treeNodeTag, theNode, fModelTreeDragWithMenu))
				{
					if (theNode != null)
						theNode.Expand();
					// Link must match the effect passed to DoDragDrop, otherwise the drop is not
					// allowed.
					e.Effect = DragDropEffects.Link;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}
			}

			/// <summary>
			/// Event handler for event DragDrop of descriptionTree.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleModelTreeItemDrop(object sender, DragEventArgs e)
			{
				object treeNodeTag = null;
				if (e.Data.GetDataPresent(typeof(JClass)))
				{
					treeNodeTag = e.Data.GetData(typeof(JClass));
				}
				else if (e.Data.GetDataPresent(typeof(JClass.JObject)))
				{
					treeNodeTag = e.Data.GetData(typeof(JClass.JObject));
				}
				else if (e.Data.GetDataPresent(typeof(JClass.JAllAttributes)))
				{
					treeNodeTag = e.Data.GetData(typeof(JClass.JAllAttributes));
				}
				else if (e.Data.GetDataPresent(typeof(JAttribute)))
				{
					treeNodeTag = e.Data.GetData(typeof(JAttribute));
				}
				else if (e.Data.GetDataPresent(typeof(JRelation)))
				{
					treeNodeTag = e.Data.GetData(typeof(JRelation));
				}

				Point pt = dataDescriptionEditor.descriptionTree.PointToClient(new Point(e.X, e.Y));
				TreeNode treeNode = dataDescriptionEditor.descriptionTree.GetNodeAt(pt);

				// For a right-button drag the dragged tag and the drop target are parked in
				// fields. The menu's Add and AddWithProps actions consume and clear them, and
				// while they are set, isActionEnabled checks them instead of the current
				// selections.
				if (fModelTreeDragWithMenu)
				{
					fModelTreeDrag = true;
					modelTreeNodeTagDrag = treeNodeTag;
					descTreeNodeDrop = treeNode;
					
					dataDescriptionEditor.descTreeMenu.Show(dataDescriptionEditor.descriptionTree, pt);
				}
				else
				{
					dataDescriptionEditor.addModelElement(null, treeNodeTag, treeNode);
				}
			}

			/// <summary>
			/// Event handler for event MouseMove of descriptionTree.
			/// Description for the node will be generated.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleDescriptionTreeMouseMove(object sender, MouseEventArgs e)
			{
				Point pt = new Point(e.X, e.Y);
				TreeNode node = dataDescriptionEditor.descriptionTree.GetNodeAt(pt);
				if (node != null)
				{
					if (node != toolTipNode)
					{
						toolTipNode = node;
						// Switching the tooltip off and on makes it show the new node's text at
						// once instead of keeping the previous one.
						dataDescriptionEditor.toolTip.Active = false;
						dataDescriptionEditor.toolTip.SetToolTip(dataDescriptionEditor.descriptionTree, node.Tag.ToString());
						dataDescriptionEditor.toolTip.Active = true;
					}
				}
				else
				{
					toolTipNode = null;
					dataDescriptionEditor.toolTip.SetToolTip(dataDescriptionEditor.descriptionTree, "");
				}
			}

			/// <summary>
			/// Event handler for event MouseLeave of descriptionTree.
			/// Description will be removed.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleDescriptionTreeMouseLeave (object sender, EventArgs e)
			{
				dataDescriptionEditor.toolTip.SetToolTip(dataDescriptionEditor.descriptionTree, "");
				toolTipNode = null;
			}

			/// <summary>
			/// Event handler for event popup of TreeMenu.
			/// </summary>
			/// <param name="sender">Source object.</param>
			/// <param name="e">Event data.</param>
			public void handleMenuDescTreePopup(object sender, EventArgs e)
			{
				// Enabled states are recomputed at every popup, because they depend on the current
				// selection or a parked right-button drag.
				dataDescriptionEditor.menuAdd.Enabled = isActionEnabled(Action.Add);
				dataDescriptionEditor.menuAddWithProps.Enabled = isActionEnabled(Action.AddWithProps);
				dataDescriptionEditor.menuProperties.Enabled = isActionEnabled(Action.Properties);
				dataDescriptionEditor.menuDelete.Enabled = isActionEnabled(Action.Delete);
			}

			/// <summary>
			/// Handles actions like pressing buttons in the toolbar and select menu entries in the popup menu.
			/// </summary>
			/// <param name="action">Action to be handled.</param>
			private void handleAction(Action action)
			{
				switch(action)
				{
					// Add a model element in the description tree
					case Action.Add:
						// Model tree element is dragged to description tree
						if (fModelTreeDrag)
						{
							if (modelTreeNodeTagDrag != null)
							{
								dataDescriptionEditor.addModelElement(null, modelTreeNodeTagDrag, descTreeNodeDrop);
							}
							fModelTreeDrag = false;
							modelTreeNodeTagDrag = null;
							descTreeNodeDrop = null;
						}
						// Model tree element and description tree element have been selected
						else if (dataDescriptionEditor.selectedNodeModelTree != null &&
							dataDescriptionEditor.selectedNodeDescTree != null)
						{
							dataDescriptionEditor.addModelElement(
								null,
								dataDescriptionEditor.selectedNodeModelTree.Tag,
								dataDescriptionEditor.selectedNodeDescTree);
						}
						break;

					// Add a model element and its properties in the description tree
					case Action.AddWithProps:
						// Model tree element is dragged to description tree
						if (fModelTreeDrag)
						{
							if (modelTreeNodeTagDrag != null)
							{
								// The description is built with its parent before the dialog
								// opens, so the dialog edits the real object. createDescription
								// returns null for "all attributes" or an unsuitable target, and
								// then nothing is added.
								AbstractDescription theDesc =
									dataDescriptionEditor.createDescription(modelTreeNodeTagDrag, (descTreeNodeDrop == null) ? null : descTreeNodeDrop.Tag);
								if (theDesc != null)
								{
									if (dataDescriptionEditor.editDescription(theDesc, descTreeNodeDrop))
									{
										dataDescriptionEditor.addModelElement(
											theDesc,
											modelTreeNodeTagDrag,
											descTreeNodeDrop);
									}
									else
									{
										// A cancelled dialog disposes the description already tied
										// to its parent, so it does not stay behind in the model
										// description.
										theDesc.Dispose();
									}
								}
							}
							fModelTreeDrag = false;
							modelTreeNodeTagDrag = null;
							descTreeNodeDrop = null;
						}
						// Model tree element and description tree element have been selected
						else if (dataDescriptionEditor.selectedNodeModelTree != null &&
							dataDescriptionEditor.selectedNodeDescTree != null)
						{
							AbstractDescription theDesc =
								dataDescriptionEditor.createDescription(
									dataDescriptionEditor.selectedNodeModelTree.Tag,
									dataDescriptionEditor.selectedNodeDescTree.Tag);
							if (theDesc != null)
							{
								if (dataDescriptionEditor.editDescription(theDesc, dataDescriptionEditor.selectedNodeDescTree))
								{
									dataDescriptionEditor.addModelElement(
										theDesc,
										dataDescriptionEditor.selectedNodeModelTree.Tag,
										dataDescriptionEditor.selectedNodeDescTree);
								}
								else
								{
									theDesc.Dispose();
								}
							}
						}
						break;

					// Save description
					case Action.SaveDescription:
						dataDescriptionEditor.saveModelDescription();
						break;

					// Save description as
					case Action.SaveDescriptionAs:
						SaveFileDialog saveFileDialog = new SaveFileDialog();
						saveFileDialog.Filter = "Xml-Files (*.xml)|*.xml|All Files (*.*)|*.*";
						saveFileDialog.OverwritePrompt = true;
						saveFileDialog.Title = "Save Description-File";

						if (saveFileDialog.ShowDialog() == DialogResult.OK)
						{
							dataDescriptionEditor.saveModelDescription(saveFileDialog.FileName);
						}
						saveFileDialog.Dispose();
						break;

					// create xml
					case Action.Ok:
						// The XML text is stored before the form is disposed, so the host can
						// still read ModelDescriptionXml afterwards.
						dataDescriptionEditor.createModelDescription();
						dataDescriptionEditor.Dispose();
						break;

					// Edit description properties
					case Action.Properties:
						if (dataDescriptionEditor.selectedNodeDescTree != null)
						{
							dataDescriptionEditor.editDescription(
								dataDescriptionEditor.selectedNodeDescTree.Tag,
								dataDescriptionEditor.selectedNodeDescTree);
						}
						break;

					// Delete description element
					case Action.Delete:
						// During a parked right-button drag the menu may only add.
						if (!fModelTreeDrag && dataDescriptionEditor.selectedNodeDescTree != null)
						{
							dataDescriptionEditor.removeModelElement(
								dataDescriptionEditor.selectedNodeDescTree);
						}
						break;

					// load description
					case Action.LoadDescription:
						dataDescriptionEditor.loadModelDescription();
						break;
				}
			}

			/// <summary>
			/// Determines whether an action is currently possible or not.
			/// </summary>
			/// <param name="action">Action to be checked.</param>
			/// <returns>True, if action is currently possible, false otherwise.</returns>
			public bool isActionEnabled(Action action)
			{
				switch(action)
				{
					case Action.Add:
						if (fModelTreeDrag)
						{
							return (dataDescriptionEditor.canAddModelElement(
								modelTreeNodeTagDrag, descTreeNodeDrop, false));
						}
						return dataDescriptionEditor.selectedNodeModelTree != null &&
							dataDescriptionEditor.canAddModelElement(
							dataDescriptionEditor.selectedNodeModelTree.Tag,
							dataDescriptionEditor.selectedNodeDescTree, false);
					
					case Action.AddWithProps:
						if (fModelTreeDrag)
						{
							return (dataDescriptionEditor.canAddModelElement(
								modelTreeNodeTagDrag, descTreeNodeDrop, true));
						}
						return dataDescriptionEditor.selectedNodeModelTree != null &&
							dataDescriptionEditor.canAddModelElement(
							dataDescriptionEditor.selectedNodeModelTree.Tag,
							dataDescriptionEditor.selectedNodeDescTree, true);

					case Action.SaveDescriptionAs:
						return true;

					case Action.SaveDescription:
						return dataDescriptionEditor.ConnectedToDescriptionFile;

					case Action.LoadDescription:
						return true;

					case Action.Properties:
						if (dataDescriptionEditor.selectedNodeDescTree != null)
						{
							object tag = dataDescriptionEditor.selectedNodeDescTree.Tag;
							// Properties is offered neither for attribute nodes nor while a
							// right-button drag waits for the menu.
							return (!fModelTreeDragWithMenu &&
								(tag is ModelDescription ||
								tag is ExtentDescription ||
								tag is ObjectDescription ||
								tag is RelationDescription));
						}
						return false;

					case Action.Delete:
						if (fModelTreeDrag)
						{
							return false;
						}
						return (dataDescriptionEditor.canRemoveModelElement(
							dataDescriptionEditor.selectedNodeDescTree));

					default:
						return false;
				}
			}
		}
		#endregion EventHandler
	}
}
