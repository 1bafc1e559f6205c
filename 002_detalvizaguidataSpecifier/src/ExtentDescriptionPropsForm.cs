/*
 * A modal dialog for editing an ExtentDescription: its filter expression, sort expression and
 * skip-attributes flag. The constructor builds the controls, stores the model, creates the nested
 * handler and then localizes and fills the controls. The designer stores resource keys as control
 * texts, and the language-specific resource set replaces each key with its translation. Only the
 * OK button's click copies the edited values back into the model, so Cancel or Escape leaves it
 * unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier {
	/// <summary>
	/// ExtentDescriptionPropsForm is a simple dialog that allows to input
	/// a query string.
	/// </summary>
	[ComVisible(false)]
	public class ExtentDescriptionPropsForm : System.Windows.Forms.Form {
		/// <summary>
		/// Assigned once per dialog in InitializeComponentUser, according to the chosen language,
		/// and read only there.
		/// </summary>
		private System.Resources.ResourceManager resourceManager;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox tbFilterExpr;
		private System.Windows.Forms.TextBox tbSortExpr;
		private System.Windows.Forms.Label labelClass;
		private System.Windows.Forms.CheckBox cbSkipAttributes;
		private System.Windows.Forms.Label labelFilter;
		private System.Windows.Forms.Label labelSort;
		private System.Windows.Forms.Label labelClassTitle;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// The model is edited in place; it is written to only when OK is clicked.
		/// </summary>
		ExtentDescription extentDesc;
		 
		public ExtentDescriptionPropsForm(ExtentDescription extentDesc, Language lang) {
			InitializeComponent();
			this.extentDesc = extentDesc;
			// The handler must exist before InitializeComponentUser, which subscribes its method
			// to btnOk.Click and also reads extentDesc.
			eventHandler = new EventHandler(this);
			InitializeComponentUser(lang);
		}
 
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) 	{
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		private void InitializeComponentUser(Language language) {
			// German loads strings_de; uk and any other value fall back to strings_uk.
			switch (language)
			{
				case Language.de:
					resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_de", 
						Assembly.GetExecutingAssembly());
					break;
				case Language.uk:
					resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_uk", 
						Assembly.GetExecutingAssembly());
					break;
				default: 
					resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_uk", 
						Assembly.GetExecutingAssembly());
					break;
			}
			// Each designer text is a key, e.g. "BUTTON_OK", and is replaced by its lookup. A
			// missing key makes GetString return null, so the control shows no text.
			this.labelClassTitle.Text = resourceManager.GetString(this.labelClassTitle.Text);
			this.labelFilter.Text = resourceManager.GetString(this.labelFilter.Text);
			this.labelSort.Text = resourceManager.GetString(this.labelSort.Text);
			this.cbSkipAttributes.Text = resourceManager.GetString(this.cbSkipAttributes.Text);
			this.btnOk.Text = resourceManager.GetString(this.btnOk.Text);
			this.btnCancel.Text = resourceManager.GetString(this.btnCancel.Text);
			this.Text = resourceManager.GetString(this.Text);
			// This handler only copies data; the dialog closes because btnOk.DialogResult is OK.
			this.btnOk.Click += new System.EventHandler(eventHandler.handleButtonOkClick);
			this.tbFilterExpr.Text = extentDesc.FilterExpression;
			this.tbSortExpr.Text = extentDesc.SortExpression;
			// The class name is shown as it is, not looked up as a resource.
			this.labelClass.Text = extentDesc.JClass.Name;
			this.cbSkipAttributes.Checked = extentDesc.SkipSpecifiedAttributes;
		}

		// Transfer data from the "controls" to the model
		private void transferControlDataToModel() {
			// Its only caller is the OK click handler.
			extentDesc.FilterExpression = tbFilterExpr.Text;
			extentDesc.SortExpression = tbSortExpr.Text;
			extentDesc.SkipSpecifiedAttributes = cbSkipAttributes.Checked;
		}


		#region Windows Form Designer generated code
		//////////////////////////////////////////7
		/// Designer generated code.
		/////////////////////////////////////////
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.tbFilterExpr = new System.Windows.Forms.TextBox();
            this.labelFilter = new System.Windows.Forms.Label();
            this.tbSortExpr = new System.Windows.Forms.TextBox();
            this.labelSort = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.labelClassTitle = new System.Windows.Forms.Label();
            this.labelClass = new System.Windows.Forms.Label();
            this.cbSkipAttributes = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // tbFilterExpr
            // 
            this.tbFilterExpr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbFilterExpr.Location = new System.Drawing.Point(112, 40);
            this.tbFilterExpr.Name = "tbFilterExpr";
            this.tbFilterExpr.Size = new System.Drawing.Size(224, 20);
            this.tbFilterExpr.TabIndex = 5;
            this.tbFilterExpr.Text = "";
            // 
            // labelFilter
            // 
            this.labelFilter.Location = new System.Drawing.Point(8, 40);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(90, 16);
            this.labelFilter.TabIndex = 4;
            this.labelFilter.Text = "EXTENT_DESC_FORM_LABEL_FILTER";
            // 
            // tbSortExpr
            // 
            this.tbSortExpr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSortExpr.Location = new System.Drawing.Point(112, 64);
            this.tbSortExpr.Name = "tbSortExpr";
            this.tbSortExpr.Size = new System.Drawing.Size(224, 20);
            this.tbSortExpr.TabIndex = 7;
            this.tbSortExpr.Text = "";
            // 
            // labelSort
            // 
            this.labelSort.Location = new System.Drawing.Point(8, 64);
            this.labelSort.Name = "labelSort";
            this.labelSort.Size = new System.Drawing.Size(90, 16);
            this.labelSort.TabIndex = 6;
            this.labelSort.Text = "EXTENT_DESC_FORM_LABEL_SORT";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOk.Location = new System.Drawing.Point(16, 120);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "BUTTON_OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(104, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "BUTTON_CANCEL";
            // 
            // labelClassTitle
            // 
            this.labelClassTitle.Location = new System.Drawing.Point(8, 16);
            this.labelClassTitle.Name = "labelClassTitle";
            this.labelClassTitle.Size = new System.Drawing.Size(90, 16);
            this.labelClassTitle.TabIndex = 10;
            this.labelClassTitle.Text = "EXTENT_DESC_FORM_LABEL_CLASS";
            // 
            // labelClass
            // 
            this.labelClass.Location = new System.Drawing.Point(112, 16);
            this.labelClass.Name = "labelClass";
            this.labelClass.Size = new System.Drawing.Size(240, 16);
            this.labelClass.TabIndex = 11;
            // 
            // cbSkipAttributes
            // 
            this.cbSkipAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSkipAttributes.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbSkipAttributes.Location = new System.Drawing.Point(112, 88);
            this.cbSkipAttributes.Name = "cbSkipAttributes";
            this.cbSkipAttributes.Size = new System.Drawing.Size(224, 24);
            this.cbSkipAttributes.TabIndex = 12;
            this.cbSkipAttributes.Text = "EXTENT_DESC_FORM_CHECKBOX_SKIP_ATTRS";
            // 
            // ExtentDescriptionPropsForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(360, 157);
            this.Controls.Add(this.cbSkipAttributes);
            this.Controls.Add(this.labelClass);
            this.Controls.Add(this.labelClassTitle);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.tbSortExpr);
            this.Controls.Add(this.tbFilterExpr);
            this.Controls.Add(this.labelSort);
            this.Controls.Add(this.labelFilter);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(800, 184);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 184);
            this.Name = "ExtentDescriptionPropsForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "EXTENT_DESC_FORM_TITLE";
            this.ResumeLayout(false);

		}
		#endregion

		#region Event Handling.
		
		private EventHandler eventHandler;
		
		[ComVisible(false)]
		public class EventHandler {
			private ExtentDescriptionPropsForm extentDescriptionPropsForm;
			
			public EventHandler(ExtentDescriptionPropsForm extentDescriptionPropsForm) {
				this.extentDescriptionPropsForm = extentDescriptionPropsForm;
			}

			/// <summary>
			/// As a nested class, the handler can call the form's private transfer method.
			/// </summary>
			public void handleButtonOkClick(object sender, System.EventArgs e) {
				extentDescriptionPropsForm.transferControlDataToModel();
			}
		}
		
		#endregion
	}
}
