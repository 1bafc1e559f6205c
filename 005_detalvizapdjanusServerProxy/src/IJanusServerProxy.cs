using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	/**
	 * Die Hauptschnittstelle des .NET-Wrappers.
	 */
	[Guid("1EBAA6AE-B8EF-421e-AE83-0AFA579B039D")]
	public interface IJanusServerProxy {

		/**
		 * Einrichten der .NET-Kommunikation mit der J-Ö. call-back-hook durch die das .NET-Objekt seine
		 * Verbindung mitgegeben bekommt.
		 *
		 * @param pPDMeta schnittstellen-Typisiertes .NET-Repräsentat der J-Ö. eine Variante des IPDMeta-Objektes.
		 *
		 * @param pEventHandler wird zur Laufzeit mit einer MIIO3-Instanz versehen. Sie wird aber nicht koordiniert.
		 * D.h. es ist derzeit nur eine Verbindung (.NET) möglich.
		 */
		void init(IPDMeta pPDMeta, IJanusServerProxyEventHandler pEventHandler);

		/// <summary>
		/// run starts a foreground thread that publishes the remoting objects; stop signals that
		/// thread, which then ends.
		/// </summary>
		void run();
		void stop();
		
		/**
		 * Wird von einem .NET-Client aufgerufen, um die Connection an das Proxy übermittelt zu bekommen.
		 * Im Anschluss an diesen Aufruf sollte der .NET-Client die Anwendercode-Assembly
		 * mit den Wrapper-Klassen laden.
		 */
		ClientInfo registerClient();

		/// <summary>
		/// clientInfo must not be null, because its COM connection is read before it is passed on.
		/// </summary>
		void unregisterClient(ClientInfo clientInfo);

	}
}
