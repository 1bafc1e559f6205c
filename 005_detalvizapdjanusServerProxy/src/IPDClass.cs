/*
 * COM interface for class-level backend access, which PDClass wraps one-to-one. Most calls take
 * the caller's IClientInfo so the backend can apply that connection's permissions. It covers
 * lookup by OID, singletons, object creation and deletion, class operations, iterators,
 * transactions, and locks grouped by lock-group ids.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	[Guid("766F987B-69A8-47FF-87C5-A4CD49E75F34")]
	public interface IPDClass {
		IPDObject ptr(string oid, IClientInfo pClientInfo);
		int getGlobalEnumConst(string enumName, out string[] values, out int[] codes, out int[] activeFlags, IClientInfo clientInfo);
		int callOperation1(string opName, bool async, IClientInfo pClientInfo);
		int callOperation2(string opName, string[] inParams, out string[] outParams, bool async, IClientInfo pClientInfo);
		int callOperation3(string opName, string[] inParams, out string[] outParams, [In]IPDObject[] inObjects, [Out]out IPDObject[] outObjects, bool async, IClientInfo pClientInfo);
		IPDObject newTransaction(IPDObject realObj, int lockGroup, IClientInfo pClientInfo);
		/// <summary>
		/// The returned id is the value that createLock, checkLock, removeLock and removeLockGroup
		/// take as lockGroup.
		/// </summary>
		int newLockGroup();
		void removeLockGroup(int lockGroup);
		bool createLock(IPDObject realObj, LockMode lockMode, int lockGroup, IClientInfo pClientInfo);
		bool checkLock(IPDObject realObj, LockMode lockMode, int lockGroup);
		void removeLock(IPDObject realObj, int lockGroup);
		void commitAndDelete(IPDObject transObj, IPDObject realObj, IClientInfo pClientInfo);
		string getAttribute(string attrName, IClientInfo pClientInfo);
		void setAttribute(string attrName, string attrValue, IClientInfo pClientInfo);
		/// <summary>
		/// Reports failure through errorCode instead of an exception, and PDClass.newObject treats
		/// any non-zero code as failure.
		/// </summary>
		IPDObject newObject(int classId, out int errorCode, bool transObj, IClientInfo pClientInfo);
		int deleteObject(IPDObject obj, IClientInfo pClientInfo);
		IPDIterator createIterator1(int classId, string selection, string sort, IClientInfo pClientInfo);
		IPDIterator createIterator2(int classId, IPDObject patternObj, string sort, IClientInfo pClientInfo);
		IPDIterator createIterator3(int classId, string selection, string sort, IPDObject thisObj, IClientInfo pClientInfo);
		IPDObject getSingleton(int classId, IClientInfo pClientInfo);
	}
}
