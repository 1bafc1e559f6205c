/*
 * Binds nodes of an XML data document to .NET objects by reflection, driven by an XML
 * configuration of nested AttributeMapping and MappingItem elements. createFromXml builds the
 * tree: each nested element becomes a child mapping that registers itself with its parent in the
 * constructor, and each MappingItem is resolved against the mapping type. startMapping then walks
 * a data document through createObjects. For every node that carries oid and class it creates or
 * reuses an object, stamps the node with __MappingId "M_"+oid, copies values in and links the
 * object into a collection or relation property before descending. applyObjects later finds those
 * stamped nodes again to write property values back, so it relies on an earlier startMapping over
 * the same document. Every mapping reports to the one JanusDotNetControl reached through
 * RootControl.
 */
using System;
using System.Collections;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using System.Reflection;

namespace de.talviza.gui.control {
	/// <summary>
	/// One node of the mapping tree. A top-level mapping holds the control and a nested one holds
	/// its parent mapping; the public constructors set exactly one of the two, and RootControl
	/// follows the parent chain to whichever level holds the control.
	/// </summary>
	public class AttributeMapping {
		private AttributeMapping parentMapping;
		private ArrayList childMappings = new ArrayList();
		/// <summary>
		/// Keys are values of a data node's "class" attribute, and values are full names of
		/// subclasses of mappingType. createObjects looks a node's class up here to choose what to
		/// instantiate; addDerivedMappingType keeps the first entry for each key.
		/// </summary>
		private Hashtable derivedMappingTypes = new Hashtable();
		/// <summary>
		/// MappingItem instances whose property paths were already resolved by addMappingItem,
		/// applied in insertion order to every mapped object.
		/// </summary>
		private ArrayList mappingItems = new ArrayList();
		/// <summary>
		/// Set only by the (control, xPath) constructor, where it is the control itself; such a
		/// mapping writes every matched node into this one object instead of creating instances.
		/// </summary>
		private object mappingObject;
		/// <summary>
		/// Null marks the control-bound form. When set, the constructor has checked IComparable and
		/// IMappingObject, and new instances come from this type's assembly.
		/// </summary>
		private Type mappingType;
		private String xPathExpression;
		private String xPathExpressionRecursive;
		private JanusDotNetControl control;
		private bool recursive;
		/// <summary>
		/// Dotted property path, read from the control when one is held and otherwise from the
		/// parent object; its last segment receives the single related object.
		/// </summary>
		private String relationProperty;
		/// <summary>
		/// Plain property name, not a dotted path, read on each object this mapping creates to hold
		/// the next object of a recursive to-one chain.
		/// </summary>
		private String relationPropInfoRecursive;
		/// <summary>
		/// Dotted property path to an IList that receives one object per matched node; when both
		/// this and relationProperty are set, createObjects takes the collection route.
		/// </summary>
		private String collectionProperty;
		/// <summary>
		/// Plain property name of the list on each created object that receives the next level of a
		/// recursive to-many structure.
		/// </summary>
		private String collectionPropInfoRecursive;
		private String janusClass;
		private String janusRelationRole;
		private String janusInverseRelationRole;
		private bool sortObjects;


		// Liest ein AttributeMapping aus einem XmlNode
		public static AttributeMapping createFromXml(XmlNode mappingNode, JanusDotNetControl control, AttributeMapping parentMapping) {
			if (mappingNode.LocalName != "AttributeMapping") {
				throw new CreateFromXmlException("Invalid Node: " + mappingNode.LocalName);
			}
			// At least one of the two is needed to find the assembly and the root control below.
			if (control == null && parentMapping == null) {
				throw new ArgumentException("JanusDotNetControl and AttributeMapping are null");
			}

			XmlAttributeCollection attributes = mappingNode.Attributes;

			//mapping xpath
			String xPathExpression;
			XmlAttribute xPathAttr = attributes.GetNamedItem("xPath") as XmlAttribute;
			if (xPathAttr == null) {
				throw new CreateFromXmlException("xPath not found");
			} else {
				xPathExpression = xPathAttr.Value;
			}

			//mappingtype
			String mappingType = null;
			XmlAttribute typeAttr = attributes.GetNamedItem("type") as XmlAttribute;
			if (typeAttr != null && typeAttr.Value != "") {
				mappingType = typeAttr.Value;
			}

			//collection property
			String collectionProperty = null;
			XmlAttribute collPropAttr = attributes.GetNamedItem("collectionProperty") as XmlAttribute;
			if (collPropAttr != null && collPropAttr.Value != "") {
				collectionProperty = collPropAttr.Value;
			}

			//relationProperty
			String relationProperty = null;
			XmlAttribute relPropAttr = attributes.GetNamedItem("relationProperty") as XmlAttribute;
			if (relPropAttr != null && relPropAttr.Value != "") {
				relationProperty = relPropAttr.Value;
			}

			//recursive
			bool recursive = false;
			XmlAttribute recursiveAttr = attributes.GetNamedItem("recursive") as XmlAttribute;
			if (recursiveAttr != null && recursiveAttr.Value == "true") {
				recursive = true;
			}

			//recursive xPath Expr
			String xPathExpressionRecursive = null;
			XmlAttribute xPathRecAttr = attributes.GetNamedItem("xPathRecursive") as XmlAttribute;
			if (xPathRecAttr != null && xPathRecAttr.Value != "") {
				xPathExpressionRecursive = xPathRecAttr.Value;
			}

			//collection property for recursive mapping
			String collectionPropertyRecursive = null;
			XmlAttribute collPropRecAttr = attributes.GetNamedItem("collectionPropertyRecursive") as XmlAttribute;
			if (collPropRecAttr != null && collPropRecAttr.Value != "") {
				collectionPropertyRecursive = collPropRecAttr.Value;
			}

			//relation property for recursive mapping
			String relationPropertyRecursive = null;
			XmlAttribute relPropRecAttr = attributes.GetNamedItem("relationPropertyRecursive") as XmlAttribute;
			if (relPropRecAttr != null && relPropRecAttr.Value != "") {
				relationPropertyRecursive = relPropRecAttr.Value;
			}

			//janus class attribute
			String janusClass = null;
			XmlAttribute janusClassAttr = attributes.GetNamedItem("janusClass") as XmlAttribute;
			if (janusClassAttr != null && janusClassAttr.Value != "") {
				janusClass = janusClassAttr.Value;
			}

			//janus relation role attribute
			String janusRelationRole = null;
			XmlAttribute janusRelAttr = attributes.GetNamedItem("janusRelationRole") as XmlAttribute;
			if (janusRelAttr != null && janusRelAttr.Value != "") {
				janusRelationRole = janusRelAttr.Value;
			}

			//janus inv. relation role attribute
			String janusInverseRelationRole = null;
			// An explicit inverse role wins; otherwise one is derived by prefixing "inv", so
			// janusRelationRole="owner" gives "invowner".
			XmlAttribute janusInvRoleAttr = attributes.GetNamedItem("janusInverseRelationRole") as XmlAttribute;
			if (janusInvRoleAttr != null && janusInvRoleAttr.Value != "") {
				janusInverseRelationRole = janusInvRoleAttr.Value;
			} else if (janusRelationRole != null && janusRelationRole != "") {
				janusInverseRelationRole = "inv" + janusRelationRole;
			}

			//sortObjects attribute
			bool sortObjects = false;
			XmlAttribute sortAttr = attributes.GetNamedItem("sortObjects") as XmlAttribute;
			if (sortAttr != null && sortAttr.Value == "true") {
				sortObjects = true;
			}

			AttributeMapping mapping;
			Assembly assembly = null;
			try {
				// Types named in the configuration are looked up only in the assembly that
				// declares the control's class, either this control or the root reached through
				// the parent.
				assembly = Assembly.GetAssembly(control != null ? control.GetType() : parentMapping.RootControl.GetType());
				Type type;

				// A typeless mapping binds to the control object itself, so it is only possible at
				// the top level, where control is set.
				if (mappingType == null) {
					if (control == null) {
						throw new CreateFromXmlException("JanusDotNetControl is null.");
					}
					mapping = new AttributeMapping(control, xPathExpression);
				} else {
					type = assembly.GetType(mappingType);
					if (type == null) {
						throw new CreateFromXmlException("Type '" + mappingType + "' not found.");
					}
					// The top-level form keeps the control; the nested form gets the parent, and
					// its constructor appends the new mapping to the parent's child list.
					if (control != null) {
						mapping = new AttributeMapping(control,
													   type,
													   xPathExpression,
													   relationProperty,
													   collectionProperty,
													   recursive,
													   xPathExpressionRecursive,
													   relationPropertyRecursive,
													   collectionPropertyRecursive);
					} else {
						mapping = new AttributeMapping(parentMapping,
													   type,
													   xPathExpression,
													   relationProperty,
													   collectionProperty,
													   recursive,
													   xPathExpressionRecursive,
													   relationPropertyRecursive,
													   collectionPropertyRecursive);
					}
				}
			} catch (ArgumentException ae) {
				throw new CreateFromXmlException(ae.Message);
			}

			if (janusClass != null) {
				mapping.janusClass = janusClass;
			}

			if (janusRelationRole != null) {
				mapping.janusRelationRole = janusRelationRole;
			}

			if (janusInverseRelationRole != null) {
				mapping.janusInverseRelationRole = janusInverseRelationRole;
			}

			// Always assigned, so a mapping built here sorts only when the attribute is exactly
			// "true".
			mapping.sortObjects = sortObjects;

			IEnumerator childNodes = mappingNode.ChildNodes.GetEnumerator();
			while (childNodes.MoveNext()) {
				XmlNode childNode = (XmlNode) childNodes.Current;
				// Registers a subclass to instantiate when a data node's class attribute equals
				// janusClass; both attributes are required.
				if (childNode.LocalName == "DerivedMappingType") {
					XmlAttribute janusDerivedClassAttr = childNode.Attributes.GetNamedItem(@"janusClass") as XmlAttribute;
					XmlAttribute mappingTypeAttr = childNode.Attributes.GetNamedItem(@"type") as XmlAttribute;
					if (janusDerivedClassAttr == null || mappingTypeAttr == null) {
						throw new CreateFromXmlException("Attribut 'janusClass' oder 'type' bei Element " +
							"'DerivedMappingType' nicht spezifiziert.");
					}

					mapping.addDerivedMappingType(janusDerivedClassAttr.Value, mappingTypeAttr.Value);
				}
				// a mapping item was found
				else if (childNode.LocalName == "MappingItem") {
					// setPropertyInfo's ArgumentException for an unresolvable property path is not
					// caught here and reaches the caller as is.
					mapping.addMappingItem(MappingItem.createFromXml(childNode), assembly);
				}
				// a subordinate attribute mapping was found
				else if (childNode.LocalName == "AttributeMapping") {
					// The return value is not needed: the child's constructor has already added it
					// to mapping's child list.
					createFromXml(childNode, null, mapping);
				} else if (childNode.NodeType != XmlNodeType.Comment) {
					throw new CreateFromXmlException("XML-Error: " + childNode.Name);
				}
			}
			return mapping;
		}


		public AttributeMapping(JanusDotNetControl control,
								Type mappingType,
								String xPathExpression,
								String relationProperty,
								String collectionProperty,
								bool recursive,
								String xPathExpressionRecursive,
								String relationPropInfoRecursive,
								String collectionPropInfoRecursive) :
			this(control, null, null, mappingType, xPathExpression, relationProperty, collectionProperty, recursive,
				 xPathExpressionRecursive, relationPropInfoRecursive, collectionPropInfoRecursive) { }

		public AttributeMapping(AttributeMapping parentMapping,
								Type mappingType,
								String xPathExpression,
								String relationProperty,
								String collectionProperty,
								bool recursive,
								String xPathExpressionRecursive,
								String relationPropInfoRecursive,
								string collectionPropInfoRecursive) :
			this(null, parentMapping, null, mappingType, xPathExpression, relationProperty, collectionProperty,
				 recursive, xPathExpressionRecursive, relationPropInfoRecursive, collectionPropInfoRecursive) { }

		/// <summary>
		/// Control-bound form: the control serves both as the root and as the single mapping
		/// object, with no type, no properties and no recursion.
		/// </summary>
		public AttributeMapping(JanusDotNetControl control, String xPathExpression) :
			this(control, null, control, null, xPathExpression, null, null, false, null, null, null) { }

		/// <summary>
		/// Validation order: recursion needs a type; a type needs a collection or relation property
		/// and vice versa; recursion needs xPathRecursive plus one recursive property; then both
		/// interfaces are checked. For example, type set, collectionProperty "Items" and recursive
		/// true without xPathRecursive is rejected. Registration with the parent comes last, so a
		/// rejected mapping never enters the tree.
		/// </summary>
		private AttributeMapping(JanusDotNetControl control, 
								 AttributeMapping parentMapping,
								 object mappingObject,
								 Type mappingType,
								 String xPathExpression,
								 String relationProperty,
								 String collectionProperty,
								 bool recursive,
								 String xPathExpressionRecursive,
								 String relationPropInfoRecursive,
								 String collectionPropInfoRecursive) {
			this.control = control;
			this.parentMapping = parentMapping;
			this.mappingObject = mappingObject;
			this.mappingType = mappingType;
			this.xPathExpression = xPathExpression;
			this.recursive = recursive;
			this.xPathExpressionRecursive = xPathExpressionRecursive;
			this.relationProperty = relationProperty;
			this.relationPropInfoRecursive = relationPropInfoRecursive;
			this.collectionPropInfoRecursive = collectionPropInfoRecursive;
			this.collectionProperty = collectionProperty;

			if (mappingType == null) {
				if(recursive) {
					throw new ArgumentException("Für ein rekursives AttributeMapping muss auch 'type' angegeben werden");
				}
			}
			if (mappingType != null && collectionProperty == null && relationProperty == null) {
				throw new ArgumentException("Es ist ein MappingType aber keine CollectionProperty oder " +
											"RelationProperty angegeben.");
			}
			if (mappingType == null && (collectionProperty != null || relationProperty != null)) {
				throw new ArgumentException("Es ist ein CollectionProperty bzw. RelationProperty aber keine " +
											"MappingType angegeben.");
			}
			if (recursive) {
				if (xPathExpressionRecursive == null || xPathExpressionRecursive == "" ||
					((collectionPropInfoRecursive == null || collectionPropInfoRecursive == "") &&
					 (relationPropInfoRecursive == null || relationPropInfoRecursive == ""))) {
					throw new ArgumentException("Für ein rekursives AttributeMapping müssen 'xPathRecursive' und " +
												"'collectionPropertyRecursive' bzw. 'relationPropertyRecursive' angegeben werden.");
				}
			}
			Type t = null;
			if (mappingType == null) {
				// Without a type, the object itself has to implement IMappingObject.
				t = mappingObject.GetType().GetInterface("de.talviza.gui.control.IMappingObject");
			} else {
				t = mappingType.GetInterface("de.talviza.gui.control.IMappingObject");
				// IComparable is required because sortObjects orders the filled lists with
				// Array.Sort, which compares the elements themselves.
				if (mappingType.GetInterface("System.IComparable") == null) {
					throw new ArgumentException("Mapping-Typ '" + mappingType.FullName + "' implementiert " +
												"System.IComparable nicht.");
				}
			}
			if (t == null) {
				throw new ArgumentException("Mapping-Objekt bzw. Mapping-Typ implementiert " +
											"de.talviza.gui.control.IMappingObject nicht.");
			}
			if (parentMapping != null) {
				parentMapping.addChildMapping(this);
			}
		}


		/// <summary>
		/// Entry point for a top-level mapping: the root gets a start and a finish notification
		/// around one createObjects pass, and null as parent object makes property paths start at
		/// the control.
		/// </summary>
		public void startMapping(XmlElement xmlElement, String oidReferenceObject) {
			RootControl.handleMappingStarted(this);
			createObjects(xmlElement, null, oidReferenceObject);
			RootControl.handleMappingFinished(this);
		}


		/// <summary>
		/// The collection branch handles to-many mappings. The other branch handles to-one mappings
		/// and the control-bound form, both of which have no collectionProperty and use the first
		/// matching node only.
		/// </summary>
		private void createObjects(XmlNode xmlElement, object parentObject, String oidReferenceObject) {
			if (collectionProperty != null) {
				// Resolved from the control when one is held, otherwise from the parent object; a
				// null result means nothing can be attached, so the whole node set is skipped.
				object collectionObj = determineCollectionObject(parentObject, false);

				if (collectionObj == null) {
					return;
				}

				// Only the top-level list is emptied. Nested lists keep their entries, and the
				// Contains check below stops an object from being added twice.
				if (parentObject == null && mappingType != null) {
					((IList) collectionObj).Clear();
				}

				XmlNodeList mappingNodes = xmlElement.SelectNodes(xPathExpression);
				// The XPath is evaluated relative to the node passed in, which is the document
				// element at the top level and the parent's matched node further down.
				for (int i = 0; i < mappingNodes.Count; i++) {
					XmlAttribute oidAttr = mappingNodes[i].Attributes.GetNamedItem("oid") as XmlAttribute;
					XmlAttribute classAttr = mappingNodes[i].Attributes.GetNamedItem("class") as XmlAttribute;

					// Nodes without both oid and class are skipped without notice.
					if (oidAttr != null && classAttr != null) {
						bool newObj = true;
						object obj = mappingObject;
						if (mappingType != null) {
							// With SingleMappingObjectInstance on, an object already known for
							// this oid is reused, so one oid seen twice yields one instance;
							// newObj then stays false and no second created notification is
							// raised.
							obj = RootControl.SingleMappingObjectInstance ? RootControl.findMappingObject(oidAttr.Value) : null;
							if (obj == null) {
								try {
									// A registered class value selects its subclass and anything
									// else falls back to mappingType; if instantiation throws,
									// only this node is skipped.
									String className = derivedMappingTypes.ContainsKey(classAttr.Value) ?
										derivedMappingTypes[classAttr.Value] as String : mappingType.FullName;
									obj = mappingType.Assembly.CreateInstance(className);
								} catch (Exception) {
									continue;
								}
							} else {
								newObj = false;
							}
						}

						// mapping object properties initialisieren
						(obj as IMappingObject).ObjectId = oidAttr.Value;
						(obj as IMappingObject).DotNetControl = RootControl;
						(obj as IMappingObject).addAttributeMappingForObject(this);
						// The object whose oid equals the requested reference oid is published on
						// the root control.
						if (oidReferenceObject != null && oidAttr.Value == oidReferenceObject) {
							RootControl.ReferenceObject = obj;
						}

						// Stamps the data node, so oid "42" gives __MappingId="M_42"; applyObjects
						// searches for exactly this value. SetNamedItem replaces an earlier stamp
						// instead of adding a second one.
						XmlAttribute mappingIdAttr = xmlElement.OwnerDocument.CreateAttribute("__MappingId");
						mappingIdAttr.Value = "M_" + oidAttr.Value;
						mappingNodes[i].Attributes.SetNamedItem(mappingIdAttr);

						// Mapping Items auf das neue Objekt anwenden
						foreach (MappingItem mappingItem in mappingItems) {
							mappingItem.setPropertyValue(obj, mappingNodes[i]);
						}

						//objekt zur kollektion hinzufügen
						if (mappingType != null && !((IList) collectionObj).Contains(obj)) {
							((IList) collectionObj).Add(obj);

							// handleMappingObjectConnected auf control-objekt aufrufen
							RootControl.handleMappingObjectConnected(
								this, obj as IMappingObject, (parentObject != null ? parentObject : (object) control) as IMappingObject, collectionObj as IList);
						}

						// Recursive levels are built before child mappings run on this object.
						if (recursive) {
							createRecursiveObjects(mappingNodes[i], obj, oidReferenceObject);
						}
						foreach (AttributeMapping mapping in childMappings) {
							mapping.createObjects(mappingNodes[i], obj, oidReferenceObject);
						}

						// The created notification comes after recursion and child mappings, so
						// the handler sees the object's whole subtree filled in.
						if (newObj) {
							//handleMappingObjectCreated auf control-objekt aufrufen
							RootControl.handleMappingObjectCreated(this, obj as IMappingObject, parentObject as IMappingObject);
						}
					}
				}
				// Sorts by the elements' own IComparable after all nodes are processed, entries
				// kept from earlier runs included; Clear and Add rebuild the same list object
				// instead of replacing it.
				if (mappingType != null && sortObjects) {
					Object[] arr = new Object[((ICollection) collectionObj).Count];
					((ICollection) collectionObj).CopyTo(arr, 0);
					Array.Sort(arr);
					((IList) collectionObj).Clear();
					foreach (Object o in arr) {
						((IList) collectionObj).Add(o);
					}
				}
			} else {
				// Only the first match is mapped, even if the XPath selects several nodes.
				XmlNode node = xmlElement.SelectSingleNode(xPathExpression);
				if (node != null) {
					XmlAttribute oidAttr = node.Attributes.GetNamedItem("oid") as XmlAttribute;
					XmlAttribute classAttr = node.Attributes.GetNamedItem("class") as XmlAttribute;

					if (oidAttr != null && classAttr != null) {
						bool newObj = true;
						object obj = mappingObject;
						if (mappingType != null) {
							obj = RootControl.SingleMappingObjectInstance ? RootControl.findMappingObject(oidAttr.Value) : null;
							if (obj == null) {
								try {
									String className = derivedMappingTypes.ContainsKey(classAttr.Value) ?
										derivedMappingTypes[classAttr.Value] as String : mappingType.FullName;
									obj = mappingType.Assembly.CreateInstance(className);
								} catch (Exception) {
									// A failed instantiation here ends the whole single-object
									// mapping, including its recursion and child mappings.
									return;
								}
							} else {
								newObj = false;
							}
						}

						// mapping object properties initialisieren
						(obj as IMappingObject).ObjectId = oidAttr.Value;
						(obj as IMappingObject).DotNetControl = RootControl;
						(obj as IMappingObject).addAttributeMappingForObject(this);
						if (oidReferenceObject != null && oidAttr.Value == oidReferenceObject) {
							RootControl.ReferenceObject = obj;
						}

						XmlAttribute mappingIdAttr = xmlElement.OwnerDocument.CreateAttribute("__MappingId");
						mappingIdAttr.Value = "M_" + oidAttr.Value;
						node.Attributes.SetNamedItem(mappingIdAttr);

						// Mapping Items auf das neue Objekt anwenden
						foreach (MappingItem mappingItem in mappingItems) {
							mappingItem.setPropertyValue(obj, node);
						}

						// setze parent-child Relation
						if (mappingType != null) {
							// Only typed mappings write a relation; the control-bound form already
							// is the control, so there is nothing to link.
							setRelationPropertyValue(parentObject != null ? parentObject : control, false, obj);
						}

						// handleMappingObjectConnected auf control-objekt aufrufen
						RootControl.handleMappingObjectConnected(
							this, obj as IMappingObject, (parentObject != null ? parentObject : (object) control) as IMappingObject, null);

						if (recursive) {
							createRecursiveObject(node, obj, oidReferenceObject);
						}
						foreach (AttributeMapping mapping in childMappings) {
							mapping.createObjects(node, obj, oidReferenceObject);
						}

						if (newObj) {
							//handleMappingObjectCreated auf control-objekt aufrufen
							RootControl.handleMappingObjectCreated(this, obj as IMappingObject, parentObject as IMappingObject);
						}
					}
				}
			}
		}


		/// <summary>
		/// Builds a recursive to-many structure one level at a time. The list comes from the plain
		/// property collectionPropInfoRecursive on the object just mapped, xPathRecursive is
		/// evaluated below that object's node, and each new object is handled the same way until a
		/// level matches nothing. For each object, child mappings run before the next level is
		/// descended into.
		/// </summary>
		private void createRecursiveObjects(XmlNode node, object mappingObject, String oidReferenceObject) {
			PropertyInfo collectionPropInfo = mappingObject.GetType().GetProperty(collectionPropInfoRecursive);
			if (collectionPropInfo == null) {
				return;
			}
			object collectionObject = collectionPropInfo.GetValue(mappingObject, null);
			// Every IList is also an ICollection, so in practice the test is non-null and IList.
			if (collectionObject == null || !(collectionObject is IList) || !(collectionObject is ICollection)) {
				return;
			}

			XmlNodeList mappingNodes = node.SelectNodes(xPathExpressionRecursive);
			for (int i = 0; i < mappingNodes.Count; i++) {
				XmlAttribute oidAttr = mappingNodes[i].Attributes.GetNamedItem("oid") as XmlAttribute;
				XmlAttribute classAttr = mappingNodes[i].Attributes.GetNamedItem("class") as XmlAttribute;

				if (oidAttr != null && classAttr != null) {
					// Starts false and becomes true only when an instance is actually created, so
					// reused objects raise no created notification.
					bool newObj = false;
					object obj = RootControl.SingleMappingObjectInstance ? RootControl.findMappingObject(oidAttr.Value) : null;
					if (obj == null) {
						try {
							String className = derivedMappingTypes.ContainsKey(classAttr.Value) ?
								derivedMappingTypes[classAttr.Value] as String : mappingType.FullName;
							obj = mappingType.Assembly.CreateInstance(className);
							newObj = true;
						} catch (Exception) {
							// Instantiation failure skips this node and everything below it, while
							// its siblings are still processed.
							continue;
						}
					}

					// mapping object properties initialisieren
					(obj as IMappingObject).ObjectId = oidAttr.Value;
					(obj as IMappingObject).DotNetControl = RootControl;
					(obj as IMappingObject).addAttributeMappingForObject(this);
					if (oidReferenceObject != null && oidAttr.Value == oidReferenceObject) {
						RootControl.ReferenceObject = obj;
					}

					XmlAttribute mappingIdAttr = node.OwnerDocument.CreateAttribute("__MappingId");
					mappingIdAttr.Value = "M_" + oidAttr.Value;
					mappingNodes[i].Attributes.SetNamedItem(mappingIdAttr);

					// Mapping Items auf das neue Objekt anwenden
					foreach (MappingItem mappingItem in mappingItems) {
						mappingItem.setPropertyValue(obj, mappingNodes[i]);
					}

					// Objekt in Collection hinzufügen wenn es noch nicht in der Liste ist
					if (!((IList) collectionObject).Contains(obj)) {
						((IList) collectionObject).Add(obj);

						// handleMappingObjectConnected auf control-objekt aufrufen
						RootControl.handleMappingObjectConnected(
							this, obj as IMappingObject, mappingObject as IMappingObject, collectionObject as IList);
					}
					foreach (AttributeMapping mapping in childMappings) {
						mapping.createObjects(mappingNodes[i], obj, oidReferenceObject);
					}

					//recursive
					createRecursiveObjects(mappingNodes[i], obj, oidReferenceObject);

					if (newObj) {
						//handleMappingObjectCreated auf control-objekt aufrufen
						RootControl.handleMappingObjectCreated(this, obj as IMappingObject, mappingObject as IMappingObject);
					}
				}
			}
			// Sorts only levels that matched at least one node, so an empty level leaves an
			// existing list untouched.
			if (mappingNodes.Count > 0 && sortObjects) {
				Object[] arr = new Object[((ICollection) collectionObject).Count];
				((ICollection) collectionObject).CopyTo(arr, 0);
				Array.Sort(arr);
				((IList) collectionObject).Clear();
				foreach (Object o in arr) {
					((IList) collectionObject).Add(o);
				}
			}
		}


		/// <summary>
		/// To-one counterpart of createRecursiveObjects: the first node matching xPathRecursive
		/// becomes the value of the plain property relationPropInfoRecursive on the current object,
		/// and the chain continues from it until no node with both oid and class is found.
		/// </summary>
		private void createRecursiveObject(XmlNode node, object mappingObject, String oidReferenceObject) {
			PropertyInfo relationPropInfo = mappingObject.GetType().GetProperty(relationPropInfoRecursive);
			if (relationPropInfo == null) {
				return;
			}

			XmlNode mappingNode = node.SelectSingleNode(xPathExpressionRecursive);
			if (mappingNode != null) {
				XmlAttribute oidAttr = mappingNode.Attributes.GetNamedItem("oid") as XmlAttribute;
				XmlAttribute classAttr = mappingNode.Attributes.GetNamedItem("class") as XmlAttribute;

				if (oidAttr != null && classAttr != null) {
					bool newObj = false;
					object obj = RootControl.SingleMappingObjectInstance ? RootControl.findMappingObject(oidAttr.Value) : null;
					if (obj == null) {
						try {
							String className = derivedMappingTypes.ContainsKey(classAttr.Value) ?
								derivedMappingTypes[classAttr.Value] as String : mappingType.FullName;
							obj = mappingType.Assembly.CreateInstance(className);
							newObj = true;
						} catch (Exception) {
							// Instantiation failure ends the chain at this level.
							return;
						}
					}

					// mapping object properties initialisieren
					(obj as IMappingObject).ObjectId = oidAttr.Value;
					(obj as IMappingObject).DotNetControl = RootControl;
					(obj as IMappingObject).addAttributeMappingForObject(this);
					if (oidReferenceObject != null && oidAttr.Value == oidReferenceObject) {
						RootControl.ReferenceObject = obj;
					}

					XmlAttribute mappingIdAttr = node.OwnerDocument.CreateAttribute("__MappingId");
					mappingIdAttr.Value = "M_" + oidAttr.Value;
					mappingNode.Attributes.SetNamedItem(mappingIdAttr);

					// Mapping Items auf das neue Objekt anwenden
					foreach (MappingItem mappingItem in mappingItems) {
						mappingItem.setPropertyValue(obj, mappingNode);
					}

					// setze parent/child Relation
					relationPropInfo.SetValue(mappingObject, obj, null);

					// handleMappingObjectConnected auf control-objekt aufrufen
					RootControl.handleMappingObjectConnected(this, obj as IMappingObject, mappingObject as IMappingObject, null);

					foreach (AttributeMapping mapping in childMappings) {
						mapping.createObjects(mappingNode, obj, oidReferenceObject);
					}

					//recursive
					createRecursiveObject(mappingNode, obj, oidReferenceObject);

					if (newObj) {
						//handleMappingObjectCreated auf control-objekt aufrufen
						RootControl.handleMappingObjectCreated(this, obj as IMappingObject, mappingObject as IMappingObject);
					}
				}
			}
		}


		/// <summary>
		/// inRecursion reads one plain property from parentObject. Otherwise the dotted path starts
		/// at the control when one is held, else at parentObject. Types are resolved segment by
		/// segment first, then values are read along the chain, and a null final value is returned
		/// as is.
		/// </summary>
		internal object determineCollectionObject(object parentObject, bool inRecursion) {
			if (mappingType == null) {
				return null;
			}
			if (inRecursion) {
				PropertyInfo collectionPropInfo = parentObject.GetType().GetProperty(collectionPropInfoRecursive);
				if (collectionPropInfo == null) {
					return null;
				}
				object collectionObject = collectionPropInfo.GetValue(parentObject, null);
				if (collectionObject == null || !(collectionObject is IList) || !(collectionObject is ICollection)) {
					return null;
				}
				return collectionObject;
			} else {
				if (collectionProperty != null && (control != null || parentObject != null)) {
					ArrayList props = new ArrayList();
					Type type = control != null ? control.GetType() : parentObject.GetType();
					int pos = -1;
					while (true) {
						// pos holds the last dot. For "A.B": newpos 1 gives "A"; then pos 1 and
						// IndexOf returns -1, so Substring(2) gives "B" and the loop ends.
						int newpos = collectionProperty.IndexOf('.', pos + 1);
						String propName;
						if (newpos >= 0) {
							propName = collectionProperty.Substring(pos + 1, newpos - pos - 1);
						} else {
							propName = collectionProperty.Substring(pos + 1);
						}
						try {
							// An unknown segment makes GetProperty return null, so PropertyType
							// throws on null and the catch turns that into a null result.
							PropertyInfo propertyInfo = type.GetProperty(propName);
							props.Add(propertyInfo);
							type = propertyInfo.PropertyType;
						} catch (Exception) {
							return null;
						}
						pos = newpos;
						if (newpos < 0) {
							break;
						}
					}
					//type is now the type of the collection property
					Type collectionInterface = type.GetInterface("System.Collections.ICollection");
					Type listInterface = type.GetInterface("System.Collections.IList");
					Type enumerableInterface = type.GetInterface("System.Collections.IEnumerable");
					if (collectionInterface != null && listInterface != null && enumerableInterface != null) {
						object obj = control != null ? (object) control : parentObject;
						for (int i = 0; i < props.Count; i++) {
							PropertyInfo propertyInfo = props[i] as PropertyInfo;
							try {
								// An intermediate value of null makes the next instance-property
								// read throw, which ends the walk with null.
								obj = propertyInfo.GetValue(obj, null);
							} catch (Exception) {
								return null;
							}
						}
						return obj;
					} else {
						throw new ArgumentException("Collection implementiert nicht ICollection, ILIst oder IEnumerable");
					}
				}
			}
			// Reached when the mapping has no collectionProperty or there is neither control nor
			// parent to start from.
			throw new ArgumentException("Collection Objekt kann nicht bestimmt werden.");
		}


		/// <summary>
		/// Same path walk as determineCollectionObject, without the interface check, returning the
		/// current value of the relation property; applyObjects uses it to find the object to write
		/// back.
		/// </summary>
		private object determineRelationObject(object parentObject, bool inRecursion) {
			if (mappingType == null) {
				return null;
			}
			if (inRecursion) {
				PropertyInfo relationPropInfo = parentObject.GetType().GetProperty(relationPropInfoRecursive);
				if (relationPropInfo == null) {
					return null;
				}
				return relationPropInfo.GetValue(parentObject, null);
			} else {
				if (relationProperty != null && (control != null || parentObject != null)) {
					ArrayList props = new ArrayList();
					Type type = control != null ? control.GetType() : parentObject.GetType();
					int pos = -1;
					while (true) {
						int newpos = relationProperty.IndexOf('.', pos + 1);
						String propName;
						if (newpos >= 0) {
							propName = relationProperty.Substring(pos + 1, newpos - pos - 1);
						} else {
							propName = relationProperty.Substring(pos + 1);
						}
						try {
							PropertyInfo propertyInfo = type.GetProperty(propName);
							props.Add(propertyInfo);
							type = propertyInfo.PropertyType;
						} catch (Exception) {
							return null;
						}
						pos = newpos;
						if (newpos < 0) {
							break;
						}
					}
					object obj = control != null ? (object) control : parentObject;
					for (int i = 0; i < props.Count; i++) {
						PropertyInfo propertyInfo = props[i] as PropertyInfo;
						try {
							obj = propertyInfo.GetValue(obj, null);
						} catch (Exception) {
							return null;
						}
					}
					return obj;
				}
			}
			throw new ArgumentException("Relation Objekt kann nicht bestimmt werden.");
		}


		/// <summary>
		/// Walks the dotted relationProperty, reading every segment but the last and assigning
		/// propValue to the last one. Unlike the two lookup methods, every failure becomes an
		/// ArgumentException. createObjects calls this with inRecursion false.
		/// </summary>
		internal void setRelationPropertyValue(object parentObject, bool inRecursion, object propValue) {
			if (mappingType == null) {
				return;
			}
			if (inRecursion) {
				PropertyInfo relationPropInfo = parentObject.GetType().GetProperty(relationPropInfoRecursive);
				if (relationPropInfo == null) {
					return;
				}
				relationPropInfo.SetValue(parentObject, propValue, null);
			}
			if (relationProperty != null && (control != null || parentObject != null)) {
				ArrayList props = new ArrayList();
				Type type = control != null ? control.GetType() : parentObject.GetType();
				int pos = -1;
				while (true) {
					int newpos = relationProperty.IndexOf('.', pos + 1);
					String propName;
					if (newpos >= 0) {
						propName = relationProperty.Substring(pos + 1, newpos - pos - 1);
					} else {
						propName = relationProperty.Substring(pos + 1);
					}
					try {
						PropertyInfo propertyInfo = type.GetProperty(propName);
						props.Add(propertyInfo);
						type = propertyInfo.PropertyType;
					} catch (Exception) {
						throw new ArgumentException("Property '" + relationProperty + "' nicht gefunden");
					}
					pos = newpos;
					if (newpos < 0) {
						break;
					}
				}
				// Path resolution starts at the control whenever one is held, even if a parent
				// object was passed.
				object obj = control != null ? control : parentObject;
				for (int i = 0; i < props.Count; i++) {
					PropertyInfo propertyInfo = props[i] as PropertyInfo;
					try {
						if (i == props.Count - 1) {
							propertyInfo.SetValue(obj, propValue, null);
						} else {
							obj = propertyInfo.GetValue(obj, null);
						}
					} catch (Exception) {
						throw new ArgumentException("Property '" + relationProperty + "' nicht gefunden");
					}
				}
				return;
			}
			throw new ArgumentException("Relation Objekt kann nicht bestimmt werden.");
		}


		/// <summary>
		/// Reverse of createObjects: copies property values back into the nodes stamped with
		/// __MappingId. The search starts with "//", so it covers the whole document, not just the
		/// subtree under xmlElement. A recursive mapping calls itself with inRecursion true, which
		/// makes the lookups read the recursive property from the current object. Objects without a
		/// stamped node are skipped.
		/// </summary>
		public void applyObjects(XmlElement xmlElement, object parentObject, bool inRecursion) {
			if (mappingType != null) {
				if (collectionProperty != null) {
					object collectionObject = determineCollectionObject(parentObject, inRecursion);
					if (collectionObject != null) {
						foreach (Object mappingObject in (IEnumerable) collectionObject) {
							String objectId = (mappingObject as IMappingObject).ObjectId;
							String mappingId = "M_" + objectId;
							// In the collection branch every node carrying the id is written, so
							// an object mapped from several nodes updates all of them.
							XmlNodeList nodes = xmlElement.SelectNodes("//node()[@__MappingId='" + mappingId + "']");
							foreach (XmlNode node in nodes) {
								foreach (MappingItem mappingItem in mappingItems) {
									mappingItem.setNodeValue(mappingObject, node);
								}
							}
							foreach (AttributeMapping childMapping in childMappings) {
								// Children always start with inRecursion false, because their own
								// path is relative to this object.
								childMapping.applyObjects(xmlElement, mappingObject, false);
							}
							if (recursive) {
								applyObjects(xmlElement, mappingObject, true);
							}
						}
					}
				} else {
					object mappingObject = determineRelationObject(parentObject, inRecursion);
					if (mappingObject != null) {
						String objectId = (mappingObject as IMappingObject).ObjectId;
						String mappingId = "M_" + objectId;
						// In the relation branch only the first node carrying the id is written.
						XmlNode node = xmlElement.SelectSingleNode("//node()[@__MappingId='" + mappingId + "']");
						if (node == null) {
							return;
						}
						foreach (MappingItem mappingItem in mappingItems) {
							mappingItem.setNodeValue(mappingObject, node);
						}
						foreach (AttributeMapping childMapping in childMappings) {
							childMapping.applyObjects(xmlElement, mappingObject, false);
						}
						if (recursive) {
							applyObjects(xmlElement, mappingObject, true);
						}
					}
				}
			} else {
				// Control-bound form: child mappings are written back first, then this mapping's
				// items on the control's own node.
				foreach (AttributeMapping childMapping in childMappings) {
						childMapping.applyObjects(xmlElement, this.mappingObject, false);
				}

				String objectId = (mappingObject as IMappingObject).ObjectId;
				String mappingId = "M_" + objectId;
				XmlNode node = xmlElement.SelectSingleNode("//node()[@__MappingId='" + mappingId + "']");
				if (node != null) {
					foreach (MappingItem mappingItem in mappingItems) {
						mappingItem.setNodeValue(mappingObject, node);
					}
				}
			}
		}


		/// <summary>
		/// Resolves the item's property path against the mapping type, or against the control-bound
		/// object's type, and then against every registered derived type. A null assembly or a
		/// derived name that does not resolve leaves the item out without notice. Hashtable
		/// enumeration order is not defined, so the order the derived types are tried in is not
		/// fixed.
		/// </summary>
		public void addMappingItem(MappingItem mappingItem, Assembly assembly) {
			if (assembly == null) {
				return;
			}
			Type[] types = new Type[derivedMappingTypes.Count];
			IDictionaryEnumerator dicEnum = derivedMappingTypes.GetEnumerator();
			int cpos = 0;
			while (dicEnum.MoveNext()) {
				Type type = assembly.GetType((String) dicEnum.Value);
				if (type == null) {
					return;
				}
				types[cpos++] = type;
			}
			if (mappingType != null) {
				mappingItem.setPropertyInfo(mappingType, types);
			} else {
				mappingItem.setPropertyInfo(mappingObject.GetType(), types);
			}
			mappingItems.Add(mappingItem);
		}


		/// <summary>
		/// No duplicate check is made; the constructor is the caller, once for each new child.
		/// </summary>
		public void addChildMapping(AttributeMapping childMapping) {
			childMappings.Add(childMapping);
		}


		/// <summary>
		/// The subclass has to be a strict subclass of mappingType, because IsSubclassOf is false
		/// for the type itself. It must sit in the control's assembly, and when a janusClass key is
		/// registered twice the first registration is kept.
		/// </summary>
		public void addDerivedMappingType(string janusDerivedClass, String derivedMappingTypeName) {
			Assembly assembly = Assembly.GetAssembly(control != null ? control.GetType() : parentMapping.RootControl.GetType());
			Type derivedType = assembly.GetType(derivedMappingTypeName);
			
			if (mappingType == null) {
				throw new ArgumentException("mappingType ist Null");
			}
			if (derivedType == null) {
				throw new ArgumentException(derivedMappingTypeName + " nicht gefunden.");
			}
			if (!derivedType.IsSubclassOf(mappingType)) {
				throw new ArgumentException(derivedType.FullName + " ist nicht von " + mappingType.FullName + " abgeleitet.");
			}
			if (!derivedMappingTypes.ContainsKey(janusDerivedClass)) {
				derivedMappingTypes.Add(janusDerivedClass, derivedType.FullName);
			}
		}


		/// <summary>
		/// Returns a new array, so changing it does not change the tree.
		/// </summary>
		public AttributeMapping [] ChildMappings {
			get { return childMappings.ToArray(typeof(AttributeMapping)) as AttributeMapping[]; }
		}


		public Type MappingType {
			get { return mappingType; }
		}


		/// <summary>
		/// Walks up one parent per nesting level until a mapping holding the control is found.
		/// </summary>
		public JanusDotNetControl RootControl {
			get {
				return control != null ? control : parentMapping.RootControl;
			}
		}


		public String JanusClass {
			get { return janusClass; }
			set { janusClass = value; }
		}


		public String JanusRelationRole {
			get { return janusRelationRole; }
			set { janusRelationRole = value; }
		}


		public String JanusInverseRelationRole {
			get { return janusInverseRelationRole; }
			set { janusInverseRelationRole = value; }
		}


		/// <summary>
		/// Both flags are false for the control-bound form; a typed mapping has at least one set,
		/// and can have both.
		/// </summary>
		public bool To1Relation {
			get { return relationProperty != null; }
		}


		public bool ToManyRelation {
			get { return collectionProperty != null; }
		}


		/// <summary>
		/// The live table, not a copy; changes affect later instantiation.
		/// </summary>
		internal Hashtable DerivedMappingTypes {
			get { return derivedMappingTypes; }
		}
		

		/// <summary>
		/// The live list, not a copy.
		/// </summary>
		internal ArrayList MappingItems {
			get { return mappingItems; }
		}

		/// <summary>
		/// Couples one dotted property path of the mapped object with one XPath relative to the
		/// object's data node. setPropertyValue reads node text into the property, setNodeValue
		/// writes the property back, and setPropertyInfo must have resolved the path before either
		/// does anything.
		/// </summary>
		public class MappingItem {
			/// <summary>
			/// Used in both directions, so a DateTime written by setNodeValue can be parsed again
			/// by setPropertyValue; day and month come first, and single-digit fields need no
			/// leading zero.
			/// </summary>
			private const String DATE_TIME_FORMAT = "d.M.yyyy H:m:s";
			private String xPathExpression;
			private ArrayList propertyInfos = new ArrayList();
			private String propertyName;
			private String janusAttributeName;
			private bool readOnly;

			/// <summary>
			/// xPath, property and janusAttributeName are required; the optional attribute is
			/// spelled "readonly", and only "true" turns it on.
			/// </summary>
			public static MappingItem createFromXml(XmlNode itemNode) {
				XmlAttributeCollection attributes = itemNode.Attributes;

				//mapping item xpath
				String xPathExpression;
				XmlAttribute xPathAttr = attributes.GetNamedItem("xPath") as XmlAttribute;
				if (xPathAttr == null) {
					throw new CreateFromXmlException("xPath not found");
				} else {
					xPathExpression = xPathAttr.Value;
				}

				//property
				String propertyName;
				XmlAttribute propAttr = attributes.GetNamedItem("property") as XmlAttribute;
				if (propAttr == null) {
					throw new CreateFromXmlException("property not found");
				} else {
					propertyName = propAttr.Value;
				}

				//janusAttributeName
				String janusAttributeName;
				XmlAttribute janusAttrAttr = attributes.GetNamedItem("janusAttributeName") as XmlAttribute;
				if (janusAttrAttr == null) {
					throw new CreateFromXmlException("janusAttributeName not found");
				} else {
					janusAttributeName = janusAttrAttr.Value;
				}

				//readOnly
				bool readOnly = false;
				XmlAttribute readOnlyAttr = attributes.GetNamedItem("readonly") as XmlAttribute;
				if (readOnlyAttr != null) {
					readOnly = readOnlyAttr.Value == "true";
				}

				return new MappingItem(xPathExpression, propertyName, janusAttributeName, readOnly);
			}


			public MappingItem(String xPathExpression, String propertyName, String janusAttributeName, bool readOnly) {
				this.xPathExpression = xPathExpression;
				this.propertyName = propertyName;
				this.janusAttributeName = janusAttributeName;
				this.readOnly = readOnly;
			}


			/// <summary>
			/// Reads the target node's InnerText and converts it to the type of the path's last
			/// property. Every intermediate object is collected in objList, the converted value is
			/// assigned on the innermost one, and each intermediate is then written back from the
			/// inside out, so that a struct intermediate, which GetValue returns as a boxed copy,
			/// really receives the change. Property types not handled below are left unchanged.
			/// </summary>
			public void setPropertyValue(object obj, XmlNode node) {
				if (propertyInfos.Count > 0) {
					XmlNode attrNode = node.SelectSingleNode(xPathExpression);
					if (attrNode != null) {
						String attrValue = attrNode.InnerText;
						try {
							ArrayList objList = new ArrayList();
							objList.Add(obj);
							object actualObj = obj;
							for (int i = 0; i < propertyInfos.Count-1; i++) {
								PropertyInfo propInfo = propertyInfos[i] as PropertyInfo;
								try {
									actualObj = propInfo.GetValue(actualObj, null);
								} catch (ArgumentException) {
									return;
								}
								objList.Add(actualObj);
							}
							PropertyInfo lastPropertyInfo = propertyInfos[propertyInfos.Count - 1] as PropertyInfo;
							object lastObj = objList[objList.Count - 1];
							if (lastPropertyInfo.PropertyType == typeof(String)) {
								lastPropertyInfo.SetValue(lastObj, attrValue, null);
							} else if (lastPropertyInfo.PropertyType == typeof(float) || lastPropertyInfo.PropertyType == typeof(double)) {
								if (attrValue != "") {
									// Strips a trailing unit after the last space, so "3,250.75 m"
									// becomes "3,250.75", and the format below reads that as
									// 3250.75 with "," as the group separator.
									int pos = attrValue.LastIndexOf(' ');
									if (pos >= 0) {
										//value contains unit.decimal-string.unit
										attrValue = attrValue.Substring(0, pos);
									}
									NumberFormatInfo ni = new NumberFormatInfo();
									ni.NumberDecimalSeparator = ".";
									ni.NumberGroupSeparator = ",";
									if (lastPropertyInfo.PropertyType == typeof(float)) {
										lastPropertyInfo.SetValue(lastObj, Single.Parse(attrValue, ni), null);
									} else {
										lastPropertyInfo.SetValue(lastObj, Double.Parse(attrValue, ni), null);
									}
								} else {
									if (lastPropertyInfo.PropertyType == typeof(float)) {
										// Empty text stores NaN, which setNodeValue turns back
										// into an empty value.
										lastPropertyInfo.SetValue(lastObj, Single.NaN, null);
									} else {
										lastPropertyInfo.SetValue(lastObj, Double.NaN, null);
									}
								}
							} else if (lastPropertyInfo.PropertyType == typeof(int)) {
								if (attrValue != "") {
									int pos = attrValue.LastIndexOf(' ');
									if (pos >= 0) {
										//value contains unit.decimal-string.unit
										attrValue = attrValue.Substring(0, pos);
									}
									// Parsed with the current culture; empty text stores
									// Int32.MinValue as the marker for "no value".
									lastPropertyInfo.SetValue(lastObj, Int32.Parse(attrValue), null);
								} else {
									lastPropertyInfo.SetValue(lastObj, Int32.MinValue, null);
								}
							} else if (lastPropertyInfo.PropertyType == typeof(bool)) {
								// Only the exact texts "true" and "false" are accepted; anything
								// else leaves the property unchanged.
								if (attrValue == "true") {
									lastPropertyInfo.SetValue(lastObj, true, null);
								} else if (attrValue == "false") {
									lastPropertyInfo.SetValue(lastObj, false, null);
								}
							} else if (lastPropertyInfo.PropertyType == typeof(Date)) {
								if (attrValue != "") {
									lastPropertyInfo.SetValue(lastObj, Date.parse(attrValue), null);
								} else {
									// Empty text stores a value built from tick 0.
									lastPropertyInfo.SetValue(lastObj, new Date(new DateTime(0)), null);
								}
							} else if (lastPropertyInfo.PropertyType == typeof(Time)) {
								if (attrValue != "") {
									lastPropertyInfo.SetValue(lastObj, Time.parse(attrValue), null);
								} else {
									lastPropertyInfo.SetValue(lastObj, new Time(new DateTime(0)), null);
								}
							} else if (lastPropertyInfo.PropertyType == typeof(DateTime)) {
								if (attrValue != "") {
									// Must match DATE_TIME_FORMAT exactly, or a FormatException
									// ends up in the message box below.
									lastPropertyInfo.SetValue(lastObj, DateTime.ParseExact(attrValue, DATE_TIME_FORMAT, null), null);
								} else {
									lastPropertyInfo.SetValue(lastObj, new DateTime(0), null);
								}
							} else if (lastPropertyInfo.PropertyType == typeof(Currency)) {
								if (attrValue != "") {
									lastPropertyInfo.SetValue(lastObj, Currency.parse(attrValue), null);
								} else {
									lastPropertyInfo.SetValue(lastObj, new Currency(Double.NaN), null);
								}
							}
							// For the path "A.B" the list holds [obj, a]: B was set on a, then
							// this loop assigns a to A on obj and removes it.
							for (int i = propertyInfos.Count-2; i >= 0 ; i--) {
								PropertyInfo propInfo = propertyInfos[i] as PropertyInfo;
								propInfo.SetValue(objList[objList.Count - 2], objList[objList.Count - 1], null);
								objList.RemoveAt(objList.Count - 1);
							}
						} catch (ArgumentException) {
						} catch (Exception exc) {
							MessageBox.Show(exc.ToString(), "Exception: " + exc.ToString());
						}
					}
				}
			}


			/// <summary>
			/// Mirror of setPropertyValue: reads the last property along the path and writes its
			/// text into the target node. The "no value" markers NaN, Int32.MinValue, tick count 0
			/// and an invalid Date, Time or Currency become an empty string. A property type not
			/// handled below also writes an empty string, clearing the node.
			/// </summary>
			public void setNodeValue(object obj, XmlNode node) {
				if (propertyInfos.Count > 0) {
					XmlNode attrNode = node.SelectSingleNode(xPathExpression);
					if (attrNode != null) {
						// A read-only item is never written back; its element is only marked with
						// read_only="true", and that mark is added at most once.
						if (readOnly) {
							if (attrNode is XmlElement && !((XmlElement) attrNode).HasAttribute("read_only")) {
								XmlAttribute readOnlyAttr = attrNode.OwnerDocument.CreateAttribute("read_only");
								readOnlyAttr.Value = "true";
								attrNode.Attributes.Append(readOnlyAttr);
							}
							return;
						}
						try {
							ArrayList objList = new ArrayList();
							objList.Add(obj);
							object actualObj = obj;
							for (int i = 0; i < propertyInfos.Count - 1; i++) {
								PropertyInfo propInfo = propertyInfos[i] as PropertyInfo;
								try {
									actualObj = propInfo.GetValue(actualObj, null);
								} catch (ArgumentException) {
									return;
								}
								objList.Add(actualObj);
							}
							PropertyInfo lastPropertyInfo = propertyInfos[propertyInfos.Count - 1] as PropertyInfo;
							object lastObj = objList[objList.Count - 1];
							String attrValue = "";
							if (lastPropertyInfo.PropertyType == typeof(String)) {
								String val = (String) lastPropertyInfo.GetValue(lastObj, null);
								attrValue = val != null ? val : "";
							} else if (lastPropertyInfo.PropertyType == typeof(float) || lastPropertyInfo.PropertyType == typeof(double)) {
								NumberFormatInfo ni = new NumberFormatInfo();
								ni.NumberDecimalSeparator = ".";
								ni.NumberGroupSeparator = ",";
								if (lastPropertyInfo.PropertyType == typeof(float)) {
									float val = (float) lastPropertyInfo.GetValue(lastObj, null);
									// Written with "." as the decimal separator, so the result
									// parses again with the same format info in setPropertyValue.
									attrValue = Single.IsNaN(val) ? "" : val.ToString(ni);
								} else {
									double val = (double) lastPropertyInfo.GetValue(lastObj, null);
									attrValue = Double.IsNaN(val) ? "" : val.ToString(ni);
								}
							} else if (lastPropertyInfo.PropertyType == typeof(int)) {
								int val = (int) lastPropertyInfo.GetValue(lastObj, null);
								attrValue = val == Int32.MinValue ? "" : val.ToString();
							} else if (lastPropertyInfo.PropertyType == typeof(bool)) {
								// Lowercase, the form that setPropertyValue reads back.
								attrValue = (bool) lastPropertyInfo.GetValue(lastObj, null) ? "true" : "false";
							} else if (lastPropertyInfo.PropertyType == typeof(Date)) {
								Date val = (Date) lastPropertyInfo.GetValue(lastObj, null);
								attrValue = val.Valid ? val.ToString() : "";
							} else if (lastPropertyInfo.PropertyType == typeof(Time)) {
								Time val = (Time) lastPropertyInfo.GetValue(lastObj, null);
								attrValue = val.Valid ? val.ToString() : "";
							} else if (lastPropertyInfo.PropertyType == typeof(DateTime)) {
								DateTime val = (DateTime) lastPropertyInfo.GetValue(lastObj, null);
								attrValue = val.Ticks > 0 ? val.ToString(DATE_TIME_FORMAT) : "";
							} else if (lastPropertyInfo.PropertyType == typeof(Currency)) {
								Currency val = (Currency) lastPropertyInfo.GetValue(lastObj, null);
								attrValue = val.Valid ? val.ToString() : "";
							}

							// An attribute gets its value replaced. An element whose first child
							// is CDATA keeps that section with new content, and any other element
							// has all its children replaced by one text node. Other node types are
							// left as they are.
							switch (attrNode.NodeType) {
								case XmlNodeType.Attribute:
									attrNode.Value = attrValue;
									break;
								case XmlNodeType.Element:
									if (attrNode.FirstChild != null && attrNode.FirstChild.NodeType == XmlNodeType.CDATA) {
										attrNode.FirstChild.Value = attrValue;
									} else {
										attrNode.InnerText = attrValue;
									}
									break;
							}
						} catch (ArgumentException) {
						} catch (Exception exc) {
							MessageBox.Show(exc.ToString(), "Exception: " + exc.ToString());
						}
					}
				}
			}

			/// <summary>
			/// Each candidate type (the mapping type, then every derived type) resets the list and
			/// rebuilds the dotted path from scratch, and the first type on which the path resolves
			/// wins. Only when it fails on every type does the list end up empty and the item get
			/// rejected.
			/// </summary>
			public void setPropertyInfo(Type type, Type[] derivedTypes) {
				ArrayList types = new ArrayList();
				types.Add(type);
				types.AddRange(derivedTypes);
				foreach (Type t in types) {
					propertyInfos.Clear();
					Type actualType = t;
					int pos = -1;
					while (true) {
						int newpos = propertyName.IndexOf('.', pos + 1);
						String propName;
						if (newpos >= 0) {
							propName = propertyName.Substring(pos + 1, newpos - pos - 1);
						} else {
							propName = propertyName.Substring(pos + 1);
						}
						// Resolution uses each segment's declared property type, so a property
						// that exists only on a runtime subtype of an intermediate value is not
						// found.
						PropertyInfo propertyInfo = actualType.GetProperty(propName);
						if (propertyInfo == null) {
							propertyInfos.Clear();
							break;
						} else {
							propertyInfos.Add(propertyInfo);
							actualType = propertyInfo.PropertyType;
						}
						pos = newpos;
						if (newpos < 0) {
							break;
						}
					}
					if (propertyInfos.Count > 0) {
						break;
					}
				}
				if (propertyInfos.Count == 0) {
					throw new ArgumentException("Property existiert nicht: " + propertyName);
				}
			}

			public String JanusAttributeName {
				get { return janusAttributeName; }
			}

			public String PropertyName {
				get { return propertyName; }
			}
		}
	}
}
