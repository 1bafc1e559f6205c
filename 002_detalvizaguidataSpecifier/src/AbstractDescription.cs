/*
 * Abstract base for model descriptions that makes each subclass supply its own Dispose, hidden
 * from COM.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(false)]
    public abstract class AbstractDescription : IDisposable
    {
        /**
         * Exaktes Disposal der Modell-Beschreibung.
         */
        public abstract void Dispose();
    }
}
