/*
 * Reads an Attribute element into a JAttribute that belongs to a class. The constructor registers
 * the new attribute with its owning class, so the factory needs to return nothing. The declaring
 * class is looked up by id in the model, or built on demand from the document element with that
 * id. Equality and hashing both rest on the name and the declaring class.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(false)]
    public class JAttribute
    {
        public static void createJAttributeFromXml(XmlNode xmlNode, JClass aClass, JModel model)
        {
            // Any element other than Attribute aborts loading.
            if (xmlNode.LocalName != "Attribute")
            {
                throw new CreateFromXmlException();
            }

            XmlAttributeCollection attributeList = xmlNode.Attributes;

            XmlAttribute xmlAttribute;

            // Fetch attribute name
            string name;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("name");
            if (xmlAttribute != null)
            {
                name = xmlAttribute.Value;
            }
            else
                throw new CreateFromXmlException();

            // Fetch name of class in which the attribute is declared
            JClass declaringClass = null;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("declarationClass");
            if (xmlAttribute != null)
            {
                string classId = xmlAttribute.Value;
                // Looking in the model first means a class is built only once; otherwise it is
                // built from its element and registers itself in the model along the way.
                declaringClass = model.getJClass(classId);
                if (declaringClass == null)
                {
                    // Search class node with id=xmlAttribute.Value using the id attribute type
                    XmlNode classNode = xmlNode.OwnerDocument.GetElementById(classId);
                    // An id that matches no element aborts loading.
                    if (classNode == null)
                        throw new CreateFromXmlException();
                    declaringClass = JClass.createJClassFromXml(classNode, model);
                }
            }

            // The object is kept by the owning class, which the constructor registers it with.
            JAttribute jattribute = new JAttribute(name, aClass, declaringClass);

            // Fetch attribute's description for entire results in German language (optional)
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("ergName");
            if (xmlAttribute != null)
                jattribute.ErgName = xmlAttribute.Value;
        }

        public JAttribute(string name, JClass jclass, JClass declaringClass)
        {
            this.name = name;
            this.jclass = jclass;
            // Without a declaration class, the attribute counts as declared in its owning class.
            this.declaringClass = declaringClass !=null? declaringClass : jclass;
            jclass.addJAttribute(this);
        }
        public override bool Equals(object obj)
        {
            if (obj is JAttribute)
            {
                JAttribute jattribute = obj as JAttribute;
                // Attributes reached through different subclasses are equal when the name and the
                // declaring class object match; JClass.getJAttributes relies on this to drop
                // duplicates.
                if (jattribute.Name == this.Name && jattribute.DeclaringClass == this.DeclaringClass)
                    return true;
            }
            // Otherwise the result falls back to reference equality.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Built from the same parts as Equals, so equal attributes hash alike; for example, id
            // "C1" and name "age" hash "C1. age".
            string s = this.DeclaringClass.Id + ". " + this.Name;
            return s.GetHashCode();
        }

        // Properties:

        // get name of attribute
        public string Name
        {
            get
            {
                return name;
            }
        }
        // Get or set name of attribut's description (if present) for entire text in German language
        public string ErgName
        {
            get
            {
                // Falls back to Name when no ergName was given.
                return ergName != null ? ergName : Name;
            }
            set
            {
                this.ergName = value;
            }
        }

        public JClass JClass
        {
            get
            {
                return jclass;
            }
        }

        public JClass DeclaringClass
        {
            get
            {
                return declaringClass;
            }
        }

        // data:
        private string name;
        private string ergName;
        private JClass jclass;
        private JClass declaringClass;
    }
}
