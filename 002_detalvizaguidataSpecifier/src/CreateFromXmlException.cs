/*
 * Parameterless exception the model loaders throw when an element name or a required attribute
 * does not fit.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(false)]
    public class CreateFromXmlException: ApplicationException 
    {
        public CreateFromXmlException():base()
        {
        }
    }
}
