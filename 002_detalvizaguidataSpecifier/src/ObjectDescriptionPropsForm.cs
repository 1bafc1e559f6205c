/*
 * Dialog that edits an ObjectDescription's object id and skip-specified-attributes flag, showing
 * the described class's name read-only. Setup mirrors the other property forms: designer layout,
 * then resource-key texts replaced by localized strings and controls filled from the model.
 * Pressing OK copies the trimmed id and the flag into the model only when checkForm accepts the
 * id; the Closing handler repeats the check and keeps the dialog open with an error box on
 * failure.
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
	public class ObjectDescriptionPropsForm : Form
	{
		private ResourceManager resourceManager;

		private System.Windows.Forms.Label labelClass;
		private System.Windows.Forms.Label labelObjectId;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.TextBox tbObjectId;

		private System.Windows.Forms.CheckBox cbSkipAttributes;
		private System.Windows.Forms.Label labelClassTitle;
		private System.ComponentModel.Container components = null;
		private ObjectDescription objectDesc;
		private EventHandler eventHandler;

		public ObjectDescriptionPropsForm(ObjectDescription objectDesc, Language lang)
		{
			// Must precede InitializeComponentUser, which reads the designer's resource keys from
			// each Text and needs objectDesc assigned.
			InitializeComponent();

			this.objectDesc = objectDesc;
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
				default : this.resourceManager = new ResourceManager("de.talviza.gui.dataSpecifier.res.strings_uk",
											Assembly.GetExecutingAssembly());
					break;
            }

            // load strings for controls from resources
            this.labelClassTitle.Text = this.resourceManager.GetString(this.labelClassTitle.Text);
            this.labelObjectId.Text = this.resourceManager.GetString(this.labelObjectId.Text);
            this.cbSkipAttributes.Text = this.resourceManager.GetString(this.cbSkipAttributes.Text);
			this.btnOk.Text = this.resourceManager.GetString(this.btnOk.Text);
            this.btnCancel.Text = this.resourceManager.GetString(this.btnCancel.Text);

            this.Text = this.resourceManager.GetString(this.Text);

			this.btnOk.Click += new System.EventHandler(this.eventHandler.handleButtonOkClick);
			// The check runs on Closing so a bad id can cancel the close. The OK click handler has
			// already run by then and copied the inputs into the model only if they pass it.
			this.Closing += new System.ComponentModel.CancelEventHandler(this.eventHandler.handleCancel);
			// The id box is the only validated field and the only one given a highlight colour.
			this.tbObjectId.BackColor = System.Drawing.Color.Yellow;
			this.tbObjectId.Text = objectDesc.IdObject;
			this.labelClass.Text = objectDesc.JClass.Name;
			this.cbSkipAttributes.Checked = objectDesc.SkipSpecifiedAttributes;
		}

		private void transferControlDataToModel()
		{
			// Trims just as checkForm does, so the stored id is exactly the string that was
			// validated.
			this.objectDesc.IdObject = this.tbObjectId.Text.Trim();
			this.objectDesc.SkipSpecifiedAttributes = this.cbSkipAttributes.Checked;
		}


		/* 
		* the object id has to start with a letter or the '_' and can consist of
		* letters, digits and '_'
		*/
		private bool checkForm(System.Text.StringBuilder sError)
		{
			string sHelp = this.tbObjectId.Text;
			sHelp = sHelp.Trim();
			// Whitespace-only input trims to empty and gets the missing-value message.
			if(sHelp.Length == 0)
			{
				sError.Append("Please enter a value for the Object-Id.");
				return false;
			}

			bool bWrong = false;
			// Letters and '_' pass at any position, digits only after index 0: "_a1" passes, "1a"
			// fails at i = 0, "a-b" fails at i = 1.
			for(int i = 0; i < sHelp.Length; i++)
			{
				// Comparisons are plain ASCII ranges, so letters outside 'a'-'z' and 'A'-'Z', such
				// as accented ones, are rejected.
				if((sHelp[i] < 'a' || sHelp[i] > 'z') && 
					(sHelp[i] < 'A' || sHelp[i] > 'Z') &&
					sHelp[i] != '_')
				{
					if(i > 0 &&
						(sHelp[i] >= '0' && sHelp[i] <= '9'))
					{
						continue;
					}
					bWrong = true;
					break;
				}
			}
			if(bWrong)
			{
				// The message goes into the caller's builder; only handleCancel displays it.
				sError.Append("For the Object-Id only the characters 'a' - 'z', 'A' - 'Z', '_' and '0' - '9' (if its not the first character) are allowed.");
				return false;
			}
			return true;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() 
		{
			this.labelClass = new System.Windows.Forms.Label();
			this.labelClassTitle = new System.Windows.Forms.Label();
			this.tbObjectId = new System.Windows.Forms.TextBox();
			this.labelObjectId = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.cbSkipAttributes = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelClass
			// 
			this.labelClass.Location = new System.Drawing.Point(104, 16);
			this.labelClass.Name = "labelClass";
			this.labelClass.Size = new System.Drawing.Size(160, 16);
			this.labelClass.TabIndex = 15;
			// 
			// labelClassTitle
			// 
			this.labelClassTitle.Location = new System.Drawing.Point(16, 8);
			this.labelClassTitle.Name = "labelClassTitle";
			this.labelClassTitle.Size = new System.Drawing.Size(72, 16);
			this.labelClassTitle.TabIndex = 14;
            this.labelClassTitle.Text = "OBJECT_DESC_FORM_LABEL_CLASS";
			// 
			// tbObjectId
			// 
            this.tbObjectId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right));
			this.tbObjectId.Location = new System.Drawing.Point(104, 40);
			this.tbObjectId.Name = "tbObjectId";
			this.tbObjectId.Size = new System.Drawing.Size(224, 20);
			this.tbObjectId.TabIndex = 13;
			this.tbObjectId.Text = "";
			// 
			// labelObjectId
			// 
			this.labelObjectId.Location = new System.Drawing.Point(16, 40);
			this.labelObjectId.Name = "labelObjectId";
			this.labelObjectId.Size = new System.Drawing.Size(72, 16);
			this.labelObjectId.TabIndex = 12;
            this.labelObjectId.Text = "OBJECT_DESC_FORM_LABEL_OBJECT_ID";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(104, 104);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "BUTTON_CANCEL";
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(16, 104);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 16;
			this.btnOk.Text = "BUTTON_OK";
			// 
			// cbSkipAttributes
			// 
            this.cbSkipAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
			this.cbSkipAttributes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbSkipAttributes.Location = new System.Drawing.Point(104, 72);
			this.cbSkipAttributes.Name = "cbSkipAttributes";
			this.cbSkipAttributes.Size = new System.Drawing.Size(224, 24);
			this.cbSkipAttributes.TabIndex = 18;
            this.cbSkipAttributes.Text = "OBJECT_DESC_FORM_CHECKBOX_SKIP_ATTRS";
			// 
			// ObjectDescriptionPropsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(344, 141);
			this.Controls.Add(this.cbSkipAttributes);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.labelClass);
			this.Controls.Add(this.labelClassTitle);
			this.Controls.Add(this.tbObjectId);
			this.Controls.Add(this.labelObjectId);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(500, 168);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(352, 168);
			this.Name = "ObjectDescriptionPropsForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "OBECT_DESC_FORM_TITLE";
			this.ResumeLayout(false);

		}
		#endregion

		[
		ComVisible(false)
		]
		public class EventHandler
		{
			private ObjectDescriptionPropsForm objectDescriptionPropsForm;

			public EventHandler(ObjectDescriptionPropsForm objectDescriptionPropsForm)
			{
				this.objectDescriptionPropsForm = objectDescriptionPropsForm;
			}

			public void handleButtonOkClick(object sender, System.EventArgs e)
			{
				// The builder is thrown away here; an invalid id just skips the copy, and
				// handleCancel then blocks the close.
				if(this.objectDescriptionPropsForm.checkForm(new System.Text.StringBuilder()))
					this.objectDescriptionPropsForm.transferControlDataToModel();
			}

			public void handleCancel(object sender, System.ComponentModel.CancelEventArgs e)
			{
				// Only a close with DialogResult.OK is checked; any other result closes without
				// validation.
				if(this.objectDescriptionPropsForm.DialogResult == DialogResult.OK)
				{
					System.Text.StringBuilder sError = new System.Text.StringBuilder();
					if(!this.objectDescriptionPropsForm.checkForm(sError))
					{
						MessageBox.Show(sError.ToString(), "Error");
						// Cancelling the close keeps the dialog open so the id can be corrected.
						e.Cancel = true;
					}
				}
			}
		}

	}
}
