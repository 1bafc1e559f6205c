// Stand-in for the application server (not the real one): class-level calls, i.e. finding, creating
// and deleting objects, transactions, lock groups and locks, iterators over a class, global enums.
using System;
using System.Linq;
using de.talviza.pd.janusServerProxy;

namespace AppServer
{
	public class PDClassImpl : IPDClass
	{
		private readonly Server server;

		internal PDClassImpl(Server server) { this.server = server; }

		public IPDObject ptr(string oid, IClientInfo pClientInfo)
		{
			PDObjectImpl o;
			return server.objects.TryGetValue(oid, out o) ? o : null;
		}

		public IPDObject newObject(int classId, out int errorCode, bool transObj, IClientInfo pClientInfo)
		{
			if (pClientInfo != null && !pClientInfo.getCreatePermission(classId)) {
				errorCode = Server.ErrPermission;
				return null;
			}
			PDObjectImpl o = new PDObjectImpl(server, server.ClassOf(classId), pClientInfo, null);
			if (transObj)
				o.isTransObj = o.isNewTransObj = true;
			else
				server.objects[o.oid] = o;
			errorCode = 0;
			return o;
		}

		/// <summary>A transaction copy is only discarded; a real object is unlinked and removed.</summary>
		public int deleteObject(IPDObject obj, IClientInfo pClientInfo)
		{
			PDObjectImpl o = (PDObjectImpl)obj;
			if (o.isTransObj)
				return 0;
			if (pClientInfo != null && !pClientInfo.getDelPermission(o.cls.Id, o))
				return Server.ErrPermission;
			if (server.locks.ContainsKey(o.oid))
				return Server.ErrLocked;
			o.Unlink();
			server.objects.Remove(o.oid);
			return 0;
		}

		/// <summary>Null when another lock group holds the object.</summary>
		public IPDObject newTransaction(IPDObject realObj, int lockGroup, IClientInfo pClientInfo)
		{
			PDObjectImpl r = (PDObjectImpl)realObj;
			int holder;
			if (server.locks.TryGetValue(r.oid, out holder) && holder != lockGroup)
				return null;
			return r.TransactionCopy(pClientInfo);
		}

		public void commitAndDelete(IPDObject transObj, IPDObject realObj, IClientInfo pClientInfo)
		{
			transObj.commitTransaction(realObj);
		}

		public int newLockGroup() { return server.nextLockGroup++; }

		public void removeLockGroup(int lockGroup)
		{
			foreach (string oid in server.locks.Where(l => l.Value == lockGroup).Select(l => l.Key).ToList())
				server.locks.Remove(oid);
		}

		/// <summary>One lock an object: a second lock group is refused.</summary>
		public bool createLock(IPDObject realObj, LockMode lockMode, int lockGroup, IClientInfo pClientInfo)
		{
			string oid = realObj.getOID();
			int holder;
			if (server.locks.TryGetValue(oid, out holder))
				return holder == lockGroup;
			server.locks[oid] = lockGroup;
			return true;
		}

		public bool checkLock(IPDObject realObj, LockMode lockMode, int lockGroup)
		{
			int holder;
			return server.locks.TryGetValue(realObj.getOID(), out holder) && holder == lockGroup;
		}

		public void removeLock(IPDObject realObj, int lockGroup)
		{
			if (checkLock(realObj, LockMode.LockAll, lockGroup))
				server.locks.Remove(realObj.getOID());
		}

		public IPDIterator createIterator1(int classId, string selection, string sort, IClientInfo pClientInfo)
		{
			ClassDef c = server.ClassOf(classId);
			return new PDIteratorImpl(PDObjectImpl.Select(server.objects.Values.Where(o => o.cls.IsA(c)), selection, sort));
		}

		public int getGlobalEnumConst(string enumName, out string[] values, out int[] codes, out int[] activeFlags, IClientInfo clientInfo)
		{
			Tuple<string[], int[], int[]> e;
			if (enumName == null || !server.Enums.TryGetValue(enumName, out e)) {
				values = new string[0];
				codes = activeFlags = new int[0];
				return Server.ErrUnknown;
			}
			values = e.Item1;
			codes = e.Item2;
			activeFlags = e.Item3;
			return 0;
		}

		public IPDObject getSingleton(int classId, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public int callOperation1(string opName, bool async, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public int callOperation2(string opName, string[] inParams, out string[] outParams, bool async, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public int callOperation3(string opName, string[] inParams, out string[] outParams, IPDObject[] inObjects, out IPDObject[] outObjects, bool async, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public string getAttribute(string attrName, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public void setAttribute(string attrName, string attrValue, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public IPDIterator createIterator2(int classId, IPDObject patternObj, string sort, IClientInfo pClientInfo) { throw new NotSupportedException(); }
		public IPDIterator createIterator3(int classId, string selection, string sort, IPDObject thisObj, IClientInfo pClientInfo) { throw new NotSupportedException(); }
	}
}
