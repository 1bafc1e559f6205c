using System.Collections;

namespace de.talviza.gui.control
{
	/// <summary>
	/// Summary description for IMappingObject.
	/// </summary>
	public interface IMappingObject
	{
		// vereinte Plaintext- und Janus-IDs
		string ObjectId { get; set; }
		/// <summary>
		/// In MappingObjectAdapter every call appends, so adding the same mapping twice lists it
		/// twice.
		/// </summary>
		void addAttributeMappingForObject (AttributeMapping mapping);
		// an der PullingObject-Collection
		AttributeMapping[] ObjectAttributeMappings { get; }
		// Collections in denen das Mapping-Objekt enthalten ist
		void registerCollectionForObject (IList collection);
		/// <summary>
		/// MappingObjectAdapter returns a new array, so changing it does not alter the
		/// registrations.
		/// </summary>
		IList[] ContainingCollections { get; }
		// zugeordnetes JanusDotNetControl
		JanusDotNetControl DotNetControl { get; set; }

		// InitMethode wird von Methode JanusDotNetControl::connectToControlData() aufgerufen,
		// die bei Erstellung des Controls aus dem JanusFormularviewVisitor heraus aufgerufen
		// wird (siehe Kommentar dort)
		void init ();

		/// <summary>
		/// relationRole names the relation through which the other object was joined or removed.
		/// </summary>
		void handleConnected (string relationRole, IMappingObject connectedObject);
		void handleDisconnected (string relationRole, IMappingObject disconnectedObject);
	}
}
