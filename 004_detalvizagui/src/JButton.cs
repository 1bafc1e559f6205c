using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using de.talviza.pd.janusServerProxy;


namespace de.talviza.gui
{
	/// <summary>
	/// Ein Steuerelement das einen Button im Dialog darstellt.
	/// </summary>
	public class JButton:SingleObjectBoundControl
	{
		/// <summary>
		/// Die Aktionen die diese Schaltfläche auslöst.
		/// </summary>
		public enum ActionT
		{
			Ok,
			Cancel,
			Apply,
			NoAction
		};

		/// <summary>
		/// Das .NET Forms Steuerelement, das die Schaltfläche darstellt.
		/// </summary>
		private System.Windows.Forms.Button netButton;

		/// <summary>
		/// Die Kennung des Schaltflächentextes.
		/// </summary>
		private string textId;

		/// <summary>
		/// Die Aktion die diese Schaltfläche auslöst.
		/// </summary>
		private ActionT action;

		/// <summary>
		/// Der Text der Schaltfläche, falls keine Textkennung angegeben ist.
		/// </summary>
		private string text="";
		

        /// <summary>
     	/// Das von einem XmlElement berechnete bzw. abgelesene JButton-Objekt wird zurückgegeben.
        /// </summary>
        /// <param name="element">Element mit den zur Konstruktion der JButton-Instanz benötigten Parametern.</param>
        /// <param name="parent">	Der enthaltende Container.	</param>
        /// <returns></returns>
		internal static JButton createJButtonFromXml(XmlElement element,JContainer parent)
		{
			JButton jButton=new JButton(parent);
			jButton.createFromXml(element);
			return jButton;
		}

		/// <summary>
		/// Erstellt eine JButton-Instanz.
		/// </summary>
		/// <param name="parent"></param>
		private JButton(JContainer parent):base(parent)
		{
			this.netButton=new System.Windows.Forms.Button();
		}

	    /// <summary>
	    ///  Erstellt ein JButton aus einem XmlElement.
	    /// </summary>
	    /// <param name="element">Das XmlElement aus der der JButton instantiiert werden soll.</param>
	    protected override void createFromXml(XmlElement element)
		{
			// textId has precedence; when it is present, the literal text attribute is ignored.
			if(element.HasAttribute("textId"))
			{
				this.textId=element.GetAttribute("textId");
			}else{
			    this.text=element.GetAttribute("text");
			}
			
			// Only the exact lowercase values ok, cancel and apply give an action; anything else,
			// including a missing attribute, means no action.
			string actionName=element.GetAttribute("action");
			if(actionName=="ok")
			{
				this.action=ActionT.Ok;
			}else if(actionName=="cancel")
			{
				this.action=ActionT.Cancel;
			}else if(actionName=="apply")
			{
				this.action=ActionT.Apply;
			}else{
				this.action=ActionT.NoAction;
			}
        	base.createFromXml(element);
        }

		/// <summary>
		/// Initialisiert den JButton.
		/// </summary>
		protected internal override void init()
		{
			base.init();
            netButton.FlatStyle=FlatStyle.System;
            // preferredBounds is available only after base.init, so the base call must come first.
            netButton.Location=this.preferredBounds.Location;
		    netButton.Size=this.preferredBounds.Size;

			//	Text der Schaltfläche
			if(this.textId!=null)
			{
				this.netButton.Text=this.JForm.PDMeta.getString(this.textId);
			}else{
				this.netButton.Text=this.text;
			}

			netButton.Click+=new EventHandler(this.handleButtonClick);

			//	Anchor
			if(this.anchor!=0)
			{
				netButton.Anchor=AnchorStyles.None;
				if((this.anchor & JAnchor.Left)!=0)
					netButton.Anchor|=AnchorStyles.Left;
				if((this.anchor & JAnchor.Top)!=0)
					netButton.Anchor|=AnchorStyles.Top;
				if((this.anchor & JAnchor.Bottom)!=0)
					netButton.Anchor|=AnchorStyles.Bottom;
				if((this.anchor & JAnchor.Right)!=0)
					netButton.Anchor|=AnchorStyles.Right;
			}
		}

        /// <summary>
        /// Handelt des Click-Event des unterliegenden .Net Button-Steuerlements.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void handleButtonClick(object sender,EventArgs e)
		{
			switch(this.action)
			{
				case ActionT.Ok:
					// OK commits and, on success, closes; on failed checks the dialog stays open.
					this.JForm.doOk();
					return;
				case ActionT.Cancel:
					this.JForm.doCancel();
					return;
				case ActionT.Apply:
					// Apply with false commits but keeps the dialog open on a new transaction.
					this.JForm.apply(false);
					return;
				case ActionT.NoAction:
					return;
			}
		}

        /// <summary>
        /// Die vom .Net Framework genutztem .NET Forms Steuerelement.
        /// </summary>
        protected internal override Control[] NetControls
        {
			get	{ return new Control[]{this.netButton}; }
        }
	}
}
