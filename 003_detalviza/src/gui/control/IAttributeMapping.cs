/*
 * Callbacks that a mapping reports into: objects created, connected into a relation collection,
 * disconnected or deleted, plus paired notifications around a mapping run.
 */
using System.Collections;

namespace de.talviza.gui.control
{
	/// <summary>
	/// IAttributeMapping ist die gemeinsame Schnittstelle für AttributeMapping und
	/// JanusAttributeMapping.
	/// </summary>
	internal interface IAttributeMapping
	{
		void handleMappingObjectCreated (AttributeMapping mapping, IMappingObject newObject, IMappingObject parentObject);
		/// <summary>
		/// relationCollection is the IList that the connected object is linked through, given along
		/// with the parent.
		/// </summary>
		void handleMappingObjectConnected (AttributeMapping mapping, IMappingObject connectedObject,
		                                   IMappingObject parentObject, IList relationCollection);
		void handleMappingObjectDisconnected (AttributeMapping mapping, IMappingObject disconnectedObject, IMappingObject parentObject);
		/// <summary>
		/// Unlike the other object callbacks, deletion passes only the object, with no mapping or
		/// parent.
		/// </summary>
		void handleMappingObjectDeleted (IMappingObject deletedObject);
		void handleBeforeMapping ();
		void handleAfterMapping ();
		void handleMappingStarted (AttributeMapping mapping);
		void handleMappingFinished (AttributeMapping mapping);
	}
}
