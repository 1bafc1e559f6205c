/*
 * Root of the description tree. It holds the settings of the generated document (root tag,
 * namespace, doctype, dialect, technical enums) and the top-level extent and object descriptions.
 * createFromXml checks the XmlDescription element, reads these settings and passes every
 * ExtentDescription and ObjectDescription child to that class's parser, whose constructors
 * register the new nodes in this instance's lists. exportToXml writes an indented document with
 * the same element and attribute names, extents first and then objects, each writing its own
 * subtree. Empty namespace and doctype values are stored as null and left out of the output.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace de.talviza.gui.dataSpecifier
{
	/// <summary>
	/// Root-node of the tree.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ModelDescription : AbstractDescription
	{
		private string rootTag;
		private string namespaceURI;
		private string doctypeSystem;
		private ExportDialect dialect;
		private bool technicalEnums;
		private System.Collections.ArrayList listExtentDescription;
		private System.Collections.ArrayList listObjectDescription;


		public static ModelDescription createFromXml(System.Xml.XmlElement xmlElement, JModel model)
		{
			// Any other root element name throws before any attribute is read.
			if(xmlElement.LocalName != "XmlDescription")
			{
				throw new System.Xml.XmlException("Invalid Node: "
					+ xmlElement.LocalName);
			}

			System.Xml.XmlAttributeCollection attributes =
				xmlElement.Attributes;
			System.Xml.XmlAttribute attr_rootTag
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("rootTag");
			if(attr_rootTag == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'rootTag' not found");
			}
			string rootTag = attr_rootTag.Value;

			ExportDialect dialect;
			System.Xml.XmlAttribute attr_dialect
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("dialect");
			if(attr_dialect == null)
			{
				throw new System.Xml.XmlException(
					"Attribute 'dialect' not found");
			}
			// The dialect attribute is required and must be exactly generic or notGeneric; any
			// other value throws instead of falling back to the constructor's default.
			if(attr_dialect.Value == "generic")
			{
				dialect = ExportDialect.Generic;
			}
			else if(attr_dialect.Value == "notGeneric")
			{
				dialect = ExportDialect.Not_Generic;
			}
			else
			{
				throw new System.Xml.XmlException(
					"Value for Attribute 'dialect' invalid: "
					+ attr_dialect.Value);
			}

			System.Xml.XmlAttribute attr_namespaceNS
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("namespaceURI");
			string namespaceURI
				= (attr_namespaceNS != null)
					? attr_namespaceNS.Value
					: "";
			
			System.Xml.XmlAttribute attr_doctypeSystem
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("doctypeSystem");
			string doctypeSystem
				= (attr_doctypeSystem != null)
					? attr_doctypeSystem.Value
					: "";

			System.Xml.XmlAttribute attr_technicalEnums
				= (System.Xml.XmlAttribute)
					attributes.GetNamedItem("technicalEnums");
			bool technicalEnums
				= (attr_technicalEnums != null)
				? (attr_technicalEnums.Value == "true")
				: false;

			// The instance has to exist before the children are parsed, because their constructors
			// add themselves to it.
			ModelDescription ret = new ModelDescription(rootTag);
			ret.NamespaceURI = namespaceURI;
			ret.DoctypeSystem = doctypeSystem;
			ret.Dialect = dialect;
			ret.TechnicalEnums = technicalEnums;

			IEnumerator childs = xmlElement.ChildNodes.GetEnumerator();
			while(childs.MoveNext())
			{
				System.Xml.XmlNode childNode = (System.Xml.XmlNode)childs.Current;
				if(childNode.LocalName == "ExtentDescription")
				{
					ExtentDescription.createFromXml(model, ret, childNode);
				}
				else if(childNode.LocalName == "ObjectDescription")
				{
					ObjectDescription.createFromXml(model, ret, childNode);
				}
			}

			return ret;
		}

		/// <summary>
		/// A new model starts with no namespace or doctype and the Not_Generic dialect;
		/// technicalEnums keeps its default of false.
		/// </summary>
		public ModelDescription(string rootTag)
		{
			this.rootTag = rootTag;
			listExtentDescription = new System.Collections.ArrayList();
			listObjectDescription = new System.Collections.ArrayList();

			namespaceURI = null;
			doctypeSystem = null;
			dialect = ExportDialect.Not_Generic;
		}

		public override void Dispose()
		{
		}

		public void exportToXml(System.IO.TextWriter outWriter)
		{
			// The output is indented with one tab per level.
			XmlTextWriter xmlWriter = new XmlTextWriter(outWriter);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.Indentation = 1;
			xmlWriter.IndentChar = '\t';

			xmlWriter.WriteStartDocument();
			// The DOCTYPE always names the fixed system id xmlInterface.dtd; the doctypeSystem
			// setting is written only as an attribute of the root element.
			xmlWriter.WriteDocType("XmlDescription", null, "xmlInterface.dtd", null);
			xmlWriter.WriteStartElement("XmlDescription");
			xmlWriter.WriteAttributeString("rootTag", rootTag);
			if(namespaceURI != null)
			{
				xmlWriter.WriteAttributeString("namespaceURI", namespaceURI);
			}
			if(doctypeSystem != null)
			{
				xmlWriter.WriteAttributeString("doctypeSystem", doctypeSystem);
			}
			// Each dialect is written under the same name that createFromXml accepts for it.
			switch(dialect)
			{
				case ExportDialect.Generic:
				{
					xmlWriter.WriteAttributeString("dialect", "generic");
					break;
				}
				case ExportDialect.Not_Generic:
				{
					xmlWriter.WriteAttributeString("dialect", "notGeneric");
					break;
				}
			}
			xmlWriter.WriteAttributeString("technicalEnums",
				(technicalEnums) ? "true" : "false");

			IEnumerator extents = listExtentDescription.GetEnumerator();
			while(extents.MoveNext())
			{
				((ExtentDescription)extents.Current).exportToXml(xmlWriter);
			}

			IEnumerator objects = listObjectDescription.GetEnumerator();
			while(objects.MoveNext())
			{
				((ObjectDescription)objects.Current).exportToXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
			// Ends the document; outWriter is left open for the caller.
			xmlWriter.WriteEndDocument();
		}

		/// <summary>
		/// A new model with root tag root gives root: namespace="" doctypeSystem=""
		/// dialect="Not_Generic"; technicalEnums is not shown.
		/// </summary>
		public override string ToString()
		{
			return
				rootTag + ": namespace=\""
				+ ((namespaceURI == null) ? "" : namespaceURI)
				+ "\" doctypeSystem=\""
				+ ((doctypeSystem == null) ? "" : doctypeSystem)
				+ "\" dialect=\""
				+ dialect
				+ "\"";
		}

		public string RootTag
		{
			get { return rootTag; }
			set { this.rootTag = value; }
		}

		/// <summary>
		/// The getter reports null as an empty string and the setter stores an empty string as
		/// null, so "" means absent in both directions.
		/// </summary>
		public string NamespaceURI
		{
			get
			{
				if(namespaceURI == null)
				{
					return "";
				}
				return namespaceURI;
			}
			set
			{
				namespaceURI = (value != "") ? value : null;
			}
		}

		public string DoctypeSystem
		{
			get
			{
				if(doctypeSystem == null)
				{
					return "";
				}
				return doctypeSystem;
			}
			set
			{
				doctypeSystem = (value != "") ? value : null;
			}
		}

		public ExportDialect Dialect
		{
			get { return dialect; }
			set { this.dialect = value; }
		}		

		/// <summary>
		/// Returns a copy as an array; ObjectDescription's constructor uses it to pick an object id
		/// that is not yet taken.
		/// </summary>
		public ExtentDescription[] getExtentDescriptions()
		{
			ExtentDescription[] ret
				= new ExtentDescription[listExtentDescription.Count];
			listExtentDescription.CopyTo(ret);
			return ret;
		}

		public void addExtentDescription(ExtentDescription extentDesc)
		{
			listExtentDescription.Add(extentDesc);
		}

		public void removeExtentDescription(ExtentDescription extentDesc)
		{
			listExtentDescription.Remove(extentDesc);
		}

		public ObjectDescription[] getObjectDescriptions()
		{
			ObjectDescription[] ret
				= new ObjectDescription[listObjectDescription.Count];
			listObjectDescription.CopyTo(ret);
			return ret;
		}

		public void addObjectDescription(ObjectDescription objectDesc)
		{
			listObjectDescription.Add(objectDesc);
		}

		public void removeObjectDescription(ObjectDescription objectDesc)
		{
			listObjectDescription.Remove(objectDesc);
		}

		public bool TechnicalEnums
		{
			get { return technicalEnums; }
			set { this.technicalEnums = value; }
		}
	}
}
