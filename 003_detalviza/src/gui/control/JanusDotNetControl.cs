using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.IO;

using de.talviza.pd.janusServerProxy;

namespace de.talviza.gui.control {
    /// <summary>
    /// This class implements a userControl providing mapping of janus-objects
    /// to windows-controls. it takes an xml-configuration-file as input,
    /// which has to comply to the dtd 'dotNetControlAttributeMapping.dtd'.
    /// </summary>
    public class JanusDotNetControl : System.Windows.Forms.UserControl, IMappingObject, IAttributeMapping {
        private JanusDotNetControlContainer dotNetControlContainer;
        private System.ComponentModel.Container components;

        private Boolean updateSuspended = false;

        private XmlElement xmlControlData = null;

        private System.Collections.ArrayList attributeMappings = new System.Collections.ArrayList();

        private IDotNetControlEventHandler dotNetControlEventHandler = null;

        private String idControl = "";
        private String controlName = "";
        private Object referenceObject = null;

        private PDMeta pdMeta = null;
        private ClientInfo clientInfo = null;

        private String idMappingObject = "";
        private System.Collections.ArrayList controlAttributeMappings = new System.Collections.ArrayList();
        private System.Collections.ArrayList containingCollections = new System.Collections.ArrayList();
        private Boolean controlModified = false;
        private ArrayList janusContextMenuEntries = new ArrayList();
        private ArrayList janusContextMenuIds = new ArrayList();
        /// <summary>
        /// Shared by every instance, so ids handed out by createNewObject are unique across all
        /// controls in the process: "NEW_0", then "NEW_1", and so on.
        /// </summary>
        private static long newMappingObjectsCount = 0; // doesn't need to be per control

        private System.Collections.ArrayList mappingObjects = new System.Collections.ArrayList();
        public event EventHandler ContainerWindowMinimized;

        protected internal JanusDotNetControl() {
            // this call is required by the windows form designer.
            InitializeComponent();
        }

        /// <summary>
        /// pdMeta and clientInfo are created by this control in initControl, so it disposes them.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (pdMeta != null) {
                    pdMeta.Dispose();
                }
                if (clientInfo != null) {
                    clientInfo.Dispose();
                }
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// two-step-process: 
        /// first the 'dotNetControlAttributeMapping.xml' is loaded and validated against the dtd 'dotNetControlAttributeMapping.dtd'.
        /// this xml-file contains the definitions of the individual attribute-mappings.
        /// second: from the 'dotNetControlMapping.xml'-file (validated against the 'dotNetControlMapping.dtd') the individual
        /// attribute-mappings (elements 'AttributeMapping') are retrieved.
        /// </summary>
        /// <param name="applicationPath"></param>
        internal void createAttributeMappings(String applicationPath) {

            // 1. process: load attribute-mapping-xml-file
            XmlDocument xmldoc = new XmlDocument();
            XmlTextReader xtr = new XmlTextReader(applicationPath + "/dotNetControlAttributeMapping.xml");
            // The DTD beside the mapping file is read through this resolver; Mono sets none by default.
            xtr.XmlResolver = new XmlUrlResolver();
            XmlValidatingReader validatingReader = new XmlValidatingReader(xtr);
            // Validation problems are only shown in a message box and do not stop the load. Only a
            // malformed document raises XmlException.
            validatingReader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
            try {
                xmldoc.Load(validatingReader);
            }
            catch(XmlException xmlEx) {
                xtr.Close();
                MessageBox.Show(xmlEx.Message);
                // The parser message is shown to the user first, because the thrown exception
                // carries no detail.
                throw new CreateFromXmlException();
            }
            finally {
                xtr.Close();
            }

            // select the node, which contains the attribute-mappings
            StringBuilder xPathSearchId = new StringBuilder();

            // controlName and idControl are inserted between single quotes as they are. If
            // idControl is empty, only the control name is matched and the first such element
            // wins.
            xPathSearchId.Append("//ControlAttributeMappings[@control='" + controlName + "'");
            if(idControl != "") {
                xPathSearchId.Append(" and @controlId='");
                xPathSearchId.Append(idControl);
                xPathSearchId.Append("'");
            }
            xPathSearchId.Append("]");
            XmlNode mappingNode = xmldoc.DocumentElement.SelectSingleNode(xPathSearchId.ToString());
            // If the mapping file has no section for this control, creation fails, even though the
            // file itself loaded.
            if(mappingNode == null) {
                throw new CreateFromXmlException();
            }

            // create the Mapping-objects
            IEnumerator mapping_enum = mappingNode.ChildNodes.GetEnumerator();
            while(mapping_enum.MoveNext()) {
                XmlNode child = (XmlNode)mapping_enum.Current;
                // Every child node of the matching section is passed to
                // AttributeMapping.createFromXml, in document order.
                addAttributeMapping(AttributeMapping.createFromXml(child, this, null));
            }
        }

        /**
         * takes an xml-document that contains all user-relevant data
         * for the controls present in this dotNetControl; fills the controls accordingly 
         */
        internal void setControlDataFromXml(String xmlData, String oidReferenceObject) {
            // While suspended, incoming data is dropped entirely, not queued. Nothing is cleared
            // and the previous objects and XML stay in place.
            if(updateSuspended) {
                return;
            }

            // first: iterate over all mappingObjects and remove them from their containing collections
            foreach (IMappingObject obj in mappingObjects) {
                foreach (IList coll in obj.ContainingCollections) {
                    coll.Remove(obj);
                }
            }

            mappingObjects.Clear();
            referenceObject = null;

            XmlDocument xmldoc = new XmlDocument();
            XmlTextReader xtr = new XmlTextReader(new StringReader(xmlData));
            XmlValidatingReader reader = new XmlValidatingReader(xtr);
            reader.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
            try {
                xmldoc.Load(reader);
            }
            catch(XmlException) {
                xtr.Close();
                return; // xml was corrupt or contained no data
            }
            xtr.Close();

            // Later edits, inserts and removals all work on this element. getControlDataAsXml
            // serialises its owner document.
            xmlControlData = xmldoc.DocumentElement;

            handleBeforeMapping();

            foreach(AttributeMapping mapping in attributeMappings) {
                try {
                    // A failing mapping is reported and skipped, and the remaining mappings still
                    // run. This means a load can finish with only part of the data mapped.
                    mapping.startMapping(xmlControlData, oidReferenceObject);
                }
                catch(Exception e) {
                    MessageBox.Show("Exception in JanusDotNetControl.setControlDataFromXml(): " + e.ToString());
                }
            }

            setControlData();

            handleAfterMapping();

            // Reset after setControlData and the AfterMapping handlers. Values written while
            // filling the controls therefore do not count as user edits.
            controlModified = false;

            // The cursor is hidden during the repaint and shown again afterwards. Hide and Show
            // are counted, so they must stay paired.
            Cursor.Hide();
            this.Refresh();
            Cursor.Show();
        }

        /// <summary>
        /// called when control is initialized, can be overridden in subclasses
        /// </summary>
        protected internal virtual void initControl() {
            if(dotNetControlEventHandler != null) {
                // pdMeta and clientInfo are only created when the event handler was set before
                // initControl runs. Until then PDMeta and ClientInfo are null.
                pdMeta = new PDMeta(dotNetControlEventHandler.getPDMeta());
                clientInfo = new ClientInfo(dotNetControlEventHandler.getClientInfo());
            }
        }

        /// <summary>
        /// fill controls with data, 
        /// must be implemented by customized JanusDotNetControls 
        /// </summary>
        public virtual void setControlData() {
            /* implement in subclass */
        }

        /// <summary>
        /// notify control with arbitrary data
        /// </summary>
        public virtual Boolean notifyControl(String notification) {
            return false;
        }
        
        /// <summary>
        /// retrieves the actual state of the gui (controls and assigned values)
        /// </summary>
        /// <param name="xmlData"></param>
        internal void getControlDataAsXml(out String xmlData) {
            // The subclass must push control values into its mapping objects first. applyObjects
            // then copies those objects into the XML.
            getControlData();

            if(xmlControlData != null) {
                // this maps all attributes found to the respective janus-attributes
                foreach (AttributeMapping mapping in attributeMappings) {
                    mapping.applyObjects(xmlControlData, null, false);
                }

                // return the result
                StringWriter sw = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(sw);
                writer.Formatting = System.Xml.Formatting.Indented;
                xmlControlData.OwnerDocument.WriteTo(writer);
                writer.Flush();
                xmlData = sw.GetStringBuilder().ToString();
            }
            else {
                // An empty string means no data has been loaded yet. It does not mean an empty
                // document.
                xmlData = ""; // there is no dotNetControlObject available -> return an empty string
            }
        }

        /// <summary>
        /// fetches the actual data from the controls to the respective janus-object-attributes;
        /// must be implemented by customized JanusDotNetControls 
        /// </summary>
        public virtual void getControlData() {
            /* implement in subclass */
        }

        /// <summary>
        /// updates the XML-data-structure within the container of this 'dotNetControl', based on the actual values on the GUI.
        /// </summary>
        public void updateData() {
            if(dotNetControlContainer != null) {
                dotNetControlContainer.update();
            }
        }

        /// <summary>
        /// saves the XML-data in the server and reloads when finished
        /// </summary>
        public void apply() {
            if(dotNetControlEventHandler != null) {
              dotNetControlEventHandler.handleApply();
            }
        }

        /// <summary>
        /// returns the mapping-object with a specified id
        /// </summary>
        public IMappingObject findMappingObject(String sOid) {
            foreach(IMappingObject mappingObject in mappingObjects) {
                // Ids are compared with ordinal string equality, so "M_" prefixed XML ids never
                // match here.
                if(mappingObject.ObjectId == sOid) {
                    return mappingObject;
                }
            }
            return null;
        }

        /// <summary>
        /// searches node in XML-tree
        /// </summary>
        internal XmlNode findMappingObjectInXmlTree(String sOid, String sRelationsRole) {
            StringBuilder xPathSearchString = new StringBuilder();
            // Mapping ids in the XML carry the prefix "M_" in front of the object id. The object
            // must also already contain a relation element with the given role, otherwise null is
            // returned.
            xPathSearchString.Append("//object[@__MappingId=\"M_");
            xPathSearchString.Append(sOid);
            xPathSearchString.Append("\" and relation[@role=\"");
            xPathSearchString.Append(sRelationsRole);
            xPathSearchString.Append("\"]]");
            return xmlControlData.SelectSingleNode(xPathSearchString.ToString());
        }

        /// <summary>
        /// called from JanusDotNetControlContainer
        /// </summary>
        /// <param name="oidReferenceObject"></param>
        public void changeReferenceObject(String oidReferenceObject) {
            // Only the first object with this id becomes the reference object. An unknown id
            // changes nothing.
            foreach (IMappingObject mappingObject in mappingObjects) {
                if (mappingObject.ObjectId == oidReferenceObject) {
                    referenceObject = mappingObject;
                    changeReferenceObject(referenceObject);
                    break;
                }
            }
        }

        /// <summary>
        /// must be implemented by customized JanusDotNetControls that are part
        /// of views with multiple mapping objects or views that can be embedded as 
        /// subviews on the client, since the container window then must ask the control
        /// initially which object is to be associated with it.
        /// </summary>
        public virtual void changeReferenceObject(Object refObject) {
        }

        /// <summary>
        /// adds the Janus-Context-Menu-Items to the given context-menu
        /// </summary>
        /// <param name="oidObject"></param>
        /// <param name="contextMenu"></param>
        public void addJanusContextMenuItems(String oidObject, ContextMenu contextMenu) {
            // Both lists are rebuilt for every menu. Items from an earlier menu are no longer
            // found and are ignored when clicked.
            janusContextMenuEntries.Clear();
            janusContextMenuIds.Clear();
            if(dotNetControlEventHandler != null) {
                IContextMenuEntry[] menuEntries;
                dotNetControlEventHandler.getJanusContextMenuEntries(oidObject, out menuEntries);
                if(menuEntries != null && menuEntries.Length > 0) {
                    if(contextMenu.MenuItems.Count > 0) {
                        // A separator is added only when the menu already has items of its own.
                        contextMenu.MenuItems.Add("-");
                    }
                    foreach(IContextMenuEntry entry in menuEntries) {
                        MenuItem item = contextMenu.MenuItems.Add(entry.Text, new EventHandler(handleContextMenuEntrySelected));
                        janusContextMenuEntries.Add(item);
                        janusContextMenuIds.Add(entry.EntryId);
                    }
                }
            }
        }

        public void showDotNetViewForObject(IMappingObject viewObject, string idControl) {
            if(dotNetControlEventHandler != null) {
                string sOid = viewObject.ObjectId;
                // Objects without an id are not shown, and no request is sent.
                if(sOid != "") {
                    dotNetControlEventHandler.showDotNetViewForObject(sOid, idControl);
                }
            }
        }
        
        public void showDotNetViewForObject(PDObject pdObject, string idControl) {
            if(dotNetControlEventHandler != null) {
                if (pdObject.OID != "") {
                    dotNetControlEventHandler.showDotNetViewForObject(pdObject.OID, idControl);
                }
            }
        }

        /// <summary>
        /// signals the container-window that the user has modified data on this control;
        /// </summary>
        public void setModified() {
            setModified(null, null);
        }

        private void setModified(IMappingObject modifiedObj, string attribute) {
            if(dotNetControlEventHandler != null) {
                if(modifiedObj != null) {
                    // A missing attribute name is sent as an empty string, never as null.
                    dotNetControlEventHandler.handleControlModified(modifiedObj.ObjectId, attribute != null ? attribute : "");
                }
                else {
                    dotNetControlEventHandler.handleControlModified("", "");
                }
            }
            controlModified = true;
        }

        /// <summary>
        /// returns the Janus-Attribute corresponding to propName,
        /// given the first attribute-mapping for this object
        /// </summary>
        /// <param name="mappingObj"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public String getJanusAttributeForProperty(IMappingObject mappingObj, String propName) {
            // Only the object's first attribute mapping is consulted. An empty string means no
            // mapping or no matching property.
            if(mappingObj.ObjectAttributeMappings.Length > 0) {
                AttributeMapping mapping = mappingObj.ObjectAttributeMappings[0];
                foreach (AttributeMapping.MappingItem item in mapping.MappingItems) {
                    if(item.PropertyName == propName) {
                        return item.JanusAttributeName;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Creates a new object that will be stored in Janus when this dotnet
        /// control finished. Returns null in case of failure.
        /// </summary>
        public IMappingObject createNewObject(IMappingObject parentObject, String roleName) {
            return createNewObject(parentObject, roleName, null);
        }

        /// <summary>
        /// Creates a new object that will be stored in Janus when this dotnet
        /// control finished. Returns null in case of failure.
        /// </summary>
        public IMappingObject createNewObject(IMappingObject parentObject, String roleName, String derivedJanusClass) {

            // search the attributeMapping by the given relationRole in the childMappings of all attributeMappings
            AttributeMapping relationAttributeMapping = null;
            // The mappings of all of the parent's attribute mappings are searched together. The
            // first child mapping with a matching role wins.
            ArrayList allChildMappings = new ArrayList();
            foreach (AttributeMapping m in parentObject.ObjectAttributeMappings) {
                allChildMappings.AddRange(m.ChildMappings);
            }
            foreach (AttributeMapping childMapping in allChildMappings) {
                if (childMapping.JanusRelationRole == roleName) {
                    relationAttributeMapping = childMapping;
                    break;
                }
            }
            if (relationAttributeMapping == null) {
                return null;
            }

            // how is the name of the class in the view and how must it appear in the xml?
            string mappingTypeName = null;
            string newObjectJanusClass = null;
            if (derivedJanusClass != null) {
                // A derived class is only accepted if the relation mapping lists it. An unknown
                // class returns null and nothing is changed.
                if (relationAttributeMapping.DerivedMappingTypes.ContainsKey(derivedJanusClass)) {
                    mappingTypeName = (relationAttributeMapping.DerivedMappingTypes[derivedJanusClass]) as String;
                    newObjectJanusClass = derivedJanusClass;
                }
                else {
                    return null;
                }
            }
            else {
                mappingTypeName = relationAttributeMapping.MappingType.FullName;
                newObjectJanusClass = relationAttributeMapping.JanusClass;
            }

            // instantiate new object
            IMappingObject newMappingObject = null;
            try {
                // The type is looked up in the assembly of the relation's base mapping type, so a
                // derived mapping type must be in that same assembly. A type that is not an
                // IMappingObject gives null.
                newMappingObject = relationAttributeMapping.MappingType.Assembly.CreateInstance(mappingTypeName) as IMappingObject;
            }
            catch (Exception) {
                return null;
            }
            if (newMappingObject == null) {
                return null;
            }

            // create relation to parent-object
            if (relationAttributeMapping.ToManyRelation) {
                object collection = relationAttributeMapping.determineCollectionObject(parentObject, false);
                if (collection == null) {
                    return null;
                }

                // sort the result-collection
                (collection as IList).Add(newMappingObject);
                Object[] toSort = new Object[(collection as IList).Count];
                (collection as IList).CopyTo(toSort, 0);
                System.Array.Sort(toSort);
                (collection as IList).Clear();
                foreach(Object o in toSort) {
                    (collection as IList).Add(o);
                }
            }
            else {
                relationAttributeMapping.setRelationPropertyValue(parentObject, false, newMappingObject);
            }

            // update xml
            XmlNode relationNode = findMappingObjectInXmlTree(parentObject.ObjectId, relationAttributeMapping.JanusRelationRole);
            // By this point the object model has already been changed. The XML update below
            // depends on the parent element having a relation element for this role.
            if (relationNode == null) {
                return null;
            }

            // The "NEW" prefix is what deleteObject and disconnectObject check to recognise
            // objects that exist only on the client.
            string id = "NEW_"+newMappingObjectsCount;

            // write xml data for new object
            XmlDocument doc = relationNode.OwnerDocument;
            XmlElement objectElem = doc.CreateElement("object");
            XmlAttribute classAttr = doc.CreateAttribute("class");
            classAttr.Value = newObjectJanusClass;
            objectElem.Attributes.Append(classAttr);
            XmlAttribute mappingIdAttr = doc.CreateAttribute("__MappingId");
            // The "M_" prefix keeps the id in the form that findMappingObjectInXmlTree and
            // deleteObject search for.
            mappingIdAttr.Value = "M_" + id;
            objectElem.Attributes.Append(mappingIdAttr);

            // create attribute-elements without value in new XML-nodes
            foreach (AttributeMapping.MappingItem mi in relationAttributeMapping.MappingItems) {
                XmlElement attrElem = doc.CreateElement("attribute");
                XmlAttribute nameAttr = doc.CreateAttribute("name");
                nameAttr.Value = mi.JanusAttributeName;
                attrElem.Attributes.Append(nameAttr);

                // Each mapped attribute gets an empty CDATA value, so applyObjects finds an
                // element to write into for the new object.
                XmlCDataSection cdataNode = doc.CreateCDataSection("");
                attrElem.AppendChild(cdataNode);

                objectElem.AppendChild(attrElem);
            }

            // create relation-elements (placeholders for the child objects) in new XML-nodes
            foreach(AttributeMapping child in relationAttributeMapping.ChildMappings) {
                // Each child relation gets an empty relation element. This lets later create or
                // connect calls find the new object as a parent through
                // findMappingObjectInXmlTree.
                XmlElement relationElem = doc.CreateElement("relation");
                XmlAttribute roleAttr = doc.CreateAttribute("role");
                roleAttr.Value = child.JanusRelationRole;
                relationElem.Attributes.Append(roleAttr);
                objectElem.AppendChild(relationElem);
            }

            // update xml-doc
            StringBuilder xPathBuilder = new StringBuilder();
            xPathBuilder.Append("relation[@role=\"");
            xPathBuilder.Append(relationAttributeMapping.JanusRelationRole);
            xPathBuilder.Append("\"]");
            // This is never null, because the query in findMappingObjectInXmlTree already required
            // a relation with this role.
            XmlNode realRelationNode = relationNode.SelectSingleNode(xPathBuilder.ToString());
            realRelationNode.AppendChild(objectElem);

            // update the mapping object
            newMappingObject.ObjectId = id;
            // The counter is raised only after the id has been used, so each id is taken once.
            // Early returns above do not use up an id.
            newMappingObjectsCount++;
            newMappingObject.addAttributeMappingForObject(relationAttributeMapping);
            // This registers the object in mappingObjects and calls its init(). Without it,
            // findMappingObject would not find the new object.
            handleMappingObjectCreated(relationAttributeMapping, newMappingObject, parentObject);
            return newMappingObject;
        }

        /// <summary>
        /// Connects the given object (describe with parameters oid, janusClass) to the given parent-object as childobject 
        /// in the roleName-relation.
        /// Returns false in case of failure
        /// </summary>
        public bool connectObject(IMappingObject parentObject, IMappingObject relationObject, String roleName) {
            // search the attributeMapping by the given relationRole in the childMappings of all attributeMappings
            AttributeMapping relationAttributeMapping = null;
            ArrayList allChildMappings = new ArrayList();
            foreach (AttributeMapping m in parentObject.ObjectAttributeMappings) {
                allChildMappings.AddRange(m.ChildMappings);
            }
            foreach (AttributeMapping childMapping in allChildMappings) {
                if (childMapping.JanusRelationRole == roleName) {
                    relationAttributeMapping = childMapping;
                    break;
                }
            }
            if (relationAttributeMapping == null) {
                return false;
            }

            // create relation
            object collection = null;
            if (relationAttributeMapping.ToManyRelation) {
                collection = relationAttributeMapping.determineCollectionObject(parentObject, false);
                if (collection == null) {
                    return false;
                }
                // The same object is never added twice to a to-many relation. A duplicate returns
                // false with nothing changed.
                if ((collection as IList).Contains(relationObject)) {
                    return false;
                }
                (collection as IList).Add(relationObject);

                // sort the result-collection
                Object[] toSort = new Object[(collection as IList).Count];
                (collection as IList).CopyTo(toSort, 0);
                System.Array.Sort(toSort);
                (collection as IList).Clear();
                foreach(Object o in toSort) {
                    (collection as IList).Add(o);
                }
            }
            else {
                relationAttributeMapping.setRelationPropertyValue(parentObject, false, relationObject);
            }

            // update xml
            XmlNode relationNode = findMappingObjectInXmlTree(parentObject.ObjectId, relationAttributeMapping.JanusRelationRole);
            if (relationNode == null) {
                return false;
            }

            // we create just the primary key information
            XmlDocument doc = relationNode.OwnerDocument;
            // Only class, oid and mapping id are written, with no attribute values. The connected
            // object is referenced, not created.
            XmlElement objectElem = doc.CreateElement("object");
            XmlAttribute classAttr = doc.CreateAttribute("class");
            classAttr.Value = relationAttributeMapping.JanusClass;
            objectElem.Attributes.Append(classAttr);
            XmlAttribute oidAttr = doc.CreateAttribute("oid");
            oidAttr.Value = relationObject.ObjectId;
            objectElem.Attributes.Append(oidAttr);
            XmlAttribute mappingIdAttr = doc.CreateAttribute("__MappingId");
            mappingIdAttr.Value = "M_" + relationObject.ObjectId;
            objectElem.Attributes.Append(mappingIdAttr);

            // create relation-elements (placeholders for the child objects) in new XML-nodes
            foreach(AttributeMapping child in relationAttributeMapping.ChildMappings) {
                XmlElement relationElem = doc.CreateElement("relation");
                XmlAttribute roleAttr = doc.CreateAttribute("role");
                roleAttr.Value = child.JanusRelationRole;
                relationElem.Attributes.Append(roleAttr);
                objectElem.AppendChild(relationElem);
            }

            // update xml-doc
            StringBuilder xPathBuilder = new StringBuilder();
            xPathBuilder.Append("relation[@role=\"");
            xPathBuilder.Append(relationAttributeMapping.JanusRelationRole);
            xPathBuilder.Append("\"]");
            XmlNode realRelationNode = relationNode.SelectSingleNode(xPathBuilder.ToString());
            realRelationNode.AppendChild(objectElem);

            // The collection is null for to-one relations, so the object is not registered in any
            // collection then.
            handleMappingObjectConnected(relationAttributeMapping, relationObject, parentObject, collection as IList);

            return true;
        }

        /// <summary>
        /// Deletes the given object by calling its remove() on the Janus-object.
        /// Returns false in case of failure.
        /// </summary>
        public bool deleteObject(IMappingObject delObject) {
            // remove all xml data for this object
            StringBuilder xPathBuilder = new StringBuilder();
            // Only the outermost occurrences of the object are selected: elements with no ancestor
            // that has the same mapping id. Nested copies are removed together with their outer
            // element, and no node is removed twice.
            xPathBuilder.Append("//object[@__MappingId='M_");
            xPathBuilder.Append(delObject.ObjectId);
            xPathBuilder.Append("' and count(ancestor::object[@__MappingId='M_");
            xPathBuilder.Append(delObject.ObjectId);
            xPathBuilder.Append("'])=0]");
            XmlNodeList nodes = xmlControlData.SelectNodes(xPathBuilder.ToString());
            foreach(XmlNode node in nodes) {
                node.ParentNode.RemoveChild(node);
            }

            // now create a new node in the xml-data
            if (!delObject.ObjectId.StartsWith("NEW")) { // do *not* create an xml-data-node for action 'delete' if the given object was just created in this control; i.e. the Janus-remove()-method does not destroy the object!
                XmlDocument doc = xmlControlData.OwnerDocument;
                XmlElement objectElem = doc.CreateElement("object");
                XmlAttribute classAttr = doc.CreateAttribute("class");
                // This requires at least one attribute mapping on the object. The first mapping's
                // class is used.
                classAttr.Value = delObject.ObjectAttributeMappings[0].JanusClass;
                objectElem.Attributes.Append(classAttr);
                XmlAttribute actionAttr = doc.CreateAttribute("action");
                actionAttr.Value = "delete";
                objectElem.Attributes.Append(actionAttr);
                XmlAttribute oidAttr = doc.CreateAttribute("oid");
                oidAttr.Value = delObject.ObjectId;
                objectElem.Attributes.Append(oidAttr);
                // The delete instruction goes directly under the root element, not under the place
                // the object came from.
                xmlControlData.AppendChild(objectElem);
                handleMappingObjectDeleted(delObject);
                return true;
            }

            // For a client-only object the XML is still removed, but false is returned and
            // MappingObjectDeleted is not raised. The object also stays in mappingObjects.
            return false;
        }

        /// <summary>
        /// Disconnect the given object from the given relationRole of the given parent-object.
        /// Returns false in case of failure.
        /// </summary>
        public bool disconnectObject(IMappingObject parentObject, IMappingObject relationObject, String roleName) {
            // search the attributeMapping by the given relationRole in the childMappings of all attributeMappings
            AttributeMapping relationAttributeMapping = null;
            ArrayList allChildMappings = new ArrayList();
            foreach (AttributeMapping m in parentObject.ObjectAttributeMappings) {
                allChildMappings.AddRange(m.ChildMappings);
            }
            foreach (AttributeMapping childMapping in allChildMappings) {
                if (childMapping.JanusRelationRole == roleName) {
                    relationAttributeMapping = childMapping;
                    break;
                }
            }
            if (relationAttributeMapping == null) {
                return false;
            }

            // disconnect relation
            if (relationAttributeMapping.ToManyRelation) {
                object collection = relationAttributeMapping.determineCollectionObject(parentObject, false);
                if (collection == null) {
                    return false;
                }
                // Only an object that is already in the collection can be disconnected. Otherwise
                // false is returned with nothing changed.
                if (!(collection as IList).Contains(relationObject)) {
                    return false;
                }
                (collection as IList).Remove(relationObject);
            }
            else {
                // For a to-one relation the property is cleared without checking that it held
                // relationObject.
                relationAttributeMapping.setRelationPropertyValue(parentObject, false, null);
            }

            // update xml
            XmlNode parentObjectElem = findMappingObjectInXmlTree(parentObject.ObjectId, relationAttributeMapping.JanusRelationRole);
            if (parentObjectElem == null) {
                return false;
            }
            StringBuilder xPathBuilder = new StringBuilder();
            xPathBuilder.Append("relation[@role=\"");
            xPathBuilder.Append(relationAttributeMapping.JanusRelationRole);
            xPathBuilder.Append("\"]/object[@__MappingId=\"M_");
            xPathBuilder.Append(relationObject.ObjectId);
            xPathBuilder.Append("\"]");
            // The object element is searched only directly below the parent's relation of this
            // role.
            XmlNode disconnectedObjNode = parentObjectElem.SelectSingleNode(xPathBuilder.ToString());
            if (disconnectedObjNode == null) {
                return false;
            }
            disconnectedObjNode.ParentNode.RemoveChild(disconnectedObjNode);

            // create xml for disconnected object
            if (!relationObject.ObjectId.StartsWith("NEW")) { // do *not* create an xml-data-node for action 'disconnect' if the given object was just created in this control, i.e. the Janus-deltachange-format does not know about disconnecting unknown objects!
                XmlDocument doc = xmlControlData.OwnerDocument;
                XmlElement relationElem = doc.CreateElement("relation");
                XmlAttribute roleAttr = doc.CreateAttribute("role");
                roleAttr.Value = roleName;
                relationElem.Attributes.Append(roleAttr);
                XmlAttribute actionAttr = doc.CreateAttribute("action");
                actionAttr.Value = "disconnect";
                relationElem.Attributes.Append(actionAttr);

                XmlElement objectElem = doc.CreateElement("object");

                XmlAttribute classAttr = doc.CreateAttribute("class");
                // The class comes from the object's own first mapping, not from the relation
                // mapping.
                classAttr.Value = relationObject.ObjectAttributeMappings[0].JanusClass;
                objectElem.Attributes.Append(classAttr);
                XmlAttribute oidAttr = doc.CreateAttribute("oid");
                oidAttr.Value = relationObject.ObjectId;
                objectElem.Attributes.Append(oidAttr);
                relationElem.AppendChild(objectElem);
                // The disconnect instruction is appended inside the parent's object element, as a
                // separate relation element.
                parentObjectElem.AppendChild(relationElem);
                handleMappingObjectDisconnected(relationAttributeMapping, relationObject, parentObject);
                return true;
            }
            // For a client-only object the node is removed and the model is updated, but false is
            // returned and no disconnect handlers run.
            return false;
        }

        /// <summary>
        /// retrieve file from PD-server
        /// </summary>
        public bool receiveFileFromServer(String remoteFile, ref String localFile) {
            if(dotNetControlEventHandler != null) {
                return dotNetControlEventHandler.handleReceiveFileFromServer(remoteFile, ref localFile);
            }
            else {
                // Without a host window, localFile is cleared, so callers never see the value they
                // passed in.
                localFile = "";
                return false;
            }
        }

        /// <summary>
        /// retrieve document-data from PD-server
        /// </summary>
        public bool getDocumentFromServer(IMappingObject obj, String docAttribute, ref String localFile) {
            if(dotNetControlEventHandler != null) {
                return dotNetControlEventHandler.handleGetDocumentFromServer(obj.ObjectId, docAttribute, ref localFile);
            }
            else {
                localFile = "";
                return false;
            }
        }

        public void suspendUpdate() {
            updateSuspended = true;
        }

        public void resumeUpdate() {
            updateSuspended = false;
        }

        /// <summary>
        /// raise an event in a java-listener, if any in the container-dialog has registered for this event,
        /// that is, on the appropriate xml-file with the language-mappings the installMouseListener-property was set for that
        /// events-id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sourceObject">the object that was catched as eventSource</param>
        public void raiseEvent(String id, IMappingObject sourceObject) {
            raiseEvent(id, sourceObject, false);
        }
        public void raiseEvent(String id, IMappingObject sourceObject, Boolean async) {
            if(dotNetControlEventHandler != null) {
                String oid = sourceObject != null ? sourceObject.ObjectId : "";
                dotNetControlEventHandler.handleUserEvent(id, oid, async);
            }
        }

        /// <summary>
        /// same as raiseEvent(id, sourceObject), but with parameter xmlEventData which represents
        /// the data associated with the event in xml-format.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sourceObject"></param>
        /// <param name="xmlEventData"></param>
        public void raiseEvent(String id, IMappingObject sourceObject, String xmlEventData) {
            raiseEvent(id, sourceObject, xmlEventData, false);
        }
        public void raiseEvent(String id, IMappingObject sourceObject, String xmlEventData, Boolean async) {
            if(dotNetControlEventHandler != null) {
                String oid = sourceObject != null ? sourceObject.ObjectId : "";
                dotNetControlEventHandler.handleUserEventXml(id, oid, xmlEventData, async);
            }
        }

        // same as raiseEvent but allows the calling program to provide output-data in XML-format
        public void raiseEvent(String id, IMappingObject sourceObject, String xmlEventData, out String outputData) {
            // The host may leave the output as null. Callers always get at least an empty string.
            outputData = null;
            if(dotNetControlEventHandler != null) {
                String oid = sourceObject != null ? sourceObject.ObjectId : "";
                dotNetControlEventHandler.handleUserEventXmlOutData(id, oid, xmlEventData, out outputData);
            }
            if(outputData == null) {
                outputData = "";
            }
        }
        
        public String getTableModelFromProperties(String configurationName) {
            if (dotNetControlEventHandler != null) {
                return dotNetControlEventHandler.getTableModelFromProperties(configurationName);
            }
            else {
                return "";
            }
        }

        public void saveTableModelInProperties(String configurationName, String tableModel) {
            if (dotNetControlEventHandler != null) {
                dotNetControlEventHandler.saveTableModelInProperties(configurationName, tableModel);
            }
        }

        /// <summary>
        /// informs the given container window (dotNetControlEventHandler) that the user has selected a new reference object
        /// on the current control. the oid of the object can be retrieved later by the container-window by retrieving the
        /// property 'ReferenceObject'.
        /// </summary>
        /// <param name="newReferenceObject"></param>
        public void handleReferenceObjectChanged(Object newReferenceObject) {
            if(dotNetControlEventHandler != null) {
                // The argument must be an IMappingObject, otherwise this cast throws.
                // referenceObject changes only when a host window is set and the oid is not empty.
                String oid = ((IMappingObject)newReferenceObject).ObjectId;
                if(oid != "") {
                    dotNetControlEventHandler.handleReferenceObjectChanged(oid);
                    referenceObject = newReferenceObject;
                }
            }
        }

        private void handleContextMenuEntrySelected(Object sender, EventArgs e) {
            if(dotNetControlEventHandler != null) {
                // janusContextMenuEntries and janusContextMenuIds are parallel lists: the clicked
                // item's index selects its entry id.
                int iIndex = janusContextMenuEntries.IndexOf(sender);
                if(iIndex >= 0) {
                    // EntryId is stored boxed and unboxed as int here, so it must be an int.
                    dotNetControlEventHandler.handleJanusContextMenuEntrySelected((int)janusContextMenuIds[iIndex]);
                }
            }
        }

        /// <summary>
        /// must be implemented if control is within an assistant's page and if control can be dropped in it
        /// </summary>
        public virtual void handleDragEnter() {
        }

        /// <summary>
        /// must be implemented if control is within an assistant's page and if control can be dropped in it
        /// </summary>
        public virtual void handleDragLeave() {
        }

        /// <summary>
        /// must be implemented if control is within an assistant's page and if control can be dropped in it
        /// will be called until this control retuns a valid drag-target.
        /// 
        /// returns "" for parentObjectId and roleName
        /// </summary>
        public virtual DragDropEffects handleDragOver(int x, int y, String className, String objectId, out String parentObjectId, out String relationRole) {
            parentObjectId = "";
            relationRole = "";
            return DragDropEffects.None;
        }

        /// <summary>
        /// can be implemented if control is within an assistant's page and if control can be dropped in it
        /// will be called until this control retuns a valid drag-target.
        /// </summary>
        public virtual void handleDragDrop(int x, int y, String className, String objectId) {
        }

        /// <summary>
        /// can be overridden by controls that take part in assistents; will be called when window is
        /// mimimized by user
        /// </summary>
        public virtual void handleContainerWindowMinimized() {
            if(ContainerWindowMinimized != null) {
                ContainerWindowMinimized(this, new EventArgs());
            }
        }

        /// <summary>
        /// id of the janus-object associated with this control
        /// </summary>
        public String ObjectId {
            get {
                return idMappingObject;
            }
            set {
                idMappingObject = value;
            }
        }

        /// <summary>
        /// the attribute-mappings of this object.
        /// </summary>
        public AttributeMapping[] ObjectAttributeMappings {
            get {
                // A copy is returned, so changing the array does not change the mappings.
                return (AttributeMapping[])controlAttributeMappings.ToArray(typeof(AttributeMapping));
            }
        }

        /// <summary>
        /// stores which attribute-mapping created this object.
        /// </summary>
        public void addAttributeMappingForObject(AttributeMapping mapping) {
            controlAttributeMappings.Add(mapping);
        }

        /// <summary>
        /// placeholder for other collections that contain the object this control represents.
        /// this functionality is necessary to remove an object from all collections it is contained in if it is deleted.
        /// </summary>
        public void registerCollectionForObject(System.Collections.IList collection) {
            containingCollections.Add(collection);
        }

        /// <summary>
        /// placeholder for other collections that contain the object this control represents.
        /// this functionality is necessary to remove an object from all collections it is contained in if it is deleted.
        /// </summary>
        public System.Collections.IList[] ContainingCollections {
            get {
                // A copy is returned. Collections are added only through
                // registerCollectionForObject.
                return (System.Collections.IList[])containingCollections.ToArray(typeof(System.Collections.IList));
            }
        }

        /// <summary>
        /// same as 'this'; since objects that represent controls must implement this, we must return 'this' as control.
        /// </summary>
        public JanusDotNetControl DotNetControl {
            get {
                return this;
            }
            // The control always stands for itself, so assigned values are discarded.
            set {
                /* ignore */
            }
        }

        /// <summary>
        /// can be overwritten if object requires initialization
        /// </summary>
        public virtual void init() {
        }

        /// <summary>
        /// can be overwritten if object needs to take action when it gets connected
        /// </summary>
        public virtual void handleConnected(String relationRole, IMappingObject connectedObject) {
        }

        /// <summary>
        /// can be overwritten if object needs to take action when it gets disconnected
        /// </summary>
        public virtual void handleDisconnected(String relationRole, IMappingObject disconnectedObject) {
        }

        /// <summary>
        /// event data for the mapping events of this control
        /// </summary>
        public class AttributeMappingEventArgs : EventArgs {
            private AttributeMapping attributeMapping;
            private IMappingObject parentObject;
            private IMappingObject childObject;
            private System.Collections.IList relationCollection;

            public AttributeMappingEventArgs(AttributeMapping mapping, IMappingObject parentObject, IMappingObject childObject, System.Collections.IList relationCollection) {
                attributeMapping = mapping;
                this.parentObject = parentObject;
                this.childObject = childObject;
                this.relationCollection = relationCollection;
            }

            public AttributeMapping AttributeMapping {
                get {
                    return attributeMapping;
                }
            }

            public IMappingObject ParentObject {
                get {
                    return parentObject;
                }
            }

            public IMappingObject ChildObject {
                get {
                    return childObject;
                }
            }

            public System.Collections.IList RelationCollection {
                get {
                    return relationCollection;
                }
            }
        }

        public delegate void AttributeMappingEventHandler(Object sender, AttributeMappingEventArgs e);

        /// <summary>
        /// This event is raised when a mapping from xml yields a new mapping-object.
        /// </summary>
        public event AttributeMappingEventHandler MappingObjectCreated;

        /// <summary>
        /// This event is raised when a mapping from xml yields a new connection between two mapping-objects.
        /// </summary>
        public event AttributeMappingEventHandler MappingObjectConnected;

        /// <summary>
        /// This event is raised when a mapping from xml yields a disconnection between two mapping-objects.
        /// </summary>
        public event AttributeMappingEventHandler MappingObjectDisconnected;

        /// <summary>
        /// This event is raised when a mapping from xml yields the delete-instruction for a mapping-object.
        /// </summary>
        public event AttributeMappingEventHandler MappingObjectDeleted;

        /// <summary>
        /// This event is raised before the mapping to this control starts.
        /// </summary>
        public event EventHandler BeforeMapping;

        /// <summary>
        /// This event is raised after the mapping to this control has finished.
        /// </summary>
        public event EventHandler AfterMapping;

        /// <summary>
        /// This event is raised when a mapping from xml starts.
        /// </summary>
        public event AttributeMappingEventHandler MappingStarted;

        /// <summary>
        /// This event is raised when a mapping from xml has finished.
        /// </summary>
        public event AttributeMappingEventHandler MappingFinished;

        public virtual void handleMappingObjectCreated(AttributeMapping mapping, IMappingObject newObject, IMappingObject parentObject) {
            // The object is registered before init() runs, so init can already find it through
            // findMappingObject.
            this.mappingObjects.Add(newObject);
            newObject.init();
            if (MappingObjectCreated != null) {
                MappingObjectCreated(this, new AttributeMappingEventArgs(mapping, parentObject, newObject, null));
            }
        }

        public virtual void handleMappingObjectConnected(AttributeMapping mapping, IMappingObject connectedObject, IMappingObject parentObject, System.Collections.IList relationCollection) {
            if (relationCollection != null) {
                // The collection is recorded so that the next load can remove the object from it.
                connectedObject.registerCollectionForObject(relationCollection);
            }
            if (MappingObjectConnected != null) {
                MappingObjectConnected(this, new AttributeMappingEventArgs(mapping, parentObject, connectedObject, relationCollection));
            }
            // inform both parties of their new family-member
            parentObject.handleConnected(mapping.JanusRelationRole, connectedObject);
            // The child is told about the parent through the inverse role name of the same
            // mapping.
            connectedObject.handleConnected(mapping.JanusInverseRelationRole, parentObject);
        }

        public virtual void handleMappingObjectDisconnected(AttributeMapping mapping, IMappingObject disconnectedObject, IMappingObject parentObject) {
            if (MappingObjectDisconnected != null) {
                MappingObjectDisconnected(this, new AttributeMappingEventArgs(mapping, parentObject, disconnectedObject, null));
            }
            // inform both parties of their broken relationship
            parentObject.handleDisconnected(mapping.JanusRelationRole, disconnectedObject);
            disconnectedObject.handleDisconnected(mapping.JanusInverseRelationRole, parentObject);
        }

        public virtual void handleMappingObjectDeleted(IMappingObject deletedObject) {
            // Removing only drops the object from this control's list. Collections it is
            // registered in are not touched here.
            this.mappingObjects.Remove(deletedObject);
            if (MappingObjectDeleted != null) {
                MappingObjectDeleted(this, new AttributeMappingEventArgs(null, null, deletedObject, null));
            }
        }

        public virtual void handleBeforeMapping() {
            if (BeforeMapping != null) {
                BeforeMapping(this, new EventArgs());
            }
        }

        public virtual void handleAfterMapping() {
            if (AfterMapping != null) {
                AfterMapping(this, new EventArgs());
            }
        }

        public virtual void handleMappingStarted(AttributeMapping mapping) {
            if (MappingStarted != null) {
                MappingStarted(this, new AttributeMappingEventArgs(mapping, null, null, null));
            }
        }

        public virtual void handleMappingFinished(AttributeMapping mapping) {
            if (MappingFinished != null) {
                MappingFinished(this, new AttributeMappingEventArgs(mapping, null, null, null));
            }
        }

        private void ValidationCallBack(Object sender, ValidationEventArgs args) {
            MessageBox.Show(args.Message);
        }

        private void clearMappingObject(IMappingObject obj) {
        }

        /// <summary>
        /// subsequent assignment of attribute-mappings to this object
        /// </summary>
        internal void addAttributeMapping(AttributeMapping mapping) {
            attributeMappings.Add(mapping);
        }

        /// <summary>
        /// Retrieves a mapping-object by its id. This object contains the actual mapping-data, like current property-values. Modifications to
        /// this object will take effect when 'updateData' is called on the dotNetControlContainer.
        /// </summary>
        public IMappingObject getMappingObject(String id) {
            return findMappingObject(id);
        }

        internal IDotNetControlEventHandler ControlEventHandler {
            set {
                dotNetControlEventHandler = value;
            }
        }

        /// <summary>
        /// the id of this control
        /// </summary>
        internal String IdControl {
            get {
                return idControl;
            }
            set {
                idControl = value;
            }
        }

        /// <summary>
        /// the name of this control
        /// </summary>
        internal String ControlName {
            get {
                return controlName;
            }
            set {
                controlName = value;
            }
        }

        /// <Summary>
        /// the container this dotNetControl is embedded into, if any
        /// </Summary>
        internal JanusDotNetControlContainer DotNetControlContainer {
            get {
                return dotNetControlContainer;
            }
            set {
                dotNetControlContainer = value;
            }
        }

        /// <Summary>
        /// returns the current reference-object; the object that was last set in 'handleReferenceObjectChanged()'
        /// </Summary>
        public Object ReferenceObject {
             get {
                return referenceObject;
            }
             set {
                referenceObject = value;
            }
        }

        public PDMeta PDMeta {
            get {
                return pdMeta;
            }
        }

        public PDClass PDClass {
            get {
                // This throws while pdMeta is null, that is, before initControl has run with a
                // host window.
                return pdMeta.PDClass;
            }
        }

        public ClientInfo ClientInfo {
            get {
                return clientInfo;
            }
        }

        /// <Summary>
        /// has this control been modified during the session?
        /// </Summary>
        public Boolean Modified {
            get {
                return controlModified;
            }
        }

        /// <Summary>
        /// can be overwritten to signal whether this dotnet subview class expects
        /// a single mapping object instance. by default we return true.
        /// </Summary>
        public virtual bool SingleMappingObjectInstance {
            get {
                // Subviews that do not override this keep the behaviour of a single mapping
                // object.
                return true; // this is the default so we don't break existing dot net subviews
            }
        }

        private void InitializeComponent() {
            this.Name = "JanusDotNetControl";
            this.Size = new System.Drawing.Size(200, 152);
        }
    } // JanusDotNetControl
} // de.talviza.gui.control
