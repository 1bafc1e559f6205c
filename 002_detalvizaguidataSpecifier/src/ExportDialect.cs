/*
 * Export dialect; the model form stores Not_Generic as combo index 1.
 */
using System.Runtime.InteropServices;

namespace de.talviza.gui.dataSpecifier
{
	[
	ComVisible(false)
	]
	public enum ExportDialect
	{
		Generic,
		Not_Generic
	}
}
