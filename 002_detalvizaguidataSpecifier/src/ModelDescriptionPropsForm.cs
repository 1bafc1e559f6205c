/*
 * Dialog that edits a ModelDescription's root tag, namespace URI, doctype system, export dialect
 * and technical-enums flag. The constructor builds the designer layout, then
 * InitializeComponentUser swaps each control's placeholder Text for a localized string from a
 * per-language resource table and fills the controls from the model. Only the OK button's Click
 * handler writes back, through the nested EventHandler calling transferControlDataToModel;
 * cancelling leaves the model untouched.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{

	[
	ComVisible(false)
	]
	public class ModelDescriptionPropsForm : Form
	{
        private ResourceManager resourceManager;

		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox tbRootTag;
		private System.Windows.Forms.TextBox tbDoctypeSystem;
		private System.Windows.Forms.TextBox tbNamespace;
		private System.Windows.Forms.ComboBox cbDialect;
		private System.Windows.Forms.Label labelDialect;
		private System.Windows.Forms.CheckBox cbTechnicalEnums;
		private System.Windows.Forms.Label labelRootTag;
		private System.Windows.Forms.Label labelNamespace;
		private System.Windows.Forms.Label labelDoctypeSystem;
		private System.ComponentModel.Container components = null;
		private ModelDescription modelDesc;
		/// <summary>
		/// Nested helper holding a back-reference to this form; its name hides System.EventHandler
		/// here, so the delegate type is written in full when wiring.
		/// </summary>
		private EventHandler eventHandler;

		public ModelDescriptionPropsForm(ModelDescription modelDesc, Language language)
		{
			// Must run first: the designer puts a resource key in each Text, which
			// InitializeComponentUser reads back, and modelDesc must be assigned before that call
			// too.
			InitializeComponent();

			this.modelDesc = modelDesc;
			this.eventHandler = new EventHandler(this);
			InitializeComponentUser(language);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null) 
					components.Dispose();
			base.Dispose( disposing );
		}

        private void InitializeComponentUser(Language language)
        {
            // load ResourceManager
            switch(language)
            {
                case Language.de: this.resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_de",
                                                     Assembly.GetExecutingAssembly());
                    break;
				case Language.uk: this.resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_uk",
										Assembly.GetExecutingAssembly());
					break;
				// Any other Language value falls back to the uk table.
				default : this.resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_uk",
											Assembly.GetExecutingAssembly());
					break;
            }

            // load strings for controls from resources
            this.labelRootTag.Text = this.resourceManager.GetString(this.labelRootTag.Text);
            this.labelNamespace.Text = this.resourceManager.GetString(this.labelNamespace.Text);
            this.labelDoctypeSystem.Text = this.resourceManager.GetString(this.labelDoctypeSystem.Text);
            this.labelDialect.Text = this.resourceManager.GetString(this.labelDialect.Text);
            this.cbTechnicalEnums.Text = this.resourceManager.GetString(this.cbTechnicalEnums.Text);
			this.btnOk.Text = this.resourceManager.GetString(this.btnOk.Text);
            this.btnCancel.Text = this.resourceManager.GetString(this.btnCancel.Text);

            this.Text = this.resourceManager.GetString(this.Text);

			// Runs before btnOk's DialogResult.OK closes the form, so the model changes only on
			// OK.
			this.btnOk.Click += new System.EventHandler(this.eventHandler.handleButtonOkClick);

			this.tbRootTag.Text = modelDesc.RootTag;
			this.tbNamespace.Text = modelDesc.NamespaceURI;
			this.tbDoctypeSystem.Text = modelDesc.DoctypeSystem;
			// Indexes follow the combo items: Not_Generic shows at 1, every other dialect at 0.
			this.cbDialect.SelectedIndex = (modelDesc.Dialect == ExportDialect.Not_Generic) ? 1 : 0;
			this.cbTechnicalEnums.Checked = modelDesc.TechnicalEnums;
        }

		private void transferControlDataToModel()
		{
			this.modelDesc.RootTag = this.tbRootTag.Text;
			this.modelDesc.NamespaceURI = this.tbNamespace.Text;
			this.modelDesc.DoctypeSystem = this.tbDoctypeSystem.Text;
			// Inverse of the load mapping: index 1 gives Not_Generic, anything else, including -1,
			// gives Generic.
			this.modelDesc.Dialect = (cbDialect.SelectedIndex == 1) ? ExportDialect.Not_Generic : ExportDialect.Generic;
			this.modelDesc.TechnicalEnums = cbTechnicalEnums.Checked;
		}

        #region Windows Form Designer generated code

        private void InitializeComponent() 
        {
            this.labelRootTag = new System.Windows.Forms.Label();
            this.labelNamespace = new System.Windows.Forms.Label();
            this.labelDoctypeSystem = new System.Windows.Forms.Label();
            this.tbRootTag = new System.Windows.Forms.TextBox();
            this.tbNamespace = new System.Windows.Forms.TextBox();
            this.tbDoctypeSystem = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbDialect = new System.Windows.Forms.ComboBox();
            this.labelDialect = new System.Windows.Forms.Label();
            this.cbTechnicalEnums = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelRootTag
            // 
            this.labelRootTag.Location = new System.Drawing.Point(16, 16);
            this.labelRootTag.Name = "labelRootTag";
            this.labelRootTag.Size = new System.Drawing.Size(88, 16);
            this.labelRootTag.TabIndex = 0;
            this.labelRootTag.Text = "MODEL_DESC_FORM_LABEL_ROOT_TAG";
            // 
            // labelNamespace
            // 
            this.labelNamespace.Location = new System.Drawing.Point(16, 40);
            this.labelNamespace.Name = "labelNamespace";
            this.labelNamespace.Size = new System.Drawing.Size(88, 16);
            this.labelNamespace.TabIndex = 1;
            this.labelNamespace.Text = "MODEL_DESC_FORM_LABEL_NAMESPACE";
            // 
            // labelDoctypeSystem
            // 
            this.labelDoctypeSystem.Location = new System.Drawing.Point(16, 64);
            this.labelDoctypeSystem.Name = "labelDoctypeSystem";
            this.labelDoctypeSystem.Size = new System.Drawing.Size(88, 16);
            this.labelDoctypeSystem.TabIndex = 2;
            this.labelDoctypeSystem.Text = "MODEL_DESC_FORM_LABEL_DOCTYPE_SYSTEM";
            // 
            // tbRootTag
            // 
            this.tbRootTag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
            this.tbRootTag.Location = new System.Drawing.Point(120, 16);
            this.tbRootTag.Name = "tbRootTag";
            this.tbRootTag.Size = new System.Drawing.Size(216, 20);
            this.tbRootTag.TabIndex = 3;
            this.tbRootTag.Text = "";
            // 
            // tbNamespace
            // 
            this.tbNamespace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
            this.tbNamespace.Location = new System.Drawing.Point(120, 40);
            this.tbNamespace.Name = "tbNamespace";
            this.tbNamespace.Size = new System.Drawing.Size(216, 20);
            this.tbNamespace.TabIndex = 4;
            this.tbNamespace.Text = "";
            
			
			
			// 
            // tbDoctypeSystem
            // 
            this.tbDoctypeSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
            this.tbDoctypeSystem.Location = new System.Drawing.Point(120, 64);
            this.tbDoctypeSystem.Name = "tbDoctypeSystem";
            this.tbDoctypeSystem.Size = new System.Drawing.Size(216, 20);
            this.tbDoctypeSystem.TabIndex = 5;
            this.tbDoctypeSystem.Text = "";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOk.Location = new System.Drawing.Point(16, 152);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "BUTTON_OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(104, 152);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "BUTTON_CANCEL";
            // 
            // cbDialect
            // 
            this.cbDialect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDialect.Items.AddRange(new object[] {
                                                           "Generic",
                                                           "Not Generic"});
            this.cbDialect.Location = new System.Drawing.Point(120, 88);
            this.cbDialect.Name = "cbDialect";
            this.cbDialect.Size = new System.Drawing.Size(128, 21);
            this.cbDialect.TabIndex = 9;
            // 
            // labelDialect
            // 
            this.labelDialect.Location = new System.Drawing.Point(16, 88);
            this.labelDialect.Name = "labelDialect";
            this.labelDialect.Size = new System.Drawing.Size(88, 16);
            this.labelDialect.TabIndex = 10;
            this.labelDialect.Text = "MODEL_DESC_FORM_LABEL_DIALECT";
            // 
            // cbTechnicalEnums
            // 
            this.cbTechnicalEnums.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.cbTechnicalEnums.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbTechnicalEnums.Location = new System.Drawing.Point(120, 112);
            this.cbTechnicalEnums.Name = "cbTechnicalEnums";
            this.cbTechnicalEnums.Size = new System.Drawing.Size(216, 24);
            this.cbTechnicalEnums.TabIndex = 11;
            this.cbTechnicalEnums.Text = "MODEL_DESC_FORM_CHECKBOX_TECHNICAL_ENUMS";
            // 
            // ModelDescriptionPropsForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(352, 189);
            this.Controls.Add(this.cbTechnicalEnums);
            this.Controls.Add(this.labelDialect);
            this.Controls.Add(this.cbDialect);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tbDoctypeSystem);
            this.Controls.Add(this.tbNamespace);
            this.Controls.Add(this.tbRootTag);
            this.Controls.Add(this.labelDoctypeSystem);
            this.Controls.Add(this.labelNamespace);
            this.Controls.Add(this.labelRootTag);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(800, 216);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 216);
            this.Name = "ModelDescriptionPropsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MODEL_DESC_FORM_TITLE";
            this.ResumeLayout(false);

        }
        #endregion

		[
		ComVisible(false)
		]
		public class EventHandler
		{
			private ModelDescriptionPropsForm modelDescriptionPropsForm;

			public EventHandler(ModelDescriptionPropsForm modelDescriptionPropsForm)
			{
				this.modelDescriptionPropsForm = modelDescriptionPropsForm;
			}

			public void handleButtonOkClick(object sender, System.EventArgs e)
			{
				this.modelDescriptionPropsForm.transferControlDataToModel();
			}
		}
	}
}
