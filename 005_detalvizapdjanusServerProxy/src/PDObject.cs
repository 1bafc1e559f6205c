using System;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	/// <summary>
	/// Base for user wrapper classes. Reflection creates them with a parameterless constructor and
	/// hands them their COM object through the IPDObject setter.
	/// </summary>
	public class PDObject :MarshalByRefObject, IDisposable {
		private IPDObject pPDObject;
		bool disposed=false;

		/// <summary>
		/// For subclasses; the COM object is assigned later through IPDObject.
		/// </summary>
		protected internal PDObject() {}

		public PDObject(IPDObject pPDObject) {
			this.pPDObject=pPDObject;
		}

		public void Dispose()
		{ 
			if(!disposed) {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Overrides must call the base so the COM object is released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Releases until the count reaches zero. Any other PDObject holding the same
			// runtime-callable wrapper can no longer use it.
			if(pPDObject!=null && Marshal.IsComObject(pPDObject)) while( Marshal.ReleaseComObject(pPDObject) > 0);
			disposed = true;
			// Nulled so later calls fail with NullReferenceException instead of reaching a
			// released wrapper.
			pPDObject = null;
		}

		~PDObject() { 
			if(!disposed) { 
				// If disposing equals false, the method has been 
				// called by the garbage collector and managed 
				// resources should not be disposed because they 
				// have been already claimed by the garbage collector. 
				Dispose(false);
			} 
		}	


		public void detach() {
			pPDObject.detach();
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public string getAttribute(string attrName) {
			return pPDObject.getAttribute(attrName);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public void setAttribute(string attrName, string attrValue) {
			pPDObject.setAttribute(attrName, attrValue);
		}

		/**
		 * Lese ein Attribut vom Typ int. Als Rückfall für alle nicht
		 * Typ-konformen Werten wird Int.MAX_VALUE geliefert.
		 * Benutze getAttribute falls andere RückfallWerte ritig sind! 
 		 */
		protected int getIntAttribute(string attrName) {
			try {
				// Empty or non-numeric values give int.MaxValue; "" and "abc" both read as
				// 2147483647.
				return int.Parse(getAttribute(attrName));
			}
			catch(System.Exception) {
				// if the attribute value is not parsable as an Integer then return 
				// Integer.MAX_VALUE
				return int.MaxValue;
			}
		}

		/**
		 * Wir setzen das Attribut auf einen Leerstring falls Integer.MAX_VALUE uebergeben
		 * wird. Ansonst wird die Standard-String-Version benutzt.
		 */
		protected void setIntAttribute(string attrName, int value) {
			// int.MaxValue is written as an empty attribute, the same value getIntAttribute reads
			// back as int.MaxValue.
			if(value!=int.MaxValue) {
				setAttribute(attrName, value.ToString());
			}
			else {
				// if the value is Integer.MAX_VALUE then set the attribute to an empty string
				setAttribute(attrName, "");
			}
		}

		/**
		 * Lese ein Attribut vom Typ float. Als Rückfall für alle nicht
		 * Typ-konformen Werten wird Double.NaN geliefert.
		 * Benutze getAttribute falls andere RückfallWerte ritig sind! 
 		 */
		protected double getFloatAttribute(string attrName) {
			try {
				// Parses with the current culture, not the fixed '.' format used by
				// JanusDotNetServerOperations.
				return double.Parse(getAttribute(attrName));
			}
			catch(System.Exception) {
				// if the attribute value is not parsable as an float then return 
				// double.NaN
				return double.NaN;
			}
		}

		/**
		 * Wir setzen das Attribut auf einen Leerstring falls double.NaN uebergeben
		 * wird. Ansonst wird die Standard-String-Version benutzt.
		 */
		protected void setFloatAttribute(string attrName, double value) {
			if(!double.IsNaN(value)) {
				// Written with the current culture; NaN is stored as an empty string, which reads
				// back as NaN.
				setAttribute(attrName, value.ToString());
			}
            else
            {
				// if the value is Double.NaN then set the attribute to an empty string
				setAttribute(attrName, "");
			}
		}


		/**
		 * Lese ein Attribut vom Typ boolean. Als Rückfall für alle nicht
		 * Typ-konformen Werten wird false geliefert.
		 * Benutze getAttribute falls andere RückfallWerte ritig sind! 
 		 */
		protected bool getBoolAttribute(string attrName) {
			try {
				// Only "True" or "False" in any case parse; anything else, including empty, gives
				// false.
				return bool.Parse(getAttribute(attrName));
			}
			catch(System.Exception) {
				// if the attribute value is not parsable as an boolean then return	false
				return false;
			}
		}

		/**
		 * Wir setzen das Attribut auf die String-Darstellung des
		 * uebergebenen Wertes.
		 */
		protected void setBoolAttribute(string attrName, bool value) {
			// set the attribute to a String ("True" or "False")
			setAttribute(attrName, value.ToString());
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public PDObject getFirstLink(string relationRole) {
			IPDObject pIPDObject=pPDObject.getFirstLink(relationRole);
			if(pIPDObject==null) return null;

			// dynamische Klassen angelegt, liefere .NET-Instanz der Anwender-Klasse
			if(PDMeta.Instance!=null) {
				// Links can come back as user wrapper types. getRealObject, getTransObject and the
				// callOperation out objects always give plain PDObject.
				return PDMeta.Instance.PDClass.createUserObjectInstance(pIPDObject);
			}
			else {
				return new PDObject(pIPDObject);
			}
		}



		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int callOperation(string opName, bool async) {
			return pPDObject.callOperation1(opName, async);
		}

		/**
		 * Normalerweise sollte callOperation(String, boolean) verwendet
		 * werden. Ein Sonderfall stellen synchrone Aufrufe mit Rückgabewerten
		 * dar, welche hier implementiert wird.
		 */
		public int callOperation(string opName, string[] inParams, out string[] outParams, bool async) {
			// A null out array becomes an empty one, so callers can read Length without a check.
			int retValue= pPDObject.callOperation2(opName, inParams, out outParams, async);
			if (outParams == null) {
				outParams = new string[0];
			}
			return retValue;
		}

		/**
		 * Normalerweise sollte callOperation(String, boolean) verwendet
		 * werden. Ein Sonderfall stellen synchrone Aufrufe mit Rückgabewerten
		 * dar, welche hier implementiert wird.
		 */
		public int callOperation(string opName, string[] inParams, out string[] outParams, PDObject[] inObjects, out PDObject[] outObjects, bool async) {
			// convert .NET PDObject[] to IPDObject[]
			IPDObject[] inObjectsDLL=new IPDObject[inObjects.Length];
			int i;
			for (i=0; i < inObjects.Length; i++) {
				// Null entries are passed on as null.
				inObjectsDLL[i] = inObjects[i]!=null ? inObjects[i].IPDObject : null;
			}
			
			IPDObject[] outObjectsDLL;
			int retValue=pPDObject.callOperation3(opName, inParams, out outParams, inObjectsDLL, out outObjectsDLL, async);
			// convert IPDObject[] to .NET PDObject[]
			if(outObjectsDLL!=null) {
				outObjects=new PDObject[outObjectsDLL.Length];
				for (i=0; i < outObjectsDLL.Length; i++) {
					// Out objects are always plain PDObject, never user wrapper types.
					outObjects[i] = new PDObject(outObjectsDLL[i]);
				}
			}
			else {
				outObjects=new PDObject[0];
			}

			if (outParams == null) {
				outParams = new string[0];
			}
			return retValue;
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public void sync() {
			pPDObject.sync();
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public PDObject getRealObject() {
			// A null COM result still gives a PDObject, wrapping null.
			return new PDObject(pPDObject.getRealObject());
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public PDObject getTransObject() {
			return new PDObject(pPDObject.getTransObject());
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int connect(string roleName, PDObject obj) {
			// -1 is passed as the lock id when none is given.
			return connect(roleName, obj, -1);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int connect(string roleName, PDObject obj, int lockId) {
			// obj must not be null, because its COM object is read here.
			return pPDObject.connect(roleName, obj.IPDObject, lockId);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int disconnect(string roleName, PDObject obj) {
			return disconnect(roleName, obj, -1);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int disconnect(string roleName, PDObject obj, int lockId) {
			return pPDObject.disconnect(roleName, obj.IPDObject, lockId);
		}


		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public bool isConnected(string roleName, PDObject obj) {
			return pPDObject.isConnected(roleName, obj.IPDObject);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int countObjects(string roleName, string selection) {
			return pPDObject.countObjects1(roleName, selection);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int countObjects(string roleName, string selection, PDObject thisObj) {
			return pPDObject.countObjects2(roleName, selection, thisObj.IPDObject);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public void startTransaction(PDObject realObj, int lockId) {
			pPDObject.startTransaction(realObj.IPDObject, lockId);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public void commitTransaction(PDObject realObj) {
			pPDObject.commitTransaction(realObj.IPDObject);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int checkConstraints(PDObject obj) {
			return pPDObject.checkConstraints(obj.IPDObject);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public int checkConstraintsAndCommit(PDObject realObj, bool createObj) {
			return pPDObject.checkConstraintsAndCommit(realObj.IPDObject, createObj);
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public bool isTrans() {
			return pPDObject.isTrans();
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public bool isNewTrans() {
			return pPDObject.isNewTrans();
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public PDIterator createIterator(string roleName, string selection, string sort) {
			return new PDIterator(pPDObject.createIterator1(roleName, selection, sort));
		}


		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public PDIterator createIterator(string roleName, PDObject patternObj, string sort) {
			return new PDIterator(pPDObject.createIterator2(roleName, patternObj.IPDObject, sort));
		}

		/**
		 * Wrapper-Methode für IPDObject.
		 */
		public PDIterator createIterator(string roleName, string selection, string sort, PDObject thisObj) {
			return new PDIterator(pPDObject.createIterator3(roleName, selection, sort, thisObj.IPDObject));
		}

		public string OID {
			get  {
				return pPDObject.getOID();
			}
		}

		public int Id {
			get { 
				return pPDObject.getId();
			}
		}

		public ClientInfo ClientInfo {
			get {
				// Each read creates a new ClientInfo around the connection; disposing it releases
				// that connection's runtime-callable wrapper.
				return new ClientInfo(pPDObject.getClientInfo());
			}
		}


		/// <summary>
		/// The setter is how reflection-created wrappers get their COM object. Replacing the value
		/// does not release the previous one.
		/// </summary>
		public IPDObject IPDObject {
			get {
				return pPDObject;
			}
			set {
				pPDObject = value;
			}
		}
	}
}
