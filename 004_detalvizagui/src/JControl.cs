/*
 * Base of a tree of controls described by XML. The constructor links each control to its parent
 * container. createFromXml reads bounds, the readonly flag, the id, and EventHandler and Anchor
 * elements. Event handlers are bound by reflection to methods of the EventHandlerInstance, which
 * is reached through the JForm property by walking up the parent chain. setControlData and
 * getControlData raise events that handlers can hook.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace de.talviza.gui
{
	public abstract class JControl
	{
		public event EventHandler SetControlDataCalled;
		public event EventHandler GetControlDataCalled;
		
		protected Rectangle boundsInUnit;
		protected JAnchor anchor;
		
		protected bool valueReadonly = false;
		protected Rectangle preferredBounds = new Rectangle(0,0,0,0);
		protected string id = null;
		
		protected JContainer parent;
		
		protected internal abstract Control[] NetControls { get; }

        /// <summary>
        /// Registering here puts every control created with a non-null parent into that parent's
        /// child list before createFromXml can run on it.
        /// </summary>
        public JControl(JContainer parent)
        {
        	this.parent = parent;
        	if ( parent != null ) {
        		parent.addChildControl(this);
        	}
        }
        
        protected internal virtual void init()
        {
        }
        
        protected virtual void createFromXml(XmlElement element)
        {
        	// Calculate preferredBounds
	        int x = int.Parse(element.GetAttribute("x"));
	        int y = int.Parse(element.GetAttribute("y"));
	        int width = int.Parse(element.GetAttribute("width"));
	        int height = int.Parse(element.GetAttribute("height"));
	        preferredBounds = new Rectangle(x, y, width, height);
	        
	        // Only the exact value "true" sets the flag, and nothing here clears it again.
	        if ( element.GetAttribute("readonly") == "true" ) {
	        	valueReadonly = true;
	        }
	        
	        if ( element.HasAttribute("id") ) {
	        	id = element.GetAttribute("id");
	        }
	        
	        // Register EventHandlers
        	XmlNodeList list = element.SelectNodes("EventHandler");
        	// Each handler is bound through JForm, so when this runs the control must already
        	// reach a JForm through its parents.
        	foreach ( XmlElement eventHandler in list ) {
	        	// control attribute is optional
	        	string referencedControl = null;
	        	if ( eventHandler.HasAttribute("control") ) {
	        		referencedControl = eventHandler.GetAttribute("control");
	        	}
	        	string eventName = eventHandler.GetAttribute("event");
	        	string methodName = eventHandler.GetAttribute("handler");
	        	
	        	registerEventHandler (referencedControl, eventName, methodName);
	        }
	        
        	// Anchor
	        XmlElement anchorElement = element.SelectSingleNode("Anchor") as XmlElement;
	        if ( anchorElement != null ) {
	        	if ( anchorElement.GetAttribute("left") == "true" ) {
	        		// Flags are ORed into the existing value, so left and bottom both "true" give
	        		// Left | Bottom; attributes that are absent add nothing.
	        		this.anchor |= JAnchor.Left;
	        	}
	        	if ( anchorElement.GetAttribute("top") == "true" ) {
	        		this.anchor |= JAnchor.Top;
	        	}
	        	if ( anchorElement.GetAttribute("right") == "true" ) {
	        		this.anchor |= JAnchor.Right;
	        	}
	        	if ( anchorElement.GetAttribute("bottom") == "true" ) {
	        		this.anchor |= JAnchor.Bottom;
	        	}
	        }
        }
        
        public virtual void setControlData()
        {
        	if ( SetControlDataCalled != null ) {
        		SetControlDataCalled (this, new EventArgs());
        	}
        }
        
        public virtual void getControlData()
        {
        	if ( GetControlDataCalled != null ) {
        		GetControlDataCalled (this, new EventArgs());
        	}
        }
        
        /// <summary>
        /// A null name means the control itself. The base knows no other names, so handlers that
        /// name a control are skipped unless a subclass resolves that name.
        /// </summary>
        protected virtual object getControlObject(string sControl)
        {
        	if ( sControl == null ) {
        		return this;
        	}
        	
        	return null;
        }
        
        /// <summary>
        /// Looks up the event by name on the runtime type of the resolved object and binds it to an
        /// instance method named sHandler. A missing event or instance skips registration silently;
        /// a failed bind shows a message box and registers nothing.
        /// </summary>
        private void registerEventHandler (string sControl, string sEvent, string sHandler)
        {
        	object control = getControlObject(sControl);
        	if ( control != null ) {
        		object instance = this.JForm.EventHandlerInstance;
				Type t = control.GetType();
				EventInfo eventInfo = t.GetEvent(sEvent);
				if ( instance != null && eventInfo != null ) {
					Delegate e = null;
					try {
						e = Delegate.CreateDelegate(eventInfo.EventHandlerType, instance, sHandler);
					} catch ( Exception ex ) {
						MessageBox.Show ("Beim Registrieren des Event-Handlers '" + sHandler + "' ist ein Fehler aufgetreten: " + ex.ToString());
						return;
					}
					
					eventInfo.AddEventHandler(control, e);
				}
			}
        }
        
        /// <summary>
        /// A null id matches a control that has no id, so getJControl(null) can return such a
        /// control.
        /// </summary>
        public virtual JControl getJControl(string id)
        {
        	if ( this.id == id ) {
        		return this;
        	}
        	
        	return null;
        }
        
        // layout
        public virtual void layout (double xPixelPerUnit, double yPixelPerUnit)
        {
        }
        
        // properties
        public string Id {
        	get { return id; }
        }
        
        public virtual JForm JForm {
        	get {
        		if ( parent != null ) {
        			return parent.JForm;
        		}
        		
        		return null;
        	}
        }
        
        protected virtual bool IsContainer {
        	get { return false; }
        }
        
        /// <summary>
        /// Gives only the width and height from the XML; x and y stay in preferredBounds.
        /// </summary>
        public Size PreferredSize {
        	get { return this.preferredBounds.Size; }
        }
	}
}
