/*
 * Dialog that edits a RelationDescription's filter and sort expressions, circular flag and
 * skip-specified-attributes flag, with the relation's role name and class name shown read-only. It
 * follows the same pattern as the model and object forms: designer layout with resource keys,
 * localization and model loading in InitializeComponentUser, and a nested EventHandler whose OK
 * click copies the controls back. No input is validated, and Cancel leaves the model unchanged.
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
	public class RelationDescriptionPropsForm : Form
	{

		private ResourceManager resourceManager;

		private System.Windows.Forms.Label labelRole;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.TextBox tbSortExpr;
		private System.Windows.Forms.TextBox tbFilterExpr;
		private System.Windows.Forms.Label labelClass;
		private System.Windows.Forms.CheckBox cbCircular;		
		private System.Windows.Forms.CheckBox cbSkipAttributes;
		private System.Windows.Forms.Label labelRoleTitle;
		private System.Windows.Forms.Label labelSort;
		private System.Windows.Forms.Label labelFilter;
		private System.Windows.Forms.Label labelClassTitle;
		private System.ComponentModel.Container components = null;
		private RelationDescription relationDesc;
		/// <summary>
		/// Nested handler class; its name hides System.EventHandler inside this form, hence the
		/// fully qualified delegate type at registration.
		/// </summary>
		private EventHandler eventHandler;

		public RelationDescriptionPropsForm(RelationDescription relationDesc, Language lang)
		{
			// Runs before InitializeComponentUser, whose localization reads the keys the designer
			// left in each Text.
			InitializeComponent();

			this.relationDesc = relationDesc;
			this.eventHandler = new EventHandler(this);
			InitializeComponentUser(lang);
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
				// Any Language other than de or uk uses the uk table.
				default :	this.resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_uk",
												Assembly.GetExecutingAssembly());
					break;
            }

            // load strings for controls from resources
            this.labelClassTitle.Text = this.resourceManager.GetString(this.labelClassTitle.Text);
            this.labelRoleTitle.Text = this.resourceManager.GetString(this.labelRoleTitle.Text);
            this.labelFilter.Text = this.resourceManager.GetString(this.labelFilter.Text);
            this.labelSort.Text = this.resourceManager.GetString(this.labelSort.Text);
            this.cbCircular.Text = this.resourceManager.GetString(this.cbCircular.Text);
            this.cbSkipAttributes.Text = this.resourceManager.GetString(this.cbSkipAttributes.Text);
			this.btnOk.Text = this.resourceManager.GetString(this.btnOk.Text);
            this.btnCancel.Text = this.resourceManager.GetString(this.btnCancel.Text);

            this.Text = this.resourceManager.GetString(this.Text);

			this.btnOk.Click += new System.EventHandler(this.eventHandler.handleButtonOkClick);
			this.tbFilterExpr.Text = this.relationDesc.FilterExpression;
			this.tbSortExpr.Text = this.relationDesc.SortExpression;
			// These two labels come straight from the relation object and are never written back.
			this.labelClass.Text = this.relationDesc.JRelation.RelationClass.Name;
			this.labelRole.Text = relationDesc.JRelation.Name;
			// When the relation cannot be circular, the box shows unchecked and disabled whatever
			// the stored Circular value is.
			if(this.relationDesc.canBeCircular())
			{
				this.cbCircular.Checked = this.relationDesc.Circular;
			}
			else
			{
				this.cbCircular.Checked = false;
				this.cbCircular.Enabled = false;
			}
			this.cbSkipAttributes.Checked = this.relationDesc.SkipSpecifiedAttributes;
		}

		private void transferControlDataToModel()
		{
			// Expressions are stored as typed, without trimming or syntax checks.
			this.relationDesc.FilterExpression = this.tbFilterExpr.Text;
			this.relationDesc.SortExpression = this.tbSortExpr.Text;
			// Same guard as at load, so the disabled, unchecked box never overwrites a stored
			// Circular value.
			if(this.relationDesc.canBeCircular())
			{
				this.relationDesc.Circular = cbCircular.Checked;
			}
			this.relationDesc.SkipSpecifiedAttributes = this.cbSkipAttributes.Checked;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() 
		{
			this.labelRole = new System.Windows.Forms.Label();
			this.labelRoleTitle = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.tbSortExpr = new System.Windows.Forms.TextBox();
			this.labelSort = new System.Windows.Forms.Label();
			this.tbFilterExpr = new System.Windows.Forms.TextBox();
			this.labelFilter = new System.Windows.Forms.Label();
			this.labelClass = new System.Windows.Forms.Label();
			this.labelClassTitle = new System.Windows.Forms.Label();
			this.cbCircular = new System.Windows.Forms.CheckBox();
			this.cbSkipAttributes = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelRole
			// 
			this.labelRole.Location = new System.Drawing.Point(120, 16);
			this.labelRole.Name = "labelRole";
			this.labelRole.Size = new System.Drawing.Size(232, 16);
			this.labelRole.TabIndex = 19;
			// 
			// labelRoleTitle
			// 
			this.labelRoleTitle.Location = new System.Drawing.Point(8, 16);
			this.labelRoleTitle.Name = "labelRoleTitle";
			this.labelRoleTitle.Size = new System.Drawing.Size(104, 16);
			this.labelRoleTitle.TabIndex = 18;
            this.labelRoleTitle.Text = "RELATION_DESC_FORM_LABEL_ROLE_NAME";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(96, 184);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "BUTTON_CANCEL";
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(8, 184);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 16;
			this.btnOk.Text = "BUTTON_OK";
			// 
			// tbSortExpr
			// 
            this.tbSortExpr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
			this.tbSortExpr.Location = new System.Drawing.Point(120, 88);
			this.tbSortExpr.Name = "tbSortExpr";
			this.tbSortExpr.Size = new System.Drawing.Size(208, 20);
			this.tbSortExpr.TabIndex = 15;
			this.tbSortExpr.Text = "";
			// 
			// labelSort
			// 
			this.labelSort.Location = new System.Drawing.Point(8, 88);
			this.labelSort.Name = "labelSort";
			this.labelSort.Size = new System.Drawing.Size(104, 16);
			this.labelSort.TabIndex = 14;
            this.labelSort.Text = "RELATION_DESC_FORM_LABEL_SORT";
			// 
			// tbFilterExpr
			// 
            this.tbFilterExpr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
			this.tbFilterExpr.Location = new System.Drawing.Point(120, 64);
			this.tbFilterExpr.Name = "tbFilterExpr";
			this.tbFilterExpr.Size = new System.Drawing.Size(208, 20);
			this.tbFilterExpr.TabIndex = 13;
			this.tbFilterExpr.Text = "";
			// 
			// labelFilter
			// 
			this.labelFilter.Location = new System.Drawing.Point(8, 64);
			this.labelFilter.Name = "labelFilter";
			this.labelFilter.Size = new System.Drawing.Size(104, 16);
			this.labelFilter.TabIndex = 12;
            this.labelFilter.Text = "RELATION_DESC_FORM_LABEL_FILTER";
			// 
			// labelClass
			// 
			this.labelClass.Location = new System.Drawing.Point(120, 40);
			this.labelClass.Name = "labelClass";
			this.labelClass.Size = new System.Drawing.Size(232, 16);
			this.labelClass.TabIndex = 21;
			// 
			// labelClassTitle
			// 
			this.labelClassTitle.Location = new System.Drawing.Point(8, 40);
			this.labelClassTitle.Name = "labelClassTitle";
			this.labelClassTitle.Size = new System.Drawing.Size(104, 16);
			this.labelClassTitle.TabIndex = 20;
            this.labelClassTitle.Text = "RELATION_DESC_FORM_LABEL_RELATION_CLASS";
			// 
			// cbCircular
			// 
			this.cbCircular.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbCircular.Location = new System.Drawing.Point(120, 120);
			this.cbCircular.Name = "cbCircular";
			this.cbCircular.Size = new System.Drawing.Size(168, 24);
			this.cbCircular.TabIndex = 22;
            this.cbCircular.Text = "RELATION_DESC_FORM_CHECKBOX_CIRCULAR";
			// 
			// cbSkipAttributes
			// 
            this.cbSkipAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
			this.cbSkipAttributes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbSkipAttributes.Location = new System.Drawing.Point(120, 152);
			this.cbSkipAttributes.Name = "cbSkipAttributes";
			this.cbSkipAttributes.Size = new System.Drawing.Size(208, 24);
			this.cbSkipAttributes.TabIndex = 23;
            this.cbSkipAttributes.Text = "RELATION_DESC_FORM_CHECKBOX_SKIP_ATTRS";
			// 
			// RelationDescriptionPropsForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(344, 221);
			this.Controls.Add(this.cbSkipAttributes);
			this.Controls.Add(this.cbCircular);
			this.Controls.Add(this.labelClass);
			this.Controls.Add(this.labelClassTitle);
			this.Controls.Add(this.labelRole);
			this.Controls.Add(this.labelRoleTitle);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.tbSortExpr);
			this.Controls.Add(this.tbFilterExpr);
			this.Controls.Add(this.labelSort);
			this.Controls.Add(this.labelFilter);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(600, 248);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300, 248);
			this.Name = "RelationDescriptionPropsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "RELATION_DESC_FORM_TITLE";
			this.ResumeLayout(false);

		}
		#endregion	

		[
		ComVisible(false)
		]
		public class EventHandler
		{
			private RelationDescriptionPropsForm relationDescriptionPropsForm;

			public EventHandler(RelationDescriptionPropsForm relationDescriptionPropsForm)
			{
				this.relationDescriptionPropsForm = relationDescriptionPropsForm;
			}

			public void handleButtonOkClick(object sender, System.EventArgs e)
			{
				// Called before btnOk's DialogResult.OK closes the form, so the copy happens only
				// on OK.
				this.relationDescriptionPropsForm.transferControlDataToModel();
			}

		}
	}
}
