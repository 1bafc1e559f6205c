/*
 * Models a named relation from an owning class to a target class, with a cardinality.
 * createJRelationFromXml requires the name, relClass and cardinality attributes and maps the
 * cardinality text onto CardinalityT. It resolves the target by id from the model, or builds it
 * from its element, and then adds the relation to the owning class. Unlike JAttribute, the
 * constructor itself does not register the relation. getJAttributes passes through to the target
 * class.
 */
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(false)]
    public class JRelation
    {
        /// <summary>
        /// Unspecified is the value kept for any cardinality text that is not recognised.
        /// </summary>
        public enum CardinalityT { Unspecified, One, ZeroOrOne, ZeroToMany, OneToMany };

        public static void createJRelationFromXml(XmlNode xmlNode, JClass aClass, JModel model)
        {
            if (xmlNode.LocalName != "Relation")
            {
                throw new CreateFromXmlException();
            }

            XmlAttributeCollection attributeList = xmlNode.Attributes;

            XmlAttribute xmlAttribute;

            // Fetch relation name
            string name;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("name");
            if (xmlAttribute != null)
            {
                name = xmlAttribute.Value;
            }
            else
                throw new CreateFromXmlException();

            // Fetch relation class name
            string relClass;
            // relClass holds the id of the target class, not its name.
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("relClass");
            if (xmlAttribute != null)
            {
                relClass = xmlAttribute.Value;
            }
            else
                throw new CreateFromXmlException();

            // Fetch cardinality
            CardinalityT cardinality = CardinalityT.Unspecified;
            string card;
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("cardinality");
            // The attribute must be present, but unknown text such as "2" or "0..*" leaves
            // Unspecified rather than aborting.
            if (xmlAttribute != null)
            {
                card = xmlAttribute.Value;
                if (card == "1")
                {
                    cardinality = CardinalityT.One;
                }
                else if (card == "0..1")
                {
                    cardinality = CardinalityT.ZeroOrOne;
                }
                else if (card == "0..n")
                {
                    cardinality = CardinalityT.ZeroToMany;
                }
                else if (card == "1..n")
                {
                    cardinality = CardinalityT.OneToMany;
                }
            }
            else
                throw new CreateFromXmlException();

            // A relation to its own class is found here, because JClass adds itself to the model
            // before it parses its child elements.
            JClass relationClass = model.getJClass(relClass);
            if (relationClass == null)
            {
                // Search class node with id=relClass using the id attribute type
                XmlNode classNode = xmlNode.OwnerDocument.GetElementById(relClass);
                if (classNode == null)
                    throw new CreateFromXmlException();
                // Building the target class may recurse into its own attributes and relations.
                relationClass = JClass.createJClassFromXml(classNode, model);
            }

            JRelation jrelation = new JRelation(name, aClass, relationClass, cardinality);
            // The constructor does not register the relation, so any other code that creates one
            // must call addJRelation itself.
            aClass.addJRelation(jrelation);

            // Fetch relation description for entire results in German language (optional)
            xmlAttribute = (XmlAttribute)attributeList.GetNamedItem("ergName");
            if (xmlAttribute != null)
                jrelation.ErgName = xmlAttribute.Value;
        }

        // Initializer
        public JRelation(string name, JClass jclass, JClass relationClass, CardinalityT cardinality)
        {
            this.name = name;
            this.jclass = jclass;
            this.relationClass = relationClass;
            this.cardinality = cardinality;
        }

        // Get JAttribute objects of the relation class's own attributes or of its own and of its derived classes' attributes
        public JAttribute[] getJAttributes(bool attrsOfDerivedClasses)
        {
            // Returns the target class's attributes, not the owning class's.
            return relationClass.getJAttributes(attrsOfDerivedClasses);
        }

        // Properties:

        // get name of relation
        public string Name
        {
            get
            {
                return name;
            }
        }
        // Get or set name of relation's description (if present) for entire text in German language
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

        // get class owning the relation
        public JClass JClass
        {
            get
            {
                return this.jclass;
            }
        }

        /// <summary>
        /// The class at the far end of the relation, resolved from relClass.
        /// </summary>
        public JClass RelationClass
        {
            get
            {
                return this.relationClass;
            }
        }

        public CardinalityT Cardinality
        {
            get
            {
                return this.cardinality;
            }
        }
        // data:
        private string name;
        private string ergName;

        private JClass jclass;
        private JClass relationClass;

        private CardinalityT cardinality;
    }
}
