/*
 * COM interface for one backend object, which PDObject wraps. It covers attribute access, links
 * and relation counts, operation calls, transactions between a transaction copy and its real
 * object, constraint checks, and iterators over related objects. The wrappers release the returned
 * IPDObject and IPDIterator interfaces when they are disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	[Guid("A389A38C-8C98-4F76-ABBB-69B335190590")]
	public interface IPDObject {
		string getAttribute(string attrName);
		void setAttribute(string attrName, string attrValue);
		IPDObject getFirstLink(string relationRole);
		int callOperation1(string opName, bool async);
		int callOperation2(string opName, string[] inParams, out string[] outParams, bool async);
		/// <summary>
		/// The In and Out attributes make inObjects marshal only into the call and outObjects only
		/// out of it.
		/// </summary>
		int callOperation3(string opName, string[] inParams, out string[] outParams, [In]IPDObject[] inObjects, [Out]out IPDObject[] outObjects, bool async);
		void sync();
		void commitTransaction(IPDObject realObj);
		IPDObject getRealObject();
		IPDObject getTransObject();
		int connect(string roleName, IPDObject obj, int lockId);
		int disconnect(string roleName, IPDObject obj, int lockId);
		bool isConnected(string roleName, IPDObject obj);
		int countObjects1(string roleName, string selection);
		int countObjects2(string roleName, string selection, IPDObject thisObj);
		void detach();
		void startTransaction(IPDObject realObj, int lockId);
		string getOID();
		int getId();
		IClientInfo getClientInfo();
		int checkConstraints(IPDObject obj);
		int checkConstraintsAndCommit(IPDObject realObj, bool createObj);
		bool isTrans();
		bool isNewTrans();
		IPDIterator createIterator1(string roleName, string selection, string sort);
		IPDIterator createIterator2(string roleName, IPDObject patternObj, string sort);
		IPDIterator createIterator3(string roleName, string selection, string sort, IPDObject thisObj);
	}
}
