/*
 * Base class for the proxy's exceptions. It carries a backend error code, readable through
 * ErrorCode, which subclasses may also set directly.
 */
using System;

namespace de.talviza.pd.janusServerProxy
{
    public class JanusException : ApplicationException
    {
        protected int errorCode;

        public JanusException(int errorCode)
        {
            this.errorCode = errorCode;
        }

        public int ErrorCode
        {
            get
            {
                return errorCode;
            }
        }
    }
}
