/*
 * Describes one particular object of a class, named by an object id, together with the attributes
 * and relations to export or import for it. createFromXml reads an ObjectDescription element and
 * builds the description, which registers itself with the ModelDescription. It then sets the oid
 * read from the file and passes Attribute and RelationDescription children to their parsers, which
 * add themselves to the lists here. A newly created description gets a generated id that no other
 * object description in the model has yet. exportToXml writes the class name, oid, flag and child
 * descriptions back in the same shape.
 */
using System;
using System.Collections;
using System.Xml;

namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Description of a concrete Object.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ObjectDescription : AbstractDescription
	{
		/// <summary>
		/// The described class.
		/// </summary>
		private JClass jClass;

		/// <summary>
		/// Name of the object.
		/// </summary>
		private string idObject;

		/// <summary>
		/// List of descriptions of the attributes to export/import.
		/// </summary>
		private System.Collections.ArrayList listAttributeDescription;

		/// <summary>
		/// List of descriptions of the relations to export/import.
		/// </summary>
		private System.Collections.ArrayList listRelationDescription;

		/// <summary>
		/// description of the containing model
		/// </summary>
		private ModelDescription modelDesc;

		/// <summary>
		/// Flag: skip attributes not containing in the XSL
		/// </summary>
		private bool skipSpecifiedAttributes;

				
		/// <summary>
		/// Create an instance of this class, that contains all information that is
		/// specified in an Xml-document.
		/// </summary>
		internal static void createFromXml(JModel model,
			ModelDescription modelDesc, System.Xml.XmlNode objectNode)
		{
			System.Xml.XmlAttributeCollection attributes =
				objectNode.Attributes;
			System.Xml.XmlAttribute attr_className
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("className");
			if(attr_className == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'className' not found");
			}
			string className = attr_className.Value;

			System.Xml.XmlAttribute attr_oid
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("oid");
			if(attr_oid == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'oid' not found");
			}
			string oid = attr_oid.Value;

			System.Xml.XmlAttribute attr_skipSpecifiedAttributes
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("skipSpecifiedAttributes");
			// Only the exact value "true" sets the flag; a missing or different value gives false.
			bool skipSpecifiedAttributes = (attr_skipSpecifiedAttributes != null) ? (attr_skipSpecifiedAttributes.Value == "true") : false;

			// The lookup key is the model name, a dot, and the className attribute.
			JClass jClass = model.getJClass(model.Name + "." + className);
			if(jClass == null)
			{
				throw new System.Xml.XmlException("Class '" + className
					+ "' not found.");
			}

			ObjectDescription objectDesc
				= new ObjectDescription(modelDesc, jClass);
				
			// Replaces the id generated by the constructor with the oid from the file; no
			// uniqueness check is made on it.
			objectDesc.IdObject = oid;
			objectDesc.SkipSpecifiedAttributes = skipSpecifiedAttributes;

			IEnumerator childs = objectNode.ChildNodes.GetEnumerator();
			while(childs.MoveNext())
			{
				System.Xml.XmlNode childNode = (System.Xml.XmlNode)childs.Current;
				if(childNode.LocalName == "Attribute")
				{
					AttributeDescription.createFromXml(jClass, objectDesc,
						childNode);
				}
				else if(childNode.LocalName == "RelationDescription")
				{
					RelationDescription.createFromXml(jClass, objectDesc,
						childNode, false);
				}
			}
		}

		/// <summary>
		/// Builds the id from the class name, an underscore and the lowest number from 0 up that no
		/// registered object description uses. With Person_0 and Person_1 taken, the loop tries
		/// Person_0, then Person_1, then Person_2, and keeps Person_2.
		/// </summary>
		public ObjectDescription(ModelDescription modelDesc, JClass jClass)
		{
			this.jClass = jClass;
			listAttributeDescription = new System.Collections.ArrayList();
			listRelationDescription = new System.Collections.ArrayList();

			this.modelDesc = modelDesc;
			int number = 0;
			string name = jClass.Name + "_" + number;
			bool runAgain = true;
			
			// The snapshot is taken before this instance is added, so the new object never
			// collides with itself.
			ObjectDescription[] objs = modelDesc.getObjectDescriptions();
			while(runAgain)
			{
				runAgain = false;
				// After a hit the scan starts over with the next number, because the list is not
				// ordered and every new candidate must be checked against all entries.
				foreach(ObjectDescription obj in objs)
				{
					if(obj.IdObject == name)
					{
						runAgain = true;
						name = jClass.Name + "_" + (++number);
						break;
					}
				}
			}
			
			idObject = name;
			// Registered only after the id is fixed; Dispose removes it again.
			modelDesc.addObjectDescription(this);
		}

		public void exportToXml(System.Xml.XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("ObjectDescription");
			xmlWriter.WriteAttributeString("className", jClass.Name);
			xmlWriter.WriteAttributeString("oid", idObject);

			// The flag is written every time, true or false.
			xmlWriter.WriteAttributeString("skipSpecifiedAttributes",
				(skipSpecifiedAttributes) ? "true" : "false");

			IEnumerator attributes = listAttributeDescription.GetEnumerator();
			while(attributes.MoveNext())
			{
				((AttributeDescription)attributes.Current).exportToXml(xmlWriter);
			}

			IEnumerator relations = listRelationDescription.GetEnumerator();
			while(relations.MoveNext())
			{
				((RelationDescription)relations.Current).exportToXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}

		public override void Dispose()
		{
			this.modelDesc.removeObjectDescription(this);
		}

		public override string ToString()
		{
			return "Object " + jClass.Name + ": oid=\"" + idObject + "\"";
		}


		/// <summary>
		/// Returns a copy, so changing the returned array does not change the list.
		/// </summary>
		public AttributeDescription[] getAttributeDescriptions()
		{
			AttributeDescription[] ret = new AttributeDescription[listAttributeDescription.Count];
			listAttributeDescription.CopyTo(ret);
			return ret;
		}

		public void addAttributeDescription(AttributeDescription attrDesc)
		{
			this.listAttributeDescription.Add(attrDesc);
		}

		public void removeAttributeDescriptions()
		{
			this.listAttributeDescription.Clear();
		}

		public void removeAttributeDescription(AttributeDescription attrDesc)
		{
			this.listAttributeDescription.Remove(attrDesc);
		}

		public RelationDescription[] getRelationDescriptions()
		{
			RelationDescription[] ret = new RelationDescription[listRelationDescription.Count];
			listRelationDescription.CopyTo(ret);
			return ret;
		}

		public void addRelationDescription(RelationDescription relDesc)
		{
			this.listRelationDescription.Add(relDesc);
		}

		public void removeRelationDescription(RelationDescription relDesc)
		{
			this.listRelationDescription.Remove(relDesc);
		}

		public JClass JClass
		{
			get { return jClass; }
		}

		/// <summary>
		/// The setter accepts any value, including an id another object already uses.
		/// </summary>
		public string IdObject
		{
			get { return idObject; }
			set { idObject = value; }
		}

		public bool SkipSpecifiedAttributes
		{
			get { return skipSpecifiedAttributes; }
			set { skipSpecifiedAttributes = value; }
		}
	}
}
