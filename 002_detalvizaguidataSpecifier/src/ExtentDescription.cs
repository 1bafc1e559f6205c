/*
 * Describes which objects of one class are selected, through an optional filter and sort
 * expression, and which of their attributes and relations are exported or imported. createFromXml
 * reads an ExtentDescription element and looks up the class in the model. It then creates the
 * description, which registers itself with the ModelDescription, and lets AttributeDescription and
 * RelationDescription parse the child elements; those add themselves to the lists here.
 * exportToXml writes the same element shape back, so an exported description can be read again. An
 * empty filter or sort is held as null and left out of the written XML.
 */
using System;
using System.Collections;
using System.Xml;

namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Description of an ObjectSet.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ExtentDescription : AbstractDescription
	{
		/// <summary>
		/// The described class.
		/// </summary>
		private JClass jClass;

		/// <summary>
		/// an OQL filter expression.
		/// </summary>
		private string filterExpression;

		/// <summary>
		/// an OQL sort expression.
		/// </summary>
		private string sortExpression;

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
			ModelDescription modelDesc, System.Xml.XmlNode extentNode)
		{
			System.Xml.XmlAttributeCollection attributes =
				extentNode.Attributes;
			System.Xml.XmlAttribute attr_className
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("className");
			if(attr_className == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'className' not found");
			}
			string className = attr_className.Value;

			System.Xml.XmlAttribute attr_filter
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("filter");
			// A missing filter or sort attribute becomes an empty string, which the property
			// setters below turn into null.
			string filter = (attr_filter != null) ? attr_filter.Value : "";
			System.Xml.XmlAttribute attr_sort
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("sort");
			string sort = (attr_sort != null) ? attr_sort.Value : "";
			System.Xml.XmlAttribute attr_skipSpecifiedAttributes
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("skipSpecifiedAttributes");
			// Only the exact text "true" turns the flag on; any other value, or a missing
			// attribute, gives false.
			bool skipSpecifiedAttributes = (attr_skipSpecifiedAttributes != null) ? (attr_skipSpecifiedAttributes.Value == "true") : false;
			
			// The class is looked up with the model name as prefix: for a model named M and
			// className P, the key is M.P.
			JClass jClass = model.getJClass(model.Name + "." + className);
			if(jClass == null)
			{
				throw new System.Xml.XmlException("Class '" + className
					+ "' not found.");
			}

			ExtentDescription extentDesc = new ExtentDescription(
				modelDesc, jClass);

			extentDesc.FilterExpression = filter;
			extentDesc.SortExpression = sort;
			extentDesc.SkipSpecifiedAttributes = skipSpecifiedAttributes;

			// Children other than Attribute and RelationDescription elements are skipped.
			IEnumerator childs = extentNode.ChildNodes.GetEnumerator();
			while(childs.MoveNext())
			{
				System.Xml.XmlNode childNode = (System.Xml.XmlNode)childs.Current;
				if(childNode.LocalName == "Attribute")
				{
					AttributeDescription.createFromXml(jClass, extentDesc,
						childNode);
				}
				else if(childNode.LocalName == "RelationDescription")
				{
					RelationDescription.createFromXml(jClass, extentDesc, childNode, false);
				}
			}
		}

		/// <summary>
		/// The constructor adds the new description to modelDesc, so it is part of the model as
		/// soon as it exists; Dispose undoes that.
		/// </summary>
		public ExtentDescription(ModelDescription modelDesc, JClass jClass)
		{
			this.jClass = jClass;
			filterExpression = null;
			sortExpression = null;
			listAttributeDescription = new System.Collections.ArrayList();
			listRelationDescription = new System.Collections.ArrayList();

			this.modelDesc = modelDesc;
			modelDesc.addExtentDescription(this);
		}

		public void exportToXml(System.Xml.XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("ExtentDescription");
			xmlWriter.WriteAttributeString("className", jClass.Name);
			if(filterExpression != null)
			{
				xmlWriter.WriteAttributeString("filter", filterExpression);
			}
			if(sortExpression != null)
			{
				xmlWriter.WriteAttributeString("sort", sortExpression);
			}
			// The flag is written every time, even when false, unlike filter and sort.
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
			this.modelDesc.removeExtentDescription(this);
		}

		/// <summary>
		/// An absent filter or sort shows as empty quotes, e.g. Extent Person: filter=""
		/// sort="name".
		/// </summary>
		public override string ToString()
		{

			return "Extent " + jClass.Name +
				": filter=\"" + ((filterExpression == null) ? "" : filterExpression) +
				"\" sort=\"" + ((sortExpression == null) ? "" : sortExpression) +
				"\"";
		}

		/// <summary>
		/// Returns a copy of the list as an array, so changing the array does not change the list.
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

		/// <summary>
		/// Clears the list without calling Dispose on the removed entries.
		/// </summary>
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
		/// The getter maps the null that means "no filter" to an empty string. The setter stores an
		/// empty string as null, which exportToXml then leaves out.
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

		public bool SkipSpecifiedAttributes
		{
			get { return skipSpecifiedAttributes; }
			set { skipSpecifiedAttributes = value; }
		}
	}
}
