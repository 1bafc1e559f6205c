using System.Xml;
using de.talviza.pd.janusServerProxy;

namespace de.talviza.gui
{
	/// <summary>
    /// Ein von dieser Klasse abgeleitetes JControl bezieht sich immer auf genau ein PD-Objekt.
    /// </summary>
    public abstract class SingleObjectBoundControl:ObjectBoundControl
    {
        protected string modelAttribut;
        /// <summary>
        /// Ein boolscher Wert der angibt ob dieses Steuerelemeement die PD-Daten zum anzuzeigenden Attribut bezieht.
        /// </summary>
		private bool  boundToObject;

        /// <summary>
        /// Das PD-Objekt aus dem Steuerelement die Werte bezieht.
        /// </summary>
        private PDObject pdObject;

        /// <summary>
        /// Erstellt ein SingleObjectBoundControl.
        /// </summary>
        /// <param name="parent">Das die Kind-Instanz enthaltende Steuerelement.</param>
		protected SingleObjectBoundControl(JContainer parent):base(parent)
		{
		}

        /// <summary>
        ///  Erstellt ein SingleObjectBoundControl aus einem XmlElement.
        /// </summary>
        /// <param name="element">Das XmlElement aus der die jeweilige JControl-Instanz instantiiert werden soll.</param>
	    protected override void createFromXml(XmlElement element)
    	{
           // Without modelAttribute the control stays unbound and reads or writes no object data.
           if(element.HasAttribute("modelAttribute"))
           {
              this.modelAttribut=element.GetAttribute("modelAttribute");
              this.boundToObject=true;
           }

    	   // The subclass attributes are read first, then the common ones in the base class.
    	   base.createFromXml(element);
    	}

        /// <summary>
        /// Initialisiert das SingleObjectBoundControl.
        /// </summary>
        protected internal override void init()
        {
        	base.init();

            //	Wenn ein anzuzeigendes Modelattrbut gesetzt wurde, wird bei der Initialisierung nach dem zugehörigen PD-Objekt gefragt.
            if(this.boundToObject)
            {
                // The transaction copy is taken at init time; if the edit lock was refused, it is
                // the original, which is only shown.
                this.pdObject=this.JForm.BaseObject;
          	    // The subscription keeps the control pointed at the newest copy after each Apply.
          	    this.JForm.BaseObjectChanged+=new JForm.BaseObjectChangedEventHandler(this.handleJFormBaseObjectChanged);
            }
        }

        /// <summary>
        /// Tritt am JForm-Objekt das zum Dialog gehört auf und ermöglicht dem SingleObjectBoundControl das anzuzeigende PD-Objekt dynamisch zu verändern.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void handleJFormBaseObjectChanged(object sender, JForm.BaseObjectChangedEventArgs e)
        {
      	   this.pdObject=e.BaseObject;
        }


        /// <summary>
		/// Das PD-Objekt aus dem das Steuerelement die Werte bezieht.
		/// </summary>
        internal PDObject PDObject
        {
	        get { return this.pdObject;}
	        set { this.pdObject=value;}
        }

        /// <summary>
        /// Gibt an ob das Steuerelement auf ein PD-Objekt bezogen ist.
        /// </summary>
        public bool BoundToObject
        {
	        get { return boundToObject; }
        }
    }
}
