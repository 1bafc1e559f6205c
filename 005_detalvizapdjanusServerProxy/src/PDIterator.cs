using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace de.talviza.pd.janusServerProxy {
	/// <summary>
	/// Remotable wrapper over a COM iterator; Dispose releases it. Navigation methods return null
	/// where the COM iterator does.
	/// </summary>
	public sealed class PDIterator :MarshalByRefObject, IDisposable {
		private IPDIterator pPDIterator;
		
		bool disposed=false;

		public PDIterator(IPDIterator pPDIterator) {
			this.pPDIterator=pPDIterator;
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
			// Releases until the count reaches zero, dropping every reference this process holds
			// on the wrapper.
			if(pPDIterator!=null && Marshal.IsComObject(pPDIterator)) while( Marshal.ReleaseComObject(pPDIterator) > 0);
			disposed = true;
		}

		~PDIterator() {
			if(!disposed) { 
				// If disposing equals false, the method has been 
				// called by the garbage collector and managed 
				// resources should not be disposed because they 
				// have been already claimed by the garbage collector. 
				Dispose(false);
			} 
		}	

		/**
		 * Wrapper-Methode.
		 */
		public PDObject first() {
			// next, last, prev and peek repeat this same mapping.
			IPDObject pIPDObject=pPDIterator.first();
			if(pIPDObject!=null) {
				// dynamische Klassen angelegt, liefere .NET-Instanz der Anwender-Klasse
				if(PDMeta.Instance!=null) {
					// With a shared PDMeta present, createUserObjectInstance decides whether a
					// user wrapper type is used.
					return PDMeta.Instance.PDClass.createUserObjectInstance(pIPDObject);
				}
				else {
					return new PDObject(pIPDObject);
				}
			}
			return null;
		}

		/**
		 * Wrapper-Methode.
		 */
		public PDObject next() {
			IPDObject pIPDObject=pPDIterator.next();
			if(pIPDObject!=null) {
				// dynamische Klassen angelegt, liefere .NET-Instanz der Anwender-Klasse
				if(PDMeta.Instance!=null) {
					return PDMeta.Instance.PDClass.createUserObjectInstance(pIPDObject);
				}
				else {
					return new PDObject(pIPDObject);
				}
			}
			return null;
		}

		/**
		 * Wrapper-Methode.
		 */
		public PDObject last() {
			IPDObject pIPDObject=pPDIterator.last();
			if(pIPDObject!=null) {
				// dynamische Klassen angelegt, liefere .NET-Instanz der Anwender-Klasse
				if(PDMeta.Instance!=null) {
					return PDMeta.Instance.PDClass.createUserObjectInstance(pIPDObject);
				}
				else {
					return new PDObject(pIPDObject);
				}
			}
			return null;
		}

		/**
		 * Wrapper-Methode.
		 */
		public PDObject prev() {
			IPDObject pIPDObject=pPDIterator.prev();
			if(pIPDObject!=null) {
				// dynamische Klassen angelegt, liefere .NET-Instanz der Anwender-Klasse
				if(PDMeta.Instance!=null) {
					return PDMeta.Instance.PDClass.createUserObjectInstance(pIPDObject);
				}
				else {
					return new PDObject(pIPDObject);
				}
			}
			return null;
		}


		/**
		 * Wrapper-Methode.
		 */
		public PDObject peek() {
			IPDObject pIPDObject=pPDIterator.peek();
			if(pIPDObject!=null) {
				// dynamische Klassen angelegt, liefere .NET-Instanz der Anwender-Klasse
				if(PDMeta.Instance!=null) {
					return PDMeta.Instance.PDClass.createUserObjectInstance(pIPDObject);
				}
				else {
					return new PDObject(pIPDObject);
				}
			}
			return null;
		}

		public int Size {
			get {
				// Asks COM on every read; nothing is cached.
				return pPDIterator.size();
			}
		}
	}
}
