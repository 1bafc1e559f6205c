using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(false)]
    public class JClass : IComparable
    {
        /// <summary>
        /// Classes can be referenced before their own element is reached (base class, declaring
        /// class, relation target). Such classes are built on demand through GetElementById. That
        /// lookup works only for attributes the schema declares as ID type.
        /// </summary>
        public static JClass createJClassFromXml(XmlNode xmlNode, JModel model)
        {
            if (xmlNode.LocalName != "Class")
            {
                throw new CreateFromXmlException();
            }

            XmlAttributeCollection attributeList = xmlNode.Attributes;

            XmlAttribute xmlAttribute;

            // fetch name of class
            string name;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("name");
            if (xmlAttribute != null)
            {
                name = xmlAttribute.Value;
            }
            else
                throw new CreateFromXmlException();

            // fetch id of class
            string id;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("id");
            if (xmlAttribute != null)
            {
                id = xmlAttribute.Value;
            }
            else
                throw new CreateFromXmlException();

            JClass baseClass = null;

            // fetch base class
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("baseClass");
            if (xmlAttribute != null)
            {
                baseClass = model.getJClass(xmlAttribute.Value);
                if (baseClass == null)
                {
                    // Search class node with id=xmlAttribute.Value using the id attribute type
                    XmlNode baseClassNode = xmlNode.OwnerDocument.GetElementById(xmlAttribute.Value);
                    if (baseClassNode == null)
                        throw new CreateFromXmlException();
                    baseClass = createJClassFromXml(baseClassNode, model);
                }
            }

            // A class already built on demand is returned unchanged. Its children were already
            // read, so reading them again would duplicate attributes and relations.
            JClass jclass = model.getJClass(id);   // Is there already a JClass with the id => no error
            if (jclass == null)
            {
                // The class is added to the model before its children are read, so references back
                // to it resolve instead of recursing without end.
                jclass = new JClass(name, id, baseClass);
                model.addJClass(jclass);

                // Fetch model description for entire result in German language (optional)
                xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("ergName");
                if (xmlAttribute != null)
                    jclass.ErgName = xmlAttribute.Value;

                IEnumerator enumXmlNode = xmlNode.ChildNodes.GetEnumerator();
                while (enumXmlNode.MoveNext())
                {
                    XmlNode childNode = (XmlNode)enumXmlNode.Current;
                    if (childNode.LocalName == "Attribute")
                    {
                        JAttribute.createJAttributeFromXml(childNode, jclass, model);
                    }
                    else if (childNode.LocalName == "Relation")
                    {
                        JRelation.createJRelationFromXml(childNode, jclass, model);
                    }
                    else
                    {
                        throw new CreateFromXmlException();
                    }
                }
            }
            return jclass;
        }
        
        // data:
        private JClass baseClass;
        private ArrayList subClasses = new ArrayList();
        private string name;
        private string ergName;
        private string id;

        ArrayList listJAttribute;
        ArrayList listJRelation;

        JObject jobject;
        JAllAttributes jallAttributes;

        public JClass(string name, string id, JClass baseClass)
        {
            this.name = name;
            this.id = id;

            listJAttribute = new ArrayList();
            listJRelation = new ArrayList();

            jobject = new JObject(this);
            jallAttributes = new JAllAttributes(this);

            if (baseClass != null)
            {
                this.baseClass = baseClass;
                baseClass.subClasses.Add(this);
            }
        }

        // Comparable
        // Akzeptiert andere Objekte vom Typ JClass.
        public int CompareTo(Object obj)
        {
            // Vergleiche nach Klassennamen
            if (obj is JClass)
            {
                JClass jcls = obj as JClass;  // jcls is null unless it's a JClass
                // Sorting by name, not id. Classes with equal names keep no defined order.
                return Name.CompareTo(jcls.Name);
            }
            else
                throw new System.ArgumentException("Invalid type");
        }


        // Properties:
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        // Get or set name of class's description (if present) for entire text in German language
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

        // get class id
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        // Get JObject object
        public JObject getJObject()
        {
            return this.jobject;
        }
        // Get JAllAttributes object
        public JAllAttributes getJAllAttributes()
        {
            return this.jallAttributes;
        }

        public void addJAttribute(JAttribute aJAttribute)
        {
            this.listJAttribute.Add(aJAttribute);
        }

        // Get JAttribute object of own attributes or of attributes of derived classes
        // or null if not existent
        public JAttribute getJAttribut(string name)
        {
            JAttribute[] aJAttributes = getJAttributes(true);
            foreach(JAttribute jattribute in aJAttributes)
            {
                if (jattribute.Name == name)
                    return jattribute; 
            }
            return null;
        }
        // Get JAttribute objects of own attributes and of attributes of derived classes
        public JAttribute[] getJAttributes(bool attrsOfDerivedClasses)
        {
            // Duplicates are checked with JAttribute.Equals (same name and declaring class).
            // Inherited copies declared once are therefore listed once.
            ArrayList attrContainer = new ArrayList(listJAttribute);
            if (attrsOfDerivedClasses)
            {
                foreach(JClass derivedClass in this.subClasses)
                {
                    JAttribute[] jAttributes = derivedClass.getJAttributes(true);
                    foreach(JAttribute jAttribute in jAttributes)
                    {
                        if (!attrContainer.Contains(jAttribute))
                            attrContainer.Add(jAttribute);
                    }
                }
            }
            return attrContainer.ToArray(typeof(JAttribute)) as JAttribute[];
        }


        public void addJRelation(JRelation aJRelation)
        {
            this.listJRelation.Add(aJRelation);
        }
        // Get JRelation object of own relations (of objects or groups), of base class relations
        // or of derived class relations, or null if not existent
        public JRelation getJRelation(string relName, string relClassName)
        {
            JRelation[] aJRelations = getJRelations(true);
            foreach(JRelation jrelation in aJRelations)
            {
                if (jrelation.Name == relName && jrelation.RelationClass.Name == relClassName)
                    return jrelation; 
            }
            return null;
        }

        // Get JRelation objects of own direct relations (of objects or groups),
        // of relations (objects or groups) of derived classes and of base class relations
        public JRelation[] getJRelations(bool derivedRelations)
        {
            return getJRelations(derivedRelations, true);
        }

        // Get JRelation objects of own direct relations (of objects or groups),
        // of relations (objects or groups) of derived classes and of base class relations
        private JRelation[] getJRelations(bool derivedRelations, bool superClassRelations)
        {
            ArrayList relContainer = new ArrayList(listJRelation);
            // Base relations are collected without subclass relations, so sibling branches are
            // left out.
            if (superClassRelations && this.baseClass != null)
            {
                relContainer.AddRange(this.baseClass.getJRelations(false, true));
            }
            if (derivedRelations)
            {
                foreach (JClass derivedClass in this.subClasses)
                {
                    relContainer.AddRange(derivedClass.getJRelations(true, false));
                }
            }

            return relContainer.ToArray(typeof(JRelation)) as JRelation[];
        }

        // returns true if jclass is a base class of this
        public bool isSuperClass(JClass aClass)
        {
            if (baseClass != null)
            {
                if (baseClass == aClass)
                    return true;
                else
                    return baseClass.isSuperClass(aClass);
            }
            return false;
        }

        /// <summary>
        /// Searches all subclasses at any depth, unlike isSuperClass which walks only one chain
        /// upward.
        /// </summary>
        public bool isSubClass(JClass aClass)
        {
            foreach (JClass cls in this.subClasses)
            {
                if (cls == aClass)
                    return true;
                
                if (cls.isSubClass(aClass))
                    return true;
            }
            return false;
        }

        public JClass SuperClass
        {
            get
            {
                return this.baseClass;
            }
        }

        public JClass[] SubClasses
        {
            get
            {
                // Pre-order list of all descendants at every depth.
                ArrayList container = new ArrayList();
                foreach (JClass subClass in this.subClasses)
                {
                    container.Add(subClass);
                    container.AddRange(subClass.SubClasses);
                }
                return container.ToArray(typeof(JClass)) as JClass[];
            }
        }

        // Class to represent the class itself
        [ComVisible(false)]
        public class JObject
        {
            public JObject(JClass jclass)
            {
                this.jclass = jclass;
            }

            // Get the represented class
            public JClass JClass
            {
                get
                {
                    return this.jclass;
                }
            }

            JClass jclass;
        }

        // Class to represent all attributes of the class and of its derived classes
        // independently of the class in which it was declared
        [ComVisible(false)]
        public class JAllAttributes
        {
            public JAllAttributes(JClass jclass)
            {
                this.jclass = jclass;
            }
            // Get the represented class
            public JClass JClass
            {
                get
                {
                    return this.jclass;
                }
            }

            JClass jclass;
        }
    }
}
