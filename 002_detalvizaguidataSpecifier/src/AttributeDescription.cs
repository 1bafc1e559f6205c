/*
 * Links one attribute of a class to the extent, object or relation description that owns it, so a
 * chosen attribute can be read from the XML description and written back to it. createFromXml
 * finds the attribute by name on the given class and builds an instance, whose constructor adds it
 * to the parent's attribute list; Dispose takes it out again. The constructor that is used sets
 * one of the three parent fields, and Dispose and DescribingClass both branch on which one it is.
 */
using System;
using System.Xml;

namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Description of an Attribute.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class AttributeDescription : AbstractDescription
	{
		/// <summary>
		/// The Attribute.
		/// </summary>
		private JAttribute jAttribute;

		/// <summary>
		/// Extent description the attribute belongs to.
		/// </summary>
		private ExtentDescription extentDescription;

		/// <summary>
		/// Object description the attribute belongs to.
		/// </summary>
		private ObjectDescription objectDescription;

		/// <summary>
		/// Parent when the attribute belongs to a relation; only the relation constructor sets it.
		/// </summary>
		private RelationDescription relationDescription;

		/// <summary>
		/// Create an instance of this class, that contains all information that is
		/// specified in an Xml-document.
		/// </summary>
		internal static void createFromXml(JClass jClass, AbstractDescription desc,
			System.Xml.XmlNode attrNode)
		{
			System.Xml.XmlAttributeCollection attributes =
				attrNode.Attributes;
			System.Xml.XmlAttribute attr_name
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("name");
			if(attr_name == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'name' not found");
			}
			string name = attr_name.Value;

			JAttribute jAttribute
				= jClass.getJAttribut(name);
			if(jAttribute == null)
			{
				throw new System.Xml.XmlException("Attribute '"
					+ name
					+ "'not found.");
			}

			// The new instance is not kept here because its constructor already registers it with
			// the parent. Any other parent type is rejected.
			if(desc is ExtentDescription)
			{
				new AttributeDescription((ExtentDescription)desc, jAttribute);
			}
			else if(desc is ObjectDescription)
			{
				new AttributeDescription((ObjectDescription)desc, jAttribute);
			}
			else if(desc is RelationDescription)
			{
				new AttributeDescription((RelationDescription)desc, jAttribute);
			}
			else
			{
				throw new System.Xml.XmlException(
					"Argument 'desc' is of invalid Type.");
			}
		}

		public AttributeDescription(ExtentDescription extentDesc,
			JAttribute jAttribute)
		{
			this.jAttribute = jAttribute;
			this.extentDescription = extentDesc;
			extentDesc.addAttributeDescription(this);
		}

		public AttributeDescription(ObjectDescription objDesc,
			JAttribute jAttribute)
		{
			this.jAttribute = jAttribute;
			this.objectDescription = objDesc;
			objDesc.addAttributeDescription(this);
		}

		public AttributeDescription(RelationDescription relDesc,
			JAttribute jAttribute)
		{
			this.jAttribute = jAttribute;
			this.relationDescription = relDesc;
			relDesc.addAttributeDescription(this);
		}

		public override void Dispose()
		{
			if(this.extentDescription != null)
			{
				this.extentDescription.removeAttributeDescription(this);
			}
			else if(this.objectDescription != null)
			{
				this.objectDescription.removeAttributeDescription(this);
			}
			else if(this.relationDescription != null)
			{
				this.relationDescription.removeAttributeDescription(this);
			}
		}

		public void exportToXml(System.Xml.XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Attribute");
			// Only the name is written, and it is the one value createFromXml needs to find the
			// attribute again.
			xmlWriter.WriteAttributeString("name", this.jAttribute.Name);
			xmlWriter.WriteEndElement();
		}

		public override string ToString()
		{
			return "Attribute: " + jAttribute.Name;
		}

		public JAttribute JAttribute
		{
			get { return this.jAttribute; }
		}

		/// <summary>
		/// For a relation parent this is the relation's target class, because attributes nested
		/// under a relation belong to the objects at its far end. It is null only when no parent
		/// field was set.
		/// </summary>
		public JClass DescribingClass
		{
			get
			{
				if(extentDescription != null)
				{
					return extentDescription.JClass;
				}
				else if(objectDescription != null)
				{
					return objectDescription.JClass;
				}
				else if(relationDescription != null)
				{
					return relationDescription.JRelation.RelationClass;
				}
				return null;
			}
		}
	}
}
