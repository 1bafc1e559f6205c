using System.Xml;
using System.Windows.Forms;


namespace de.talviza.gui
{
	/// <summary>
	/// Ein JPanel stellt ein Container zur gruppierung anderer JControls dar.
	/// </summary>
	public class JPanel:JContainer
	{
		/// <summary>
		/// Das .NET Forms Steuerelement für den Container.
		/// </summary>
		private System.Windows.Forms.Panel netPanel;

		/// <summary>
		/// Das JForm, falls dieses Panel das Wurzelpanel eines Dialogs ist.
		/// </summary>
		private JForm parentForm;

		/// <summary>
		/// Initialisiert den Container mit den Parametern
		/// </summary>
		/// <param name="panelElement">Panel beschreibendes XML-Element.</param>
		/// <param name="parent">	Der enthaltende Container.	</param>
		/// <returns></returns>
		internal static JPanel createPanelFromXml(XmlElement panelElement,JContainer parent,JForm form)
		{
			JPanel jPanel;

			// Nested panels get their form through the parent chain, while the root panel, with no
			// parent, holds the form directly.
			if(parent!=null)
				jPanel=new JPanel(parent);
			else
				jPanel=new JPanel(form);

			jPanel.createFromXml(panelElement);
			return jPanel;
		}
		/// <summary>
		/// Initialisiert eine JPanel instanz.
		/// </summary>
		/// <param name="parentForm"></param>
		public JPanel(JForm parentForm):base(null)
		{
			this.netPanel=new System.Windows.Forms.Panel();
			this.parentForm=parentForm;
		}
		/// <summary>
		/// Initialisiert eine JPanel instanz.
		/// </summary>
		/// <param name="parent"></param>
		public JPanel(JContainer parent):base(parent)
		{
			this.netPanel=new System.Windows.Forms.Panel();
		}

        /// <summary>
        /// Initialisiert den Container.
        /// </summary>
		protected internal override void init()
		{
			//	Panel
			this.netPanel.Location=this.preferredBounds.Location;
			this.netPanel.Size=this.preferredBounds.Size;

			//	Anchor
		    if(this.anchor!=0)
		    {
			    this.netPanel.Anchor=AnchorStyles.None;
			    
				if((this.anchor & JAnchor.Left)!=0)
					netPanel.Anchor|=AnchorStyles.Left;
				if((this.anchor & JAnchor.Top)!=0)
					netPanel.Anchor|=AnchorStyles.Top;
				if((this.anchor & JAnchor.Bottom)!=0)
					netPanel.Anchor|=AnchorStyles.Bottom;
				if((this.anchor & JAnchor.Right)!=0)
					netPanel.Anchor|=AnchorStyles.Right;
			}else{
				// Without an anchor attribute the panel is anchored on all four sides, so it grows
				// with the dialog.
				netPanel.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			}
			
			// The children are initialised after the panel has its bounds.
			base.init();
		
		}

        /// <summary>
        /// Das unterliegende .NET Forms Render-Element als Untercontainer.
        /// </summary>
		protected internal override Control NetContainerControl
		{	get	{ return this.netPanel;}}
	
		/// <summary>
		/// Zählt die Pixel die das Steuerlement benötigt.
		/// </summary>
		/// <param name="xPixelPerUnit"></param>
		/// <param name="yPixelPerUnit"></param>
		public override void layout(double xPixelPerUnit, double yPixelPerUnit)
		{
		}

        protected internal override Control[] NetControls
        {get { return new Control[]{this.netPanel}; }}

        /// <summary>
		/// Gibt das JForm, das auf diesem Container arbeitet zurück.
		/// </summary>
		public override JForm JForm
		{	get
			{	
				// Only the root panel has parentForm set; any other panel asks its parent chain.
				if(parentForm!=null)
					return parentForm;
				
				return base.JForm;
						
			}
		}

        /// <summary>
		/// .NET Forms Steuerelement für den Container.
		/// </summary>
		public Panel NetPanel
		{
			get {return netPanel;}
		}
	}
}
