using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using de.talviza.pd.janusServerProxy;


namespace de.talviza.gui
{
    /// <summary>
    /// Ein Steuerelement, das eine Kombination aus Label und zugehörigem Eingabefeld darstellt.
    /// </summary>
	public class LabeledTextField:SingleObjectBoundControl
	{
        /// <summary>
        /// Die aus einem XmlElement instantiierte LabeledTextField.
        /// </summary>
        /// <param name="element">Das XmlElement aus dem die jeweilige JControl-Instanz instantiiert werden soll.</param>
        /// <param name="parent">Der enthaltende Container.</param>
        /// <returns>Eine .NET Eingabekombinationsfeld-Instanz.</returns>
		internal static LabeledTextField createLabeledTextFieldFromXml(XmlElement element,JContainer parent)
		{
			LabeledTextField labeledTextField=new LabeledTextField(parent);
			labeledTextField.createFromXml(element);
			return labeledTextField;
		}

		/// <summary>
        ///  Erstellt eine LabeledTextField-Instanz.
		/// </summary>
		/// <param name="parent"></param>
		private LabeledTextField(JContainer parent):base(parent)
		{
			this.netTextBox=new System.Windows.Forms.TextBox();
			this.netLabel=new System.Windows.Forms.Label();
		}

		/// <summary>
		/// 	Erstellt ein LabeledTextField aus einem XmlElement.
		/// </summary>
		/// <param name="element">Das XmlElement aus der der JControl instantiiert werden soll.</param>
		protected override void createFromXml(XmlElement element)
		{
			// labelWidth is required; int.Parse throws on a missing or non-numeric value.
			this.labelWidth=int.Parse(element.GetAttribute("labelWidth"));
			base.createFromXml(element);
		}


        /// <summary>
        /// 	Fordert das .Netz Steuerelement dazu auf seine Größe zu bestimmen.
        /// </summary>
        /// <param name="xPixelPerUnit">Pixel pro Einheit auf der x-Achse</param>
        /// <param name="yPixelPerUnit">Pixel pro Einheit auf der y-Achse</param>
	    public override void layout(double xPixelPerUnit, double yPixelPerUnit)
	    {
	    }

        /// <summary>
        /// Initialisiert das JControl.
        /// </summary>
		protected internal override void init()
		{
			base.init();

			//	Label
			if(this.labelWidth>=this.preferredBounds.Size.Width)
				this.labelWidth=this.preferredBounds.Width-1;
				
            this.netLabel.TextAlign=ContentAlignment.MiddleLeft;
			this.netLabel.Location=this.preferredBounds.Location;
		    this.netLabel.Size=new Size(labelWidth,this.preferredBounds.Size.Height);
			this.netLabel.Text=this.JForm.PDMeta.getErgname(this.PDObject.Id,this.modelAttribut);
            this.netLabel.FlatStyle=FlatStyle.System;

		    //	TextBox
            this.netTextBox.Location=new Point(this.preferredBounds.Location.X+this.labelWidth,this.preferredBounds.Location.Y);
            this.netTextBox.Size=new Size(this.preferredBounds.Size.Width-this.labelWidth,this.preferredBounds.Size.Height);

			TypeFlag typeFlags;
			
			// The type flags are read only for editable fields; fields with the CStrValVariable
			// flag get a yellow background.
			if(!this.valueReadonly)
			{
				this.JForm.PDMeta.getTypeId(this.JForm.BaseObject.Id,this.modelAttribut,out typeFlags);

				if((typeFlags & TypeFlag.CStrValVariable)!=0)
					netTextBox.BackColor=Color.FromArgb(255,255,100);
			}

			//	Anchor
			if(this.anchor!=0)
			{
				this.netLabel.Anchor=AnchorStyles.None;
				this.netTextBox.Anchor=AnchorStyles.None;

				if((this.anchor & JAnchor.Left)!=0)
				{
					this.netLabel.Anchor|=AnchorStyles.Left;
					this.netTextBox.Anchor|=AnchorStyles.Left;
				}
				if((this.anchor & JAnchor.Top)!=0)
				{
					this.netLabel.Anchor|=AnchorStyles.Top;
					this.netTextBox.Anchor|=AnchorStyles.Top;
				}
				if((this.anchor & JAnchor.Bottom)!=0)
				{
					this.netLabel.Anchor|=AnchorStyles.Bottom;
					this.netTextBox.Anchor|=AnchorStyles.Bottom;
				}
				// Only the text box follows the right edge, so the label keeps its width when the
				// dialog grows.
				if((this.anchor & JAnchor.Right)!=0)
				{
					this.netTextBox.Anchor|=AnchorStyles.Right;
				}
			}

			if(valueReadonly)
				netTextBox.ReadOnly=true;
		}

		/// <summary>
		/// Tragt den der Textlabel an das vom Steuerlement dargestellte Attribut entsprechenden Wert ein.
		/// </summary>
		public override void setControlData()
		{
			if(this.BoundToObject)
			{
				this.netTextBox.Text=this.PDObject.getAttribute(this.modelAttribut);
			}
			
			base.setControlData();
		}

        /// <summary>
        /// Liest den in dem .NET Forms Element für das Texteingabefeld aktuell stehenden Wert ein.
        /// </summary>
		public override void getControlData()
		{
			// Read-only or unbound fields are never written back into the transaction object.
			if(this.BoundToObject && !this.valueReadonly)
			{
				// PDObject is the copy current since the last Apply, kept up to date by the
				// BaseObjectChanged handler.
				this.PDObject.setAttribute(this.modelAttribut,this.netTextBox.Text);
			}
			
			base.getControlData();
		}

        /// <summary>
        /// The names NetTextBox and NetLabel give access to the inner controls; other names are
        /// passed to the base class.
        /// </summary>
        protected override object getControlObject(string sControl)
        {
            if(sControl=="NetTextBox")
                    return this.NetTextBox;

            if(sControl=="NetLabel")
                return this.NetLabel;

            return base.getControlObject(sControl);
        }

        /// <summary>
         /// Die .NET Forms Steuerelemente die dieses Janus-Steuerlement implementieren. 
        /// </summary>
        protected internal override Control[] NetControls
        {
            get { return new Control[]{this.netLabel,this.netTextBox}; }
        }

        /// <summary>
        /// Gibt das Eingabefeld des Steuerelements zurück.
        /// </summary>
        public TextBox NetTextBox
        {
            get { return this.netTextBox;}
        }

        /// <summary>
        /// Gibt das Labelerlement des Steuerelements zurück.
        /// </summary>
        public Label NetLabel
        {
            get { return this.netLabel;}
        }

        #region private Attribute 

		/// <summary>
		/// Das .NET Forms Steuerelement, die als Label angezeigt wird.
		/// </summary>
		private Label netLabel;

		/// <summary>
		/// Das .NET Forms Steuerelement, das im Dialog dargestellt wird.
		/// </summary>
		private TextBox netTextBox;

		/// <summary>
		/// Die Breite des im Steuerelement dargestellten Labels.
		/// </summary>
		private int labelWidth;

	    #endregion
	}
}
