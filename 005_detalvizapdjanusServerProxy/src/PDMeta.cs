/*
 * Remotable wrapper around the backend's metadata interface, and holder of the process-wide
 * current instance that iterators and links use to pick user wrapper classes. createInstance
 * replaces that instance and disposes the previous one together with its PDClass, so a later init
 * on the proxy or on the operations class discards the earlier wrappers. Each instance owns one
 * PDClass built from IPDMeta.getPDClass and forwards metadata queries one-to-one. The user
 * assembly and the dynamic-class flag are fixed at construction.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Reflection;

namespace de.talviza.pd.janusServerProxy {
	/**
	 * Remotefähiges .NET-Objekt mit Zugriff auf Repository-Informationen.
	 */
	public sealed class PDMeta :MarshalByRefObject {
		private IPDMeta pdIMeta;
		private PDClass pdClass;
		bool disposed=false;
		/// <summary>
		/// When true, PDClass.createUserObjectInstance maps backend objects to user wrapper types
		/// found in userAssembly.
		/// </summary>
		private bool dynamicClasses;
		/// <summary>
		/// May be null: JanusServerProxy.init passes null with dynamicClasses false, so this is
		/// read only when the flag is on.
		/// </summary>
		private Assembly userAssembly;
		

		/// <summary>
		/// Current instance, set only by createInstance and null until its first call; the public
		/// constructors do not set it.
		/// </summary>
		private static PDMeta pdMetaInstance = null;


		/// <summary>
		/// Not registered as Instance, and leaves dynamic classes off and userAssembly null.
		/// </summary>
		public PDMeta(IPDMeta pdIMeta) {
			this.pdIMeta=pdIMeta;
			pdClass=new PDClass(this, pdIMeta.getPDClass());
		}

		/// <summary>
		/// Leaves pdIMeta and pdClass null.
		/// </summary>
		public PDMeta()
		{
		}

		private PDMeta(IPDMeta pdIMeta, Assembly userAssembly, bool dynamicClasses) {
			this.userAssembly=userAssembly;
			this.pdIMeta=pdIMeta;
			pdClass=new PDClass(this, pdIMeta.getPDClass());
			this.dynamicClasses=dynamicClasses;
		}


		public void Dispose()
		{ 
			if(!disposed) {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		private void Dispose(bool disposing)
		{
			// The owned PDClass is released only on an explicit Dispose; from the finalizer it is
			// left to its own finalizer.
			if (disposing && pdClass!=null)
				pdClass.Dispose();
			
			if(pdIMeta!=null && Marshal.IsComObject(pdIMeta)) while( Marshal.ReleaseComObject(pdIMeta) > 0);

			disposed = true;
		}

		~PDMeta() {
			if(!disposed) { 
				// If disposing equals false, the method has been 
				// called by the garbage collector and managed 
				// resources should not be disposed because they 
				// have been already claimed by the garbage collector. 
				Dispose(false);
			} 
		}	

		/// <summary>
		/// Each read is a COM call, and nothing is cached.
		/// </summary>
		public string Model {
			get { 
				return  pdIMeta.getModel();
			}
		}
		
		public string[] getClasses(bool abstractClasses) {
			return pdIMeta.getClasses(abstractClasses);
		}

		public string getClass(int classId) {
			return pdIMeta.getClass(classId);
		}

		public int getId(string classname) {
			return pdIMeta.getId(classname);
		}

		public string[] getAssocs(int classId) {
			return pdIMeta.getAssocs(classId);
		}

		public int getAssocClass(int classId, string relationRole, bool target) {
			return pdIMeta.getAssocClass(classId, relationRole, target);
		}

		/**
		 * Wrapper-Methode für IPDMeta.
		 */
		public string getInverseRelation(int classId, string relationRole) {
			return pdIMeta.getInverseRelation(classId, relationRole);
		}



		public string[] getAttributes(int classId, int flags) {
			return pdIMeta.getAttributes(classId, flags);
		}

		public string[] getOperations(int classId) {
			return pdIMeta.getOperations(classId);
		}

		public string errorMessage(int errorCode) {
			return pdIMeta.errorMessage(errorCode);
		}

		/**
		 * Wrapper-Methode für IPDMeta.
		 */
		public string getErgname(int classId, string element) {
			return getErgname(classId, element, -1);
		}

		/**
		 * Wrapper-Methode für IPDMeta.
		 */
		public string getErgname(int classId, string element, int lang) {
			return pdIMeta.getErgname(classId, element, lang);
		}

		/**
		 * Wrapper-Methode für IPDMeta.
		 */
		public string getString(string textId) {
			return pdIMeta.getString(textId);
		}

		/**
		 * Wrapper-Methode für IPDMeta.
		 */
		public TypeId getTypeId(int classId, string attribute, out TypeFlag flags) {
			return pdIMeta.getTypeId(classId, attribute, out flags);
		}

		/**
		 * Wrapper-Methode für IPDMeta.
		 */
		public string getType(int classId, string attribute) {
			return pdIMeta.getType(classId, attribute);
		}

		/**
		 * siehe IPDMeta.
		 */
		public bool getDotNetClassForJanusClass(int idJanusClass, out string dotNetClass) {
			return pdIMeta.getDotNetClassForJanusClass(idJanusClass, out dotNetClass);
		}

		/// <summary>
		/// The single PDClass owned by this instance, which is disposed along with it.
		/// </summary>
		public PDClass PDClass {
			get {
				return pdClass;
			}
		}

		/**
		 * liefert die Assembly mit den Anwender-Klassen
		 */
		public Assembly UserAssembly {
			get {
				return userAssembly;
			}
		}

		
		public bool DynamicClasses {
			get {
				return dynamicClasses;
			}
		}


		// published by JanusServerProxy for as long as it runs
		public override object InitializeLifetimeService() {
			// A null lease never expires, so the published metadata object stays reachable through
			// remoting for as long as the proxy runs.
			return null;
		}

		/// <summary>
		/// Null until createInstance runs; PDIterator and PDObject.getFirstLink then fall back to
		/// plain PDObject.
		/// </summary>
		public static PDMeta Instance {
			get {
				return pdMetaInstance;
			}
		}

		/// <summary>
		/// Disposes any previous instance first, which releases its IPDMeta and its PDClass's COM
		/// interface, so references to them still held elsewhere lose those interfaces. For
		/// example, JanusServerProxy.init creates an instance with dynamic classes off, and a later
		/// JanusDotNetServerOperations.init replaces it with one bound to the loaded assembly and
		/// with dynamic classes on.
		/// </summary>
		public static PDMeta createInstance(IPDMeta pdIMeta, Assembly userAssembly, bool dynamicClasses) {
			if(pdMetaInstance!=null)
				pdMetaInstance .Dispose();
			pdMetaInstance=new PDMeta(pdIMeta, userAssembly, dynamicClasses);
			return pdMetaInstance;
		}
	}
}
