using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using de.talviza.pd.janusServerProxy;

namespace de.talviza.gui.control
{
	/// <summary>
	/// Das ActiveX-Control für die Einbindung von Janus .NET Controls.
	/// </summary>
	public class JanusDotNetControlContainer		// beerben System.Windows.Forms.UserControl
		: UserControl, IDotNetControlAccess
	{
		private System.ComponentModel.Container components = null;
		private JanusDotNetControl dotNetUserControl;
		private IDotNetControlEventHandler dotNetControlEventHandler = null;

		private System.Timers.Timer refreshTimer = null;

		
		public JanusDotNetControlContainer ()
		{
			InitializeComponent();
			refreshTimer = new System.Timers.Timer();
			refreshTimer.Elapsed += new ElapsedEventHandler(this.onRefreshTimer_Elapsed);
			// Elapsed runs on the control's own thread, where it may redraw.
			refreshTimer.SynchronizingObject = this;
		}


		#region Com Register Functions

		// ist für das Installationsprogramm nicht notwendig, macht die Verwendung jedoch
		// in .NET Anwendungen möglich
		/// <summary>
		/// Die COM.Registrationsfunktion wird bei der Registrierung als COM-Server aufgerufen.  Die Methode 
		/// fügt alle notwendigen Einträge in die Registrierung ein, um die Klasse als ActiveX-Komponente nutzen zu können.
		/// </summary>
		/// <param name="t">Der Typ des UserControls</param>
		[ComRegisterFunction]
		static void ComRegisterFunction (Type t)
		{
			// Assembly registration writes the CLSID key before calling this; OpenSubKey returns
			// null if the key is absent.
			RegistryKey toInclude = Registry.ClassesRoot.OpenSubKey ("CLSID\\" + t.GUID.ToString ("B"), true);

			// Create a 'Control' subkey
			//	Purpose: Without this key defined, the control will be Invisible at 
			//	         runtime. This key's presence tells the container that this
			//	         is a "real," visible control
			toInclude.CreateSubKey("Control");

			// Create an 'Implemented Categories\{40FC6ED4-2438-11CF-A3DB-080036F12502}' subkey
			//	Purpose: This key tells the container that the control is prepared
			//  to work in environments which are 'safe for scripting' (which is
			//  important because the control can then be used on web pages)
			toInclude.CreateSubKey ("Implemented Categories\\{40FC6ED4-2438-11CF-A3DB-080036F12502}");

			// Create a 'MiscStatus' subkey with a 'default' value of '131457'
			//	Purpose: This key tells the container a bunch of basic information 
			//	         about the control, most importantly, its basic activation
			//	         behavior. '131457' is the bitwise combination of the symbolic
			//	         constants 'OLEMISC_SETCLIENTSITEFIRST', 'OLEMISC_INSIDEOUT',
			//	         'OLEMISC_ACTIVATEWHENVISIBLE' and 'OLEMISC_RECOMPOSEONRESIZE'.
			//	         More info can be found for each
			//	         of these constants in the Regsitry under 
			//	         HKEY_CLASSES_ROOT\Component Categories\{0000002E-0000-0000-C000-000000000046}\EnumItems\<symbolic name>
			toInclude.CreateSubKey("MiscStatus").SetValue("", "131457");

			// Set the 'default' value of the 'TypeLib' subkey to be the GUID of the .NET assembly containing the type
			//	Purpose: TypeLib keys of this form are used by container for versioning purposes
			toInclude.CreateSubKey ("TypeLib")
				.SetValue ("", Marshal.GetTypeLibGuidForAssembly (t.Assembly).ToString ("B"));
		
			// Initialize 'sVersion' to the major and minor version of the DLL containing the type
			string sVersion = t.Assembly.GetName ().Version.Major.ToString () + "." +
							t.Assembly.GetName ().Version.Minor.ToString ();
			if (sVersion == "0.0") {
				sVersion = "1.0";
			}

			// Set the 'default' value of the 'Version' subkey to be the above version number
			//	Purpose: Similar to above, this key is used by container applications for
			//	         versioning purposes
			toInclude.CreateSubKey ("Version")
				 .SetValue("", sVersion);

            // Write the registry key
			toInclude.Close();
		}
		// END ComRegisterFunction

		// ist für das Installationsprogramm nicht notwendig, macht die Verwendung jedoch
		// in .NET Anwendungen möglich
		/// <summary>
		/// Die COM.Registrierungsroutine für den Rückbau der Registrierung. Dazu wird der Registrierungszweig entfernt.
		/// </summary>
		/// <param name="t">Der Typ, der die ComRegisterFunction ausführt.</param>
		[ComUnregisterFunction]
		static void ComUnregisterFunction (Type t)
		{
			try {
				// DeleteSubKeyTree raises ArgumentException when the key is absent, e.g. on a
				// second unregister; this is shown rather than thrown.
				Registry.ClassesRoot.DeleteSubKeyTree ("CLSID\\" + t.GUID.ToString ("B"));
			}
			catch (System.ArgumentException) {
				MessageBox.Show ("Exception in ComUnregisterFunction()");
			}
		}
		// END ComUnregisterFunction

		#endregion Com Register Functions

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose ();
			}
			refreshTimer.Dispose ();

			// sicherstellen, dass die referenzierte Default-Scripting-Site freigegeben wird
			if (dotNetControlEventHandler != null && System.Runtime.InteropServices.Marshal.IsComObject (dotNetControlEventHandler))
			{
				// ReleaseComObject returns the remaining reference count, so looping to zero drops
				// every reference the runtime wrapper holds.
				while (System.Runtime.InteropServices.Marshal.ReleaseComObject (dotNetControlEventHandler) > 0)
					;
			}

			base.Dispose (disposing);
		}

		#region (pseudo) IDotNetControlAccess Implementierung

		/// <summary>
		/// Either call order works: the handler is passed on now if the control exists, otherwise
		/// init passes it on.
		/// </summary>
		public void setDotNetControlEventHandler (IDotNetControlEventHandler eventHandler)
		{
			this.dotNetControlEventHandler = eventHandler;
			if (this.dotNetUserControl != null)
			{
				this.dotNetUserControl.ControlEventHandler = eventHandler;
			}
		}

		public void setSize (int width, int height)
		{
			this.Size = new Size (width, height);
		}

		/// <summary>
		/// A load failure returns before any state changes, and no failure in init reaches the
		/// caller; each one is shown in a message box.
		/// </summary>
		public void init (string assemblyPath, string userControlClass, string controlName,
		                  string idControl, string applicationPath)
		{
			Visible = true;

			Assembly assembly;

            try {
				assembly = Assembly.LoadFrom (assemblyPath);
            }
			catch (Exception e) {
                MessageBox.Show ("Beim Laden des Assemblys '" + assemblyPath + "' ist ein Fehler aufgetreten: " + e.ToString());
                return;
            }

			try
			{
				// CreateInstance returns null when the type is not found, which is reported apart
				// from a wrong type.
				Object userControlCandidate = assembly.CreateInstance (userControlClass);
				if (userControlCandidate is JanusDotNetControl) {
					this.dotNetUserControl = (JanusDotNetControl) userControlCandidate;
					dotNetUserControl.IdControl = idControl;
					dotNetUserControl.ControlName = controlName;
					// Anchoring on all four sides, together with starting at the container's full
					// size, makes the control follow later setSize calls.
					dotNetUserControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
					dotNetUserControl.Location = new Point (0, 0);
					dotNetUserControl.Size = this.Size;
					if (dotNetControlEventHandler != null) {
						dotNetUserControl.ControlEventHandler = dotNetControlEventHandler;
					}
					dotNetUserControl.createAttributeMappings (applicationPath);
					dotNetUserControl.DotNetControlContainer = this;
					Controls.Add (dotNetUserControl);
					// initControl runs last, after the handler, the mappings, the container
					// reference and the parent are all set.
					dotNetUserControl.initControl ();
				}
				else {
					string errorMessage;
					if (userControlCandidate != null) {
						errorMessage = "'" + userControlClass + "' ist kein JanusDotNetControl.";
					}
					else {
						errorMessage = "Es konnte keine Instanz von '" + userControlClass + "' erzeugt werden.";
					}
					// This is caught by the general handler below, so the caller only sees the
					// message box.
					throw new System.ArgumentException (errorMessage);
				}
			}
			catch (CreateFromXmlException ex)
			{
				MessageBox.Show ("CreateFromXmlException in JanusDotNetControlContainer.init(): " + ex.ToString ());
			}
			catch (Exception ex)
			{
				MessageBox.Show ("Exception in JanusDotNetControlContainer.init(): " + ex.ToString ());
			}
		}

		public void release()
		{
            Dispose();
			// The forced collection and WaitForPendingFinalizers let objects dropped by Dispose
			// finish finalizing before release returns.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Holse die Daten vom Server und stösst das Neuzeichnen an
		/// </summary>
		public void update()
		{
			// This does nothing until both the event handler and the hosted control exist.
			if ((dotNetControlEventHandler != null) && (dotNetUserControl != null)) {
				Cursor cursor = dotNetUserControl.Cursor;
				dotNetUserControl.Cursor = Cursors.WaitCursor;
				try {
					string xmlData;
					string oidReferenceObject;

					dotNetControlEventHandler.setControlDataAsXml (out xmlData, out oidReferenceObject);

					// An empty oid from the script means no reference object and is passed on as
					// null.
					dotNetUserControl.setControlDataFromXml (xmlData, ((oidReferenceObject == "")) ? null : oidReferenceObject);
				}
				finally {
					// The cursor is restored even when fetching or applying the data throws.
					dotNetUserControl.Cursor = cursor;
				}
			}
		}

		/// <summary>
		/// Invalidieren (Neuzeichnen) des Controls zumsofortig oder zeitverzögert auslösen
		/// </summary>
		/// <param name="delay">Zeit in Millisekunden</param>
		public void refresh (int delay)
		{
			// Stopping first lets a new request replace a pending delayed redraw; e.g.
			// refresh(500) then refresh(0) redraws once, immediately.
			refreshTimer.Stop();
			if (delay <= 0) {
				// Passing true also invalidates child controls, and Update paints synchronously
				// instead of waiting for the message queue.
				Invalidate (true);
				Update();
			}
			else {
				refreshTimer.Interval = delay;
				refreshTimer.Start();
			}
		}

		public bool notifyControl (string notification)
		{
			if (this.dotNetUserControl == null) {
				return false;
			}
			return this.dotNetUserControl.notifyControl (notification);
		}

		public void getControlDataAsXml (out string xmlData)
		{
			if (dotNetUserControl != null) {
				dotNetUserControl.getControlDataAsXml (out xmlData);
			}
			else {
				xmlData = "";
			}
		}

		public void changeReferenceObject (string oidReferenceObject)
		{
			if (dotNetUserControl != null) {
				dotNetUserControl.changeReferenceObject (oidReferenceObject);
			}
		}

		public void handleDragEnter ()
		{
			if (dotNetUserControl != null) {
				dotNetUserControl.handleDragEnter ();
			}
		}

		public void handleDragLeave ()
		{
			if (dotNetUserControl != null) {
				dotNetUserControl.handleDragLeave ();
			}
		}

		public DragDropEffects handleDragOver (int x, int y, string className, string objectId, out string parentObjectId, out string relationRole)
		{
			if (dotNetUserControl != null) {
				return dotNetUserControl.handleDragOver (x, y, className, objectId, out parentObjectId, out relationRole);
			}
			parentObjectId = "";
			relationRole = "";
			return DragDropEffects.None;
		}

		public void handleDragDrop (int x, int y, string className, string objectId)
		{
			if (dotNetUserControl != null) {
				// x, y sind relativ zum janusDotNetControl (wenn dieses kleiner als das Fenster ist, bekommt der
				// JanusDotNetGrid auch Koordinaten, die für ihn nicht sichtbar sind (negative Koordinaten).
				dotNetUserControl.handleDragDrop (x, y, className, objectId);
			}
		}

		public void handleShowDotNetViewForObject (string oidObject, string idControl)
		{
			if (dotNetControlEventHandler != null) {
				dotNetControlEventHandler.showDotNetViewForObject (oidObject, idControl);
			}
		}

		public void handleContainerWindowMinimized ()
		{
			if (dotNetUserControl != null)
			{
				dotNetUserControl.handleContainerWindowMinimized ();
			}
		}

		#endregion (pseude) IDotNetControlAccess Implementierung

		/// <summary>
		/// Invalidieren (Neuzeichnen) des Controls zeitverzögert auslösen
		/// </summary>
		private void onRefreshTimer_Elapsed (object sender, ElapsedEventArgs e)
		{
			// Stopping the timer makes it one-shot; with AutoReset left on, the redraw would
			// repeat every interval.
			refreshTimer.Stop();
			Invalidate (true);
			Update();
		}

		#region Component Designer generierter Code
		private void InitializeComponent ()
		{
			//
			// JanusDotNetControlContainer
			//
			this.Name = "JanusDotNetControlContainer";
			// This default size holds until the host calls setSize.
			this.Size = new System.Drawing.Size (368, 144);
		}
		#endregion
	}
}
