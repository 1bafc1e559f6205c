/*
 * Remotable wrapper around the backend's class-level IPDClass, owned by a PDMeta and published by
 * the proxy. Each public method unwraps its PDObject and ClientInfo arguments to their COM
 * interfaces, forwards the call, and wraps returned IPDObject and IPDIterator values in new
 * PDObject and PDIterator instances. Error codes from creation and deletion, and a null result
 * from newTransaction, become exceptions. createUserObjectInstance lets iterators and links return
 * instances of user wrapper classes instead of plain PDObject when PDMeta has dynamic classes on.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;


namespace de.talviza.pd.janusServerProxy {
	public sealed class PDClass :MarshalByRefObject {
		/// <summary>
		/// Back-reference to the owning PDMeta, read for the dynamic-class flag, the class-name
		/// mapping and the user assembly.
		/// </summary>
		private PDMeta pdMeta;
		/// <summary>
		/// COM interface that every call forwards to; Dispose releases it.
		/// </summary>
		private IPDClass pPDClass;

		bool disposed=false;


		/// <summary>
		/// Leaves pdMeta and pPDClass null, while the forwarding methods rely on the two-argument
		/// constructor having set them.
		/// </summary>
		public PDClass()
		{
		}

		public PDClass(PDMeta pdMeta, IPDClass pPDClass) {
			this.pPDClass=pPDClass;
			this.pdMeta=pdMeta;
		}


		public void Dispose() { 
			if(!disposed) {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		private void Dispose(bool disposing) {
			// Releases the runtime callable wrapper until its count reaches zero, which detaches
			// it completely, so any other managed holder of the same interface loses it too. The
			// disposing flag is not consulted, so the finalizer releases in the same way.
			if(pPDClass!=null && Marshal.IsComObject(pPDClass)) while( Marshal.ReleaseComObject(pPDClass) > 0);

			disposed = true;
		}

		~PDClass() {
			if(!disposed) { 
				// If disposing equals false, the method has been 
				// called by the garbage collector and managed 
				// resources should not be disposed because they 
				// have been already claimed by the garbage collector. 
				Dispose(false);
			} 
		}	

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public PDObject ptr(string sOid, ClientInfo cInfo) {
			IPDObject pPDObject;
			
			// A null result is returned as null rather than wrapped.
			pPDObject=pPDClass.ptr(sOid, cInfo.IClientInfo);
			if(pPDObject!=null)
				return new PDObject(pPDObject);
			return null;
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public PDObject getSingleton(int classId, ClientInfo cInfo) {
			IPDObject pPDObject;
			
			pPDObject=pPDClass.getSingleton(classId, cInfo.IClientInfo);
			if(pPDObject!=null)
				return new PDObject(pPDObject);
			return null;
		}


		/**
		 * Wrapper-Methode für die IPDClass. 
		 * 
		 * @throws ObjectCreationException
		 */
		public PDObject newObject(int classId, bool transObj, ClientInfo cInfo) {
			int errorCode;
			// The object is wrapped only when errorCode is 0. Any other code throws
			// ObjectCreationException with that code, and the returned pointer is not wrapped.
			IPDObject pPDObject=pPDClass.newObject(classId, out errorCode, transObj, cInfo.IClientInfo);
			if(errorCode==0)
				return new PDObject(pPDObject);
			else 
				throw new ObjectCreationException(errorCode);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 * 
		 * @throws ObjectDeletionException
		 */
		public void deleteObject(PDObject obj, ClientInfo cInfo) {
			// On success the wrapper's COM reference is released at once and its IPDObject becomes
			// null. A non-zero code throws and leaves obj as it was.
			int errorCode=pPDClass.deleteObject(obj.IPDObject, cInfo.IClientInfo);
			if(errorCode==0)
				obj.Dispose();
			else 
				throw new ObjectDeletionException(errorCode);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public int callOperation(string opName, bool async, ClientInfo cInfo) {
			return pPDClass.callOperation1(opName, async, cInfo.IClientInfo);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public int callOperation(string opName, string[] inParams, out string[] outParams, bool async, ClientInfo cInfo) {
			// A null outParams from COM is replaced with an empty array, so callers can always
			// read Length.
			int retValue=pPDClass.callOperation2(opName, inParams, out outParams, async, cInfo.IClientInfo);
			if (outParams == null) {
				outParams = new string[0];
			}
			return retValue;
		}


		public int callOperation(string opName, string[] inParams, out string[] outParams, PDObject[] inObjects, out PDObject[] outObjects, bool async, ClientInfo cInfo) {
			// convert .NET PDObject[] to IPDObject[]
			IPDObject[] inObjectsDLL=new IPDObject[inObjects.Length];
			int i;
			// Null entries in inObjects stay null instead of being dereferenced; inObjects itself
			// must be non-null.
			for (i=0; i < inObjects.Length; i++) {
				inObjectsDLL[i] = inObjects[i]!=null ? inObjects[i].IPDObject : null;
			}
			
			IPDObject[] outObjectsDLL;
			// Unlike the iterator paths, out objects are always wrapped as plain PDObject, never
			// as user wrapper classes.
			int retValue=pPDClass.callOperation3(opName, inParams, out outParams, inObjectsDLL, out outObjectsDLL, async, cInfo.IClientInfo);
			// convert IPDObject[] to .NET PDObject[]
			if (outObjectsDLL == null) {
				// A null array becomes an empty one, so the loop below and the caller see zero out
				// objects.
				outObjectsDLL = new IPDObject[0];
			}
			outObjects=new PDObject[outObjectsDLL.Length];
			for (i=0; i < outObjectsDLL.Length; i++) {
				// A null element is wrapped as well, which gives a PDObject whose IPDObject is
				// null.
				outObjects[i] = new PDObject(outObjectsDLL[i]);
			}

			if (outParams == null) {
				outParams = new string[0];
			}
			return retValue;
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public string getAttribute(string attrName, ClientInfo cInfo) {
			return pPDClass.getAttribute(attrName, cInfo.IClientInfo);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public void setAttribute(string attrName, string attrValue, ClientInfo cInfo) {
			pPDClass.setAttribute(attrName, attrValue, cInfo.IClientInfo);
		}


		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public void commitAndDelete(PDObject transObj, PDObject realObj, ClientInfo cInfo) {
			// After the commit only the transaction wrapper is disposed; realObj stays usable.
			pPDClass.commitAndDelete(transObj.IPDObject, realObj.IPDObject, cInfo.IClientInfo);
			transObj.Dispose();
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public PDObject newTransaction(PDObject realObj, int lockGroup, ClientInfo cInfo) {
			// A null transaction object becomes CreatTransactionException with error code 0,
			// because this call yields no code.
			IPDObject pPDObject=pPDClass.newTransaction(realObj.IPDObject, lockGroup, cInfo.IClientInfo);
			if(pPDObject!=null)
				return new PDObject(pPDObject);
			else 
				throw new CreatTransactionException();

		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public int newLockGroup() {
			return pPDClass.newLockGroup();
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public void removeLockGroup(int lockGroup) {
			pPDClass.removeLockGroup(lockGroup);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public bool createLock(PDObject realObj, LockMode lockMode, int lockGroup, ClientInfo cInfo) {
			return pPDClass.createLock(realObj.IPDObject, lockMode, lockGroup, cInfo.IClientInfo);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public bool checkLock(PDObject realObj, LockMode lockMode, int lockGroup) {
			return pPDClass.checkLock(realObj.IPDObject, lockMode, lockGroup);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public void removeLock(PDObject realObj, int lockGroup) {
			pPDClass.removeLock(realObj.IPDObject, lockGroup);
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public PDIterator createIterator(int classId, string selection, string sort, ClientInfo cInfo) {
			return new PDIterator(pPDClass.createIterator1(classId, selection, sort, cInfo.IClientInfo));
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public PDIterator createIterator(int classId, PDObject patternObj, string sort, ClientInfo cInfo) {
			return new PDIterator(pPDClass.createIterator2(classId, patternObj.IPDObject, sort, cInfo.IClientInfo));
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public PDIterator createIterator(int classId, string selection, string sort, PDObject thisObj, ClientInfo cInfo) {
			return new PDIterator(pPDClass.createIterator3(classId, selection, sort, thisObj.IPDObject, cInfo.IClientInfo));
		}

		/**
		 * Wrapper-Methode für die IPDClass. 
		 */
		public int getGlobalEnumConst(string enumName, out string[] values, out int[] codes, out int[] activeFlags, ClientInfo cInfo )
		{
			// The three out arrays pass straight through from COM; unlike callOperation, null
			// arrays are not replaced with empty ones.
			return pPDClass.getGlobalEnumConst(enumName, out values, out codes, out activeFlags, cInfo.IClientInfo);
		}

		// published by JanusServerProxy for as long as it runs
		public override object InitializeLifetimeService() {
			// A null lease never expires, so remoting does not drop the published object after the
			// default lease time.
			return null;
		}

		/**
		 * Wrapper-Methode. 
		 */
		public string test1() {
			return "PDClass.test1()";
		}

		/// <summary>
		/// Chooses the .NET type for an object that PDIterator or PDObject.getFirstLink returns.
		/// With dynamic classes on, it asks PDMeta for the wrapper class name of the object's class
		/// id, creates that type from the user assembly, and injects the COM interface through its
		/// IPDObject property. It falls back to plain PDObject when dynamic classes are off, no
		/// mapping exists, or the named type is missing or is not a PDObject subclass.
		/// </summary>
		internal PDObject createUserObjectInstance(IPDObject pIPDObject) {
			if(pdMeta.DynamicClasses) {
				string dotNetClass;
				if(pdMeta.getDotNetClassForJanusClass(pIPDObject.getId(), out dotNetClass)) {
					Assembly userAssembly=pdMeta.UserAssembly;
					Type type=userAssembly.GetType(dotNetClass);
					if( type==null || !type.IsSubclassOf( typeof(PDObject))) {
						return new PDObject(pIPDObject);
					}

					PropertyInfo pInfo=type.GetProperty("IPDObject", typeof(IPDObject));

					// CreateInstance uses the public parameterless constructor, so the user class
					// needs one; the interface is set afterwards through the property found above.
					PDObject pUserPDObject=userAssembly.CreateInstance(dotNetClass) as PDObject;
					pInfo.SetValue(pUserPDObject, pIPDObject, null);
					return pUserPDObject;
				}
			}
			else {
				return new PDObject(pIPDObject);
			}
			// Reached when dynamic classes are on but the backend reports no .NET class for this
			// class id.
			return new PDObject(pIPDObject);
		}
	}
}
