using System;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	/**
	 * Ein remotefähiges .NET-Objekt. Dieses Objekt repräsentiert die
	 * .NET-Verbindung.
	 */
	public class ClientInfo :MarshalByRefObject {
		/// <summary>
		/// The COM-side connection; every permission query and property is forwarded to it.
		/// </summary>
		IClientInfo pIClientInfo;

		bool disposed=false;

		public ClientInfo(IClientInfo pIClientInfo) {
			this.pIClientInfo=pIClientInfo;
		}

		public void Dispose() { 
			// The guard makes repeated Dispose calls no-ops, and the finalizer is skipped
			// afterwards.
			if(!disposed) {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		private void Dispose(bool disposing) {
			// Releasing until the count reaches zero drops every reference this process holds on
			// the wrapper at once, so nothing else sharing it can use it afterwards.
			if(pIClientInfo!=null && Marshal.IsComObject(pIClientInfo)) while( Marshal.ReleaseComObject(pIClientInfo) > 0);

			disposed = true;
		}

		~ClientInfo() {
			if(!disposed) { 
				// If disposing equals false, the method has been 
				// called by the garbage collector and managed 
				// resources should not be disposed because they 
				// have been already claimed by the garbage collector. 
				Dispose(false);
			} 
		}	


		/**
		 * Wrapper-Methode für die IPDClientInfo . 
		 */
		public bool getExecPermission(int classId, string opName, PDObject obj) {
			// A null PDObject is passed on as null instead of throwing.
			return pIClientInfo.getExecPermission(classId, opName, obj!=null ? obj.IPDObject : null);
		}

		/**
		 * Wrapper-Methode für die IPDClientInfo . 
		 */
		public bool getCreatePermission(int classId) {
			return pIClientInfo.getCreatePermission(classId);
		}

		/**
		 * Wrapper-Methode für die IPDClientInfo . 
		 */
		public bool getDelPermission(int classId, PDObject obj) {
			return pIClientInfo.getDelPermission(classId, obj!=null ? obj.IPDObject : null);
		}

		/**
		 * Wrapper-Methode für die IPDClientInfo . 
		 */
		public AttributeAccessRightsT getAttrPermission(int classId, string attrName, PDObject obj) {
			return pIClientInfo.getAttrPermission(classId, attrName, obj!=null ? obj.IPDObject : null);
		}

		/**
		 * Wrapper-Methode für die IPDClientInfo . 
		 */
		public RelationAccessRightsT getRelPermission(int classId, string relName, PDObject obj) {
			return pIClientInfo.getRelPermission(classId, relName, obj!=null ? obj.IPDObject : null);
		}

		
		/**
		 * Liefert die Client-Id.
		 *
		 * @return Die Client-Id ist eindeutig, da die MIIO3-Sessions aufsteigend
		 * durchnummeriert werden.
		 */
		public int ClientId {
			get {
				return pIClientInfo.getClientId();
			}
		}

		public PDObject UserObject {
			get {
				// A missing user object gives null, not a PDObject wrapping null.
				IPDObject pIPDObject=pIClientInfo.getUserObject();
				if(pIPDObject!=null)
					return new PDObject(pIPDObject);
				return null;
			}
		}

		internal IClientInfo IClientInfo {
			get {
				return pIClientInfo;
			}
		}
		
	}
}
