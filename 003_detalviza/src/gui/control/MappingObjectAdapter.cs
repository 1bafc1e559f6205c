using System;
using System.Collections;
using de.talviza.pd.janusServerProxy;

namespace de.talviza.gui.control
{
	/// <summary>
	/// Zusammenfassung für MappingObjectAdapter.
	/// </summary>
	public class MappingObjectAdapter : IMappingObject, IComparable
	{
		private JanusDotNetControl janusDotNetControl;

		// Janus-ID des Objektes
		protected string idMappingObject = "";
		protected ArrayList attributeMappings = new ArrayList ();
		// Collections in denen das Objekt enthalten ist
		protected ArrayList containingCollections = new ArrayList ();

		public MappingObjectAdapter ()
		{
		}

		/// <summary>
		/// Janus-ID des Objektes In diesem Attribut steht immer die oid ds Janus-Objektes, das
		/// durch dieses Objekt repräsentiert wird.
		/// </summary>
		public virtual string ObjectId
		{
			get {
				return this.idMappingObject;
			}
			set {
				this.idMappingObject = value;
			}
		}

		public AttributeMapping[] ObjectAttributeMappings
		{
			// This returns a copy, so mappings added later do not appear in an array already
			// returned.
			get { return (AttributeMapping[]) this.attributeMappings.ToArray (typeof (AttributeMapping)); }
		}

		public void addAttributeMappingForObject (AttributeMapping mapping)
		{
			// No duplicate or null check is made; every call adds one entry.
			this.attributeMappings.Add (mapping);
		}

		/// <summary>
		/// Registrierung der Collections in denen das Objekt enthalten ist
		/// </summary>
		/// <param name="collection">
		/// Collection in der das Objekt enthalten ist
		/// </param>
		public void registerCollectionForObject (IList collection)
		{
			this.containingCollections.Add (collection);
		}

		public IList[] ContainingCollections
		{
			get { return (IList[]) this.containingCollections.ToArray (typeof (IList)); }
		}

		public JanusDotNetControl DotNetControl
		{
			get { return this.janusDotNetControl; }
			set { this.janusDotNetControl = value; }
		}

		public virtual de.talviza.pd.janusServerProxy.PDObject AssociatedPDObject
		{
			get {
					// DotNetControl must be set; ObjectId is resolved through the control's
					// PDClass on every access, with no caching.
					return this.DotNetControl.PDClass.ptr (this.ObjectId, this.DotNetControl.ClientInfo);
				}
		}

		public string AssociatedPDObjectClass
		{
			get {
				de.talviza.pd.janusServerProxy.PDObject po = this.AssociatedPDObject;
				if (po == null)
				{
					// An empty string stands for "no object resolved".
					return "";
				}
				return this.DotNetControl.PDMeta.getClass (po.Id);
			}
		}

		#region Interface IComparable
		// return value -1: this is smaller torwards object
		// return value  0: this is equal torwards object
		// return value  1: this is greater torwards object
		public virtual int CompareTo (object obj)
		{
			// Only the same instance compares equal; every other object, null included, gives 1.
			return (obj == this) ? 0 : 1;
		}
		#endregion

		/// <summary>
		/// This is an empty hook for derived classes; per the interface comment,
		/// connectToControlData calls it.
		/// </summary>
		public virtual void init ()
		{
		}

		public virtual void handleConnected (string relationRole, IMappingObject connectedObject)
		{
			// um in einer abgeleiteten Klasse eigene Aktionen nach Verbinden mit
			// einem anderen Objekt durch Mapping durchzuführen, diese Methode in
			// abgeleiteter Klasse überschreiben
		}

		public virtual void handleDisconnected (string relationRole, IMappingObject disconnectedObject)
		{
			// um in einer abgeleiteten Klasse eigene Aktionen nach Trennen von
			// einem anderen Objekt durch Mapping durchzuführen, diese Methode in
			// abgeleiteter Klasse überschreiben
		}
	}
}
