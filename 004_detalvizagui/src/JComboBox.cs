using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using de.talviza.pd.janusServerProxy;


namespace de.talviza.gui
{
    /// <summary>
    /// Ein Steuerelement das eine Kombination von Label und zugehöriger DropDownListBox enthält.
    /// </summary>
	public class JComboBox:SingleObjectBoundControl
	{
		/// <summary>
		/// Das .NET Forms Steuerelement, das als Label angezeigt wird.
		/// </summary>
		private Label netLabel;

		/// <summary>
		/// Das .NET Forms Steuerelement, das die Kombination darstellt.
		/// </summary>
		private ComboBox netComboBox;

		/// <summary>
		/// Die Breite des Labels.
		/// </summary>
		private int labelWidth;

        /// <summary>
        /// Die aus einem XmlElement instantiierte LabeledDropDownlistBox.
        /// </summary>
        /// <param name="element">Das XmlElement aus dem die jeweilige JControl-Instanz instantiiert werden soll.</param>
        /// <param name="parent">Der enthaltende Container.</param>
        /// <returns>Eine JComboBox-Instanz.</returns>
		internal static JComboBox createJComboBoxFromXml(XmlElement element,JContainer parent)
		{
			JComboBox jComboBox=new JComboBox(parent);
			jComboBox.createFromXml(element);
			return jComboBox;
		}

        /// <summary>
        ///  Erstellt eine JComboBox-Instanz.
        /// </summary>
        /// <param name="parent"></param>
		private JComboBox(JContainer parent):base(parent)
		{
            this.netLabel=new System.Windows.Forms.Label();
			this.netComboBox=new System.Windows.Forms.ComboBox();
		}

		/// <summary>
		/// 	Erstellt ein LabeledComboBox aus einem XmlElement.
		/// </summary>
		/// <param name="element">Das XmlElement aus dem die jeweilige JControl-Instanz instantiiert werden soll.</param>
		protected override void createFromXml(XmlElement element)
		{
			// labelWidth is required; a missing or non-numeric attribute makes int.Parse throw.
			this.labelWidth=int.Parse(element.GetAttribute("labelWidth"));
			base.createFromXml(element);
		}

        /// <summary>
        /// Initialisiert die JComboBox.
        /// </summary>
		protected internal override void init()
		{
			base.init();

			//	Label
			if(labelWidth>=this.preferredBounds.Size.Width)
				this.labelWidth=this.preferredBounds.Width-1;
				
            this.netLabel.TextAlign=ContentAlignment.MiddleLeft;
			this.netLabel.Location=this.preferredBounds.Location;
		    this.netLabel.Size=new Size(labelWidth,this.preferredBounds.Size.Height);
			this.netLabel.Text=this.JForm.PDMeta.getErgname(this.PDObject.Id,this.modelAttribut);
            this.netLabel.FlatStyle=FlatStyle.System;

		    //	ComboBox
		    this.netComboBox.DropDownStyle=ComboBoxStyle.DropDownList; // Combobox nicht editierbar
            // The combo box starts right after the label and takes the rest of the width, for
            // example x 10 and label 80 put it at x 90.
            this.netComboBox.Location=new Point(this.preferredBounds.Location.X+this.labelWidth,this.preferredBounds.Location.Y);
            this.netComboBox.Size=new Size(this.preferredBounds.Size.Width-this.labelWidth,this.preferredBounds.Size.Height);

			//	Anchor
			if(this.anchor!=0)
			{
				this.netLabel.Anchor=AnchorStyles.None;
				this.netComboBox.Anchor=AnchorStyles.None;

				if((this.anchor & JAnchor.Left)!=0)
				{
					this.netLabel.Anchor|=AnchorStyles.Left;
					this.netComboBox.Anchor|=AnchorStyles.Left;
				}
				if((this.anchor & JAnchor.Top)!=0)
				{
					this.netLabel.Anchor|=AnchorStyles.Top;
					this.netComboBox.Anchor|=AnchorStyles.Top;
				}
				if((this.anchor & JAnchor.Bottom)!=0)
				{
					this.netLabel.Anchor|=AnchorStyles.Bottom;
					this.netComboBox.Anchor|=AnchorStyles.Bottom;
				}
				// Only the combo box follows the right edge, so a wider dialog stretches the input
				// field and not the label.
				if((this.anchor & JAnchor.Right)!=0)
				{
					this.netComboBox.Anchor|=AnchorStyles.Right;
				}
			}
		}

        /// <summary>
        /// Legt die zur Verfügung stehenden Listeneinträge anhand der Enumerationskonstanten des Attributtyps fest.
        /// </summary>
        public override void setControlData()
        {
            if(this.BoundToObject)
            {
				// The attribute type is looked up on the current base object, and its enumeration
				// constants fill the list.
				string typeTriple=  this.JForm.PDMeta.getType(this.JForm.BaseObject.Id,this.modelAttribut); // Typtripel für das derzeitige Objekt lesen
				string[] constants;
				int[] typeIds,clientFlag;

				this.JForm.PDMeta.PDClass.getGlobalEnumConst(typeTriple,out constants,out typeIds,out clientFlag,this.JForm.BaseObject.ClientInfo);

            	// The list is cleared first, so repeated loads after Apply do not duplicate
            	// entries.
            	netComboBox.Items.Clear(); // Eintragsliste löschen
            	
            	foreach(string tmpStr in constants)
            	    netComboBox.Items.Add(tmpStr); //decodierten Listeninhalt in die Combobox kopieren

            	// Selects the object's value; a value that is not in the list selects nothing.
            	netComboBox.SelectedIndex=netComboBox.Items.IndexOf(this.PDObject.getAttribute(this.modelAttribut));
            }

			// The entries are filled before the base class runs its own data step.
			base.setControlData();
        }

        /// <summary>
        /// Liest die Daten des Steuerelements ein.
        /// </summary>
        public override void getControlData()
        {
			// Read-only or unbound controls, and a list without a choice, write nothing back.
			if(this.BoundToObject && !this.valueReadonly && this.netComboBox.SelectedItem!=null)
			{
				this.PDObject.setAttribute(this.modelAttribut,(string)this.netComboBox.SelectedItem);
			}
			base.getControlData();
        }

        /// <summary>
        /// Die vom Steuerelement genutzten .NET Forms Steuerelemente.
        /// </summary>
        protected internal override Control[] NetControls
        {
            get { return new Control[]{this.netLabel,this.netComboBox}; }
        }

        /// <summary>
        /// Das ComboBox Steuerelement.
        /// </summary>
        public ComboBox NetComboBox
        {
            get { return this.netComboBox;}
        }

        /// <summary>
        /// Das Label Steuerelement.
        /// </summary>
        public Label NetLabel
        {
            get { return this.netLabel;}
        }
	}
}
