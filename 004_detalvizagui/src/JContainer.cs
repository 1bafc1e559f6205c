/*
 * Holds child controls built from XML and passes work down to them. createFromXml builds one child
 * for each known child element, passing this container as the parent, and then reads the
 * container's own attributes through the base. init first places every child's NetControls into
 * NetContainerControl and then initialises each child. Data transfer calls and id lookup walk the
 * children in the order they were added.
 */
using System.Xml;
using System.Collections;
using System.Windows.Forms;

namespace de.talviza.gui
{
	public abstract class JContainer : JControl
	{
		/// <summary>
		/// Kept in the order children were added; init, data transfer and getJControl all iterate
		/// in this order.
		/// </summary>
		protected ArrayList childControls = new ArrayList();
		
		protected internal abstract Control NetContainerControl { get; }

        public JContainer(JContainer parent) : base (parent)
        {
        }
        
        public override void layout (double xPixelPerUnit, double yPixelPerUnit)
        {
        }
        
        /// <summary>
        /// Every child's controls are added before any child's init runs, so a child's init finds
        /// all its siblings already placed in the container.
        /// </summary>
        protected internal override void init()
        {
        	foreach ( JControl c in childControls ) {
        		NetContainerControl.Controls.AddRange(c.NetControls);
        	}
        	
        	foreach ( JControl c in childControls ) {
        		c.init();
        	}
        }
        
        public override void setControlData()
        {
        	foreach ( JControl c in childControls ) {
        		c.setControlData();
        	}
        }
        
        public override void getControlData()
        {
        	foreach ( JControl c in childControls ) {
        		c.getControlData();
        	}
        }

        protected override void createFromXml(System.Xml.XmlElement element)
        {        
	        // childControls
	        foreach (XmlElement childElement in element.SelectNodes("*")) {
	        	// Elements with other names, such as EventHandler or Anchor, are skipped here and
	        	// left to the base call.
	        	if ( childElement.LocalName == "LabeledTextField" ) {
	        		LabeledTextField.createLabeledTextFieldFromXml(childElement, this);
	        	} else if ( childElement.LocalName == "ComboBox" ) {
	        		JComboBox.createJComboBoxFromXml(childElement, this);
	        	} else if ( childElement.LocalName == "Button" ) {
	        		JButton.createJButtonFromXml(childElement, this);
	        	} else if ( childElement.LocalName == "GroupBox" ) {
	        		JGroupBox.createJGroupBoxFromXml(childElement, this);
	        	}
	        }
	        
	        base.createFromXml(element);
        }
        
        public void addChildControl (JControl childControl)
        {
        	this.childControls.Add(childControl);
        }
        
        /// <summary>
        /// Searches depth-first, and a match anywhere below wins over this container's own id. For
        /// example, a container and its child that both have id "a" yield the child.
        /// </summary>
        public override JControl getJControl(string id)
        {
        	foreach ( JControl childControl in childControls ) {
        		JControl c = childControl.getJControl(id);
        		if ( c != null ) {
        			return c;
        		}
        	}
        	
        	return base.getJControl(id);
        }
        
        protected internal override Control[] NetControls {
        	get { return new Control[0]; }
        }
        
        protected override bool IsContainer {
        	get { return true; }
        }
	}
}
