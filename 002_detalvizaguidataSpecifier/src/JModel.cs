/*
 * Root of the object model built from the validated XML. createJModelFromXml checks for a Model
 * element and reads its required name and optional ergName. It then passes each Class child to
 * JClass.createJClassFromXml, which adds the class to this model through addJClass. Classes are
 * kept in a list sorted by class name, while lookups go by id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(false)]
    public class JModel
    {
        public static JModel createJModelFromXml(XmlElement xmlElement)
        {
            // The root element must be Model, otherwise loading aborts.
            if (xmlElement.LocalName != "Model")
            {
                throw new CreateFromXmlException();
            }

            XmlAttributeCollection attributeList = xmlElement.Attributes;

            XmlAttribute xmlAttribute;
            // Fetch model name
            string name;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("name");
            if (xmlAttribute != null)
            {
                name = xmlAttribute.Value;
            }
            else
                throw new CreateFromXmlException();

            JModel jmodel = new JModel(name);

            // Fetch model description for entire result in German language (optional)
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("ergName");
            if (xmlAttribute != null)
             jmodel.ErgName = xmlAttribute.Value;

            // Classes that appear later in the document may already exist, because base, relation
            // and declaring classes are built on demand; createJClassFromXml returns the existing
            // class for a repeated id.
            IEnumerator enumXmlNode = xmlElement.ChildNodes.GetEnumerator();
            while (enumXmlNode.MoveNext())
            {
                XmlNode xmlNode = (XmlNode)enumXmlNode.Current;
                if (xmlNode.LocalName == "Class")
                {
                    // The return value is not needed, because the class registers itself in the
                    // model.
                    JClass jclass = JClass.createJClassFromXml(xmlNode, jmodel);
                }
                else
                {
                    // Any child that is not a Class element aborts loading, even an XML comment
                    // node, whose LocalName is "#comment".
                    throw new CreateFromXmlException();
                }
            }
            return jmodel;
        }

        private JModel()
        {
        }
        // Initializer
        public JModel(string name)
        {
            this.name = name;
            this.listJClass = new ArrayList();
        }
        // Properties:

        // Get name of model
        public string Name
        {
            get
            {
                return name;
            }
        }
        // Get or set name of model's description (if present) for entire text in German language
        public string ErgName
        {
            get
            {
                return ergName != null ? ergName : Name;
            }
            set
            {
                this.ergName = value;
            }
        }
        public void addJClass(JClass aJClass)
        {
            this.listJClass.Add(aJClass);
            // Sorting after every add keeps the list in name order through JClass.CompareTo, so
            // adding "B" and then "A" gives [A, B], and getJClasses returns the classes in that
            // order.
            listJClass.Sort();
        }
        // Get the class object of class with the given id or null if not existent
        public JClass getJClass(string id)
        {
            // This is a linear search by Id; the name ordering does not speed it up.
            IEnumerator enumJClass = listJClass.GetEnumerator();
            while (enumJClass.MoveNext())
            {
                JClass jclass = (JClass)enumJClass.Current;
                if (jclass.Id == id)
                {
                    return jclass;
                }
            }
            // Null tells the XML loaders to build the missing class from its element.
            return null;
        }
        // Get all classes of that model
        public JClass[] getJClasses()
        {
            // Callers receive a copy, so changes to the array do not affect the model's list.
            JClass[] classList = new JClass[listJClass.Count];
            listJClass.CopyTo(classList);
            return classList;
        }

        // data:
        private string name;
        private string ergName;

        private ArrayList listJClass;
    }
}
