/*
 * An ApplicationException subclass that adds no state of its own beyond an optional message.
 */
namespace de.talviza.gui.control
{
    #region Using directives.
    using System;

    #endregion

    public class CreateFromXmlException : System.ApplicationException
    {
        public CreateFromXmlException()
            : base()
        {
        }

        /// <summary>
        /// The description becomes the exception's Message through the base constructor.
        /// </summary>
        public CreateFromXmlException(string description)
            : base(description)
        {
        }
    }
}
