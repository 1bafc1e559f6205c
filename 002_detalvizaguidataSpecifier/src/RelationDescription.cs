/*
 * Describes one relation to follow from an extent, an object or another relation. It carries
 * optional filter and sort expressions, the attributes of the related class to include, and
 * further nested relations. createFromXml finds the relation by its name and target class on the
 * owning class, creates a node whose constructor adds it to the parent, and recurses into child
 * elements with the relation's target class, so relations can nest to any depth. A
 * CircularRelationDescription element wraps exactly one RelationDescription and marks it circular.
 * The flag takes effect only when the parent is a relation, and exportToXml writes the wrapper
 * back under the same condition.
 */
using System;
using System.Collections;
using System.Xml;

namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Description of a Relation.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RelationDescription : AbstractDescription
	{
		/// <summary>
		/// The Relation.
		/// </summary>
		private JRelation jRelation;

		/// <summary>
		/// List of descriptions of the relations to export/import.
		/// </summary>
		private System.Collections.ArrayList listRelationDescription;

		/// <summary>
		/// List of descriptions of the attributes to export/import.
		/// </summary>
		private System.Collections.ArrayList listAttributeDescription;

		/// <summary>
		/// an OQL filter expression.
		/// </summary>
		private string filterExpression;
		
		/// <summary>
		/// an OQL sort expression.
		/// </summary>
		private string sortExpression;

		/// <summary>
		/// Flag: is this a circular relation?
		/// </summary>
		private bool circular;
		
		/// <summary>
		/// Parent relation (in case of nested relation)
		/// </summary>
		private RelationDescription parentRelationDescription;

		/// <summary>
		/// Parent when the relation hangs directly under an extent; the constructor that is used
		/// sets one of the three parent fields.
		/// </summary>
		private ExtentDescription parentExtentDescription;

		/// <summary>
		/// Parent when the relation hangs directly under an object.
		/// </summary>
		private ObjectDescription parentObjectDescription;
		
		/// <summary>
		/// Flag: skip attributes not containing in the XSL
		/// </summary>
		private bool skipSpecifiedAttributes;

		
		internal static void createFromXml(JClass jClass, AbstractDescription desc,
			System.Xml.XmlNode parentNode, bool circular)
		{
			System.Xml.XmlAttributeCollection attributes =
				parentNode.Attributes;
			System.Xml.XmlAttribute attr_relName
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("relName");
			if(attr_relName == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'relName' not found");
			}
			string relName = attr_relName.Value;

			System.Xml.XmlAttribute attr_relClassName
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("relClassName");
			if(attr_relClassName == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'relClassName' not found");
			}
			string relClassName = attr_relClassName.Value;


			System.Xml.XmlAttribute attr_filter
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("filter");
			// A missing filter or sort becomes an empty string, which the setters store as null.
			string filter = (attr_filter != null) ? attr_filter.Value : "";
			System.Xml.XmlAttribute attr_sort
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("sort");
			string sort = (attr_sort != null) ? attr_sort.Value : "";
			System.Xml.XmlAttribute attr_skipSpecifiedAttributes
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("skipSpecifiedAttributes");
			bool skipSpecifiedAttributes = (attr_skipSpecifiedAttributes != null) ? (attr_skipSpecifiedAttributes.Value == "true") : false;
			
			// The relation is matched on both its name and the name of its target class.
			JRelation relation = jClass.getJRelation(relName, relClassName);
			if(relation == null)
			{
				throw new System.Xml.XmlException("Relation '"
					+ relName
					+ "' to '"
					+ relClassName
					+ "'not found.");
			}
			
			RelationDescription relationDescription;
			
			if(desc is ExtentDescription)
			{
				relationDescription = new RelationDescription(
					(ExtentDescription)desc, relation);
			}
			else if(desc is ObjectDescription)
			{
				relationDescription = new RelationDescription(
					(ObjectDescription)desc, relation);
			}
			else if(desc is RelationDescription)
			{
				relationDescription = new RelationDescription(
					(RelationDescription)desc, relation);
			}
			else
			{
				throw new System.Xml.XmlException(
					"Argument 'desc' of invalid Type.");
			}

			relationDescription.FilterExpression = filter;
			relationDescription.SortExpression = sort;
			// The Circular setter ignores the value when the parent is an extent or an object, so
			// circular=true only takes effect for nested relations.
			relationDescription.Circular = circular;
			relationDescription.SkipSpecifiedAttributes = skipSpecifiedAttributes;

			System.Collections.IEnumerator childs =
				parentNode.ChildNodes.GetEnumerator();
			while(childs.MoveNext())
			{
				System.Xml.XmlNode node = (System.Xml.XmlNode)childs.Current;
				if(node.LocalName == "Attribute")
				{
					// Children are resolved against the related class, not the owning class,
					// because they describe the objects at the other end of the relation.
					AttributeDescription.createFromXml(relation.RelationClass,
						relationDescription, node);
				}
				else if(node.LocalName == "RelationDescription")
				{
					createFromXml(relation.RelationClass,
						relationDescription, node, false);
				}
				else if(node.LocalName == "CircularRelationDescription")
				{
					// The wrapper must have exactly one child node, and it must be a
					// RelationDescription; any other child node, such as a comment, makes this
					// check fail.
					if(node.ChildNodes.Count != 1 || 
						node.ChildNodes[0].LocalName
							!= "RelationDescription")
					{
						throw new System.Xml.XmlException(
							"CircularRelationDescription must have exactly on child node RelationDescription");
					}
					// The inner element is parsed with this node as parent and circular set to
					// true; its own children are then read as usual.
					createFromXml(relation.RelationClass,
						relationDescription, node.ChildNodes[0], true);
				}
			}
		}

		/// <summary>
		/// Each constructor registers the node with its parent right away, so a node is in the tree
		/// from its creation until Dispose.
		/// </summary>
		public RelationDescription(ExtentDescription extentDesc,
			JRelation jRelation)
		{
			this.jRelation = jRelation;
			listRelationDescription = new System.Collections.ArrayList();
			listAttributeDescription = new System.Collections.ArrayList();
			this.parentExtentDescription = extentDesc;
			extentDesc.addRelationDescription(this);
		}

		public RelationDescription(ObjectDescription objDesc,
			JRelation jRelation)
		{
			this.jRelation = jRelation;
			listRelationDescription = new System.Collections.ArrayList();
			listAttributeDescription = new System.Collections.ArrayList();
			this.parentObjectDescription = objDesc;
			objDesc.addRelationDescription(this);
		}

		public RelationDescription(RelationDescription relDesc,
			JRelation jRelation)
		{
			this.jRelation = jRelation;
			listRelationDescription = new System.Collections.ArrayList();
			listAttributeDescription = new System.Collections.ArrayList();
			this.parentRelationDescription = relDesc;
			relDesc.addRelationDescription(this);
		}

		/// <summary>
		/// Removes this node from whichever parent holds it; nested attribute and relation
		/// descriptions are not disposed here.
		/// </summary>
		public override void Dispose()
		{
			if(this.parentExtentDescription != null)
			{
				this.parentExtentDescription.removeRelationDescription(this);
			}
			else if(this.parentObjectDescription != null)
			{
				this.parentObjectDescription.removeRelationDescription(this);
			}
			else if(this.parentRelationDescription != null)
			{
				this.parentRelationDescription.removeRelationDescription(this);
			}
		}

		public void exportToXml(System.Xml.XmlTextWriter xmlWriter)
		{
			// circular
			if(canBeCircular() && circular)
			{
				xmlWriter.WriteStartElement("CircularRelationDescription");
			}
			xmlWriter.WriteStartElement("RelationDescription");
			xmlWriter.WriteAttributeString("relName", this.jRelation.Name);
			xmlWriter.WriteAttributeString("relClassName", this.jRelation.RelationClass.Name);

			if(this.filterExpression != null)
			{
				xmlWriter.WriteAttributeString("filter", this.filterExpression);				
			}
			if(this.sortExpression != null)
			{
				xmlWriter.WriteAttributeString("sort", this.sortExpression);				
			}
			xmlWriter.WriteAttributeString("skipSpecifiedAttributes",
				(skipSpecifiedAttributes) ? "true" : "false");

			// The cardinality comes from the relation model, e.g. ZeroToMany is written as 0..n;
			// createFromXml does not read it back.
			string cardinality;
			switch(this.Cardinality)
			{
				case JRelation.CardinalityT.One: cardinality = "1"; break;
				case JRelation.CardinalityT.OneToMany: cardinality = "1..n"; break;
				case JRelation.CardinalityT.ZeroOrOne: cardinality = "0..1"; break;
				case JRelation.CardinalityT.ZeroToMany: cardinality = "0..n"; break;
				default: cardinality = "unspecified"; break; 
			}
			xmlWriter.WriteAttributeString("cardinality", cardinality);

			// Attributes are written before nested relations, in the same order that
			// ExtentDescription and ObjectDescription use.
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
			// Closes the CircularRelationDescription wrapper; this test must match the one at the
			// start, so the start and end elements pair up.
			if(canBeCircular() && circular)
			{
				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Produces e.g. Relation: R filter="" sort="" circular="False", since a bool is
		/// concatenated as True or False.
		/// </summary>
		public override string ToString()
		{
			return "Relation: " + this.jRelation.Name
				+ " filter=\"" + ((filterExpression == null) ? "" : filterExpression) +
				"\" sort=\"" + ((sortExpression == null) ? "" : sortExpression) +
				"\" circular=\"" + circular + "\"";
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

		public AttributeDescription[] getAttributeDescriptions()
		{
			AttributeDescription[] ret
				= new AttributeDescription[listAttributeDescription.Count];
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

		/// <summary>
		/// Only relations nested under another relation can be circular.
		/// </summary>
		public bool canBeCircular()
		{
			return (this.parentRelationDescription != null);
		}

		public JRelation JRelation
		{
			get { return jRelation; }
		}

		/// <summary>
		/// An empty string and null mean the same here: the getter returns "" for null, and the
		/// setter stores "" as null, so exportToXml leaves the attribute out.
		/// </summary>
		public string FilterExpression
		{
			get
			{
				if(filterExpression == null)
				{
					return "";
				}
				return filterExpression;
			}
			set
			{
				filterExpression = (value != "") ? value : null;
			}
		}
		
		public string SortExpression
		{
			get
			{
				if(sortExpression == null)
				{
					return "";
				}
				return sortExpression;
			}
			set
			{
				sortExpression = (value != "") ? value : null;
			}
		}
		
		/// <summary>
		/// The setter keeps the old value, without any signal, when this node cannot be circular.
		/// </summary>
		public bool Circular
		{
			get { return circular; }
			set
			{
				if(canBeCircular())
				{
					circular = value;
				}
			}
		}

		public bool SkipSpecifiedAttributes
		{
			get { return skipSpecifiedAttributes; }
			set { skipSpecifiedAttributes = value; }
		}

		/// <summary>
		/// Read from the underlying relation each time, not stored here.
		/// </summary>
		public JRelation.CardinalityT Cardinality
		{
			get { return jRelation.Cardinality; }
		}
	}
}
