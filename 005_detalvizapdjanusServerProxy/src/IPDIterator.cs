/*
 * COM interface for a two-way cursor over backend objects. PDIterator wraps each IPDObject it
 * returns.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	[Guid("06E25A8A-B36F-4DBC-888C-6CC55AA34391")]
	public interface IPDIterator {
		int size();
		IPDObject first();
		IPDObject next();
		IPDObject last();
		IPDObject prev();
		IPDObject peek();
		bool hasNext();
		bool hasPrev();
	}
}
