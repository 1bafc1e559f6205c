/*
 * Callbacks from the control back to the Janus client script: user events with optional XML
 * payload or result, pulling control data as XML, context-menu entries, metadata and client info,
 * file transfer from the server and storing table models under a configuration name.
 */
using de.talviza.pd.janusServerProxy;

namespace de.talviza.gui.control
{
	/// <summary>
	/// Callback-Schnittstelle, um Ereignisse an das Janus-Client-Skript zu versenden.
	/// </summary>
	public interface IDotNetControlEventHandler
	{
		void handleUserEvent (string id, string sourceObjectId, bool async);
		void handleUserEventXml (string id, string sourceObjectId, string xmlEventData, bool async);
		void handleUserEventXmlOutData (string id, string sourceObjectId, string xmlEventData, out string outputData);
		/// <summary>
		/// Both results are out parameters; the container's update turns an empty
		/// oidReferenceObject into null before passing the data on.
		/// </summary>
		void setControlDataAsXml (out string xmlData, out string oidReferenceObject);
		void handleApply ();
		void handleReferenceObjectChanged (string oidReferenceObject);
		void getJanusContextMenuEntries (string oidObject, out IContextMenuEntry[] entries);
		void handleJanusContextMenuEntrySelected (int idEntry);
		void showDotNetViewForObject (string oidObject, string idControl);
		IPDMeta getPDMeta ();
		IClientInfo getClientInfo();
		void handleControlModified (string oidObject, string attr);
		/// <summary>
		/// localFile is passed by ref, so the callee can change the local path the caller supplied.
		/// </summary>
		bool handleReceiveFileFromServer (string remoteFile, ref string localFile);
		bool handleGetDocumentFromServer (string oidObject, string docAttribute, ref string sLocalFile);
		/// <summary>
		/// Pairs with saveTableModelInProperties through the same configurationName key.
		/// </summary>
		string getTableModelFromProperties (string configurationName);
		void saveTableModelInProperties (string configurationName, string tableModel);
	}
}
