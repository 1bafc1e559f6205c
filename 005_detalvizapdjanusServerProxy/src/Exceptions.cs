/*
 * Exception types for failed object creation, deletion and transaction creation. The first two
 * carry the backend error code, and the transaction one always carries 0.
 */
namespace de.talviza.pd.janusServerProxy {
	public class ObjectCreationException :JanusException
	{
		public ObjectCreationException(int errorCode) : base (errorCode) {}
	}
}

namespace de.talviza.pd.janusServerProxy {
	public class ObjectDeletionException :JanusException
	{
		public ObjectDeletionException(int errorCode) : base (errorCode) {}
	}
}

namespace de.talviza.pd.janusServerProxy {
	public class CreatTransactionException :JanusException
	{
		public CreatTransactionException() : base (0) {}
	}
}
