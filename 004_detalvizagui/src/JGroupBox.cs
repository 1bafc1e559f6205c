using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using de.talviza.pd.janusServerProxy;


namespace de.talviza.gui
{
	/// <summary>
    /// Ein Steuerelement, das als Container innerhalb von .Net-Windows Applikationen benutzt
	/// werden kann, um zusammengehörige Steuerelemente im Dialog darzustellen.
	/// </summary>
	public class JGroupBox:JContainer
	{
        /// <summary>
        /// Das vom JGroupBox genutzte .NET Forms Steuerlement, das dazu dient untergeordete Steuerelemente darzustellen.
        /// </summary>
		private GroupBox netGroupBox;

		/// <summary>
		/// Die aus einem XmlElement instantiierte JGroupBox.
		/// </summary>
        /// <param name="groupBoxElement">Das XmlElement aus dem die jeweilige JControl-Instanz instantiiert werden soll.</param>
		/// <param name="parent">Der enthaltende Container.</param>
		/// <returns>Eine JGroupBox-Instanz.</returns>
		internal static JGroupBox createJGroupBoxFromXml(XmlElement groupBoxElement, JContainer parent)
		{
			JGroupBox jGroupBox=new JGroupBox(parent);
			jGroupBox.createFromXml(groupBoxElement);
			
			return jGroupBox;
		}

        /// <summary>
        ///  Erstellt eine JGroupBox-Instanz.
		/// </summary>
		/// <param name="parent">Der enthaltende Container.</param>
		public JGroupBox(JContainer parent):base(parent)
		{
			this.netGroupBox=new System.Windows.Forms.GroupBox();
		}

		/// <summary>
		/// 	Erstellt eine JGroupBox aus einem XmlElement.
		/// </summary>
		/// <param name="element">Das XmlElement aus der der Container instantiiert werden soll.</param>
		protected override void createFromXml(XmlElement element)
		{
            //	Bestimmung der Sprache ausgehend von der Sprache der JForm-Instanz. Momentan wird nur de verwendet.  
        	string sLanguage=null;
    		// Only German is mapped; for any other language no title is looked up.
    		switch(this.JForm.Language)
    		{
                case JForm.LanguageT.De:
                	sLanguage="de";
    			    break;
    		}

            //	Gruppierungstitel
            if(sLanguage!=null)
            {
        	    // The title is chosen from a Title child whose lang attribute matches, and the
        	    // group stays untitled if none matches.
        	    XmlElement title= (element.SelectSingleNode("Title[@lang='"+sLanguage+"']") as XmlElement);

        	    if(title!=null)
            	    this.netGroupBox.Text=title.GetAttribute("value");
            }

			// Child controls are built by the base class after the title is set.
			base.createFromXml(element);
		}

        /// <summary>
        /// Initialisiert das JGroupBox Steuerelement.
        /// </summary>
		protected internal override void init()
		{
			//	Position und Größer der Groupbox.
			this.netGroupBox.Location=this.preferredBounds.Location;
			this.netGroupBox.Size=this.preferredBounds.Size;
            this.netGroupBox.FlatStyle=FlatStyle.System;

		    //	Anchor
		    if(anchor!=0)
		    {
			    this.netGroupBox.Anchor=AnchorStyles.None;
			    
				if((this.anchor & JAnchor.Left)!=0)
					netGroupBox.Anchor|=AnchorStyles.Left;
				if((this.anchor & JAnchor.Top)!=0)
					netGroupBox.Anchor|=AnchorStyles.Top;
				if((this.anchor & JAnchor.Bottom)!=0)
					netGroupBox.Anchor|=AnchorStyles.Bottom;
				if((this.anchor & JAnchor.Right)!=0)
					netGroupBox.Anchor|=AnchorStyles.Right;
			}else{
				// Without an anchor attribute the group box is pinned top-left and does not
				// stretch.
				netGroupBox.Anchor=AnchorStyles.Top | AnchorStyles.Left;
			}
			
			// The children are initialised after the group box has its bounds, since they are
			// placed inside it.
			base.init();
		}

        /// <summary>
        /// Die vom .NET Framework für dieses JkControl benutzten .NET Forms Steuerelemente. 
        /// </summary>
		protected internal override Control[] NetControls
		{ get { return new Control[]{this.netGroupBox}; }}

        /// <summary>
        /// Der Container, in den Steuerelemente untergeordnet werden sollen.
        /// </summary>
		protected internal override Control NetContainerControl
		{	get { return this.netGroupBox;}}

        /// <summary>
        /// Das .NET Forms Steuerelement das dieses JGroupBox Steuerlement darstellt.
        /// </summary>
		public GroupBox NetGroupBox
		{	get { return this.netGroupBox;}}
	}
}
