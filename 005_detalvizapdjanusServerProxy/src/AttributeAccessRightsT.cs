/*
 * Flag values for attribute access rights that combine with bitwise OR, so Read|Write gives 3.
 */
using System;

namespace de.talviza.pd.janusServerProxy {
	[Flags]
	public enum AttributeAccessRightsT {
		Read = 1,
		Write = 2,
		NewWrite = 4
	};
}
