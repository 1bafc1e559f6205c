/*
 * Operations a host calls on the .NET control container: wiring the event handler, sizing, loading
 * and releasing the control, exchanging data as XML, drag-and-drop and view requests.
 */
namespace de.talviza.gui.control
{
	/// <summary>
	/// Schnittstelle für den Zugriff auf den Container des .NET-Controls.
	/// </summary>
	public interface IDotNetControlAccess
	{
		void setDotNetControlEventHandler (IDotNetControlEventHandler eventHandler);
		void setSize (int width, int height);
		void init (string assemblyPath, string userControlClass, string controlName, string controlId, string applicationPath);
		void release ();
		void update ();
		/// <summary>
		/// delay is in milliseconds; in the container, zero or less redraws at once, and a larger
		/// value starts a one-shot timer.
		/// </summary>
		void refresh (int delay);
		bool notifyControl (string notification);
		void getControlDataAsXml (out string xmlData);
		void changeReferenceObject (string oidReferenceObject);
		void handleDragEnter ();
		void handleDragLeave ();
		/// <summary>
		/// Returns the effect for a drop at x, y, and gives the parent object id and the relation
		/// role through out parameters.
		/// </summary>
		DragDropEffects handleDragOver (int x, int y, string className, string objectId, out string parentObjectId, out string relationRole);
		void handleDragDrop (int x, int y, string className, string objectId);
		void handleShowDotNetViewForObject (string oidObject, string idControl);
		void handleContainerWindowMinimized ();
	}
}
