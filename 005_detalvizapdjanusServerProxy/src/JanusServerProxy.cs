using System;
using System.Threading;
using System.Runtime.Remoting;
using log4net;

namespace de.talviza.pd.janusServerProxy {
	public class JanusServerProxy : MarshalByRefObject, IJanusServerProxy
	{
		private PDMeta pdMeta;
		/// <summary>
		/// Auto-reset, so one stop call releases the waiting main thread once.
		/// </summary>
		private AutoResetEvent evtStopThread =new AutoResetEvent(false);
		private IJanusServerProxyEventHandler pJanusServerProxyEventHandler;

		private static readonly ILog log =
                LogManager.GetLogger(typeof(JanusServerProxy));



		public JanusServerProxy() {
            // The relative file name is resolved against the process's current directory.
            log4net.Config.DOMConfigurator.Configure(new System.IO.FileInfo("janusServerProxy.logconfig"));
			log.Debug("L1: JanusServerProxy()");
		}

		public void init(IPDMeta pIPDMeta, IJanusServerProxyEventHandler pEventHandler) {
			log.Debug("L1: init(IPDMeta)");
			// No user assembly and dynamic classes off, so objects come back as plain PDObject
			// until JanusDotNetServerOperations.init replaces the shared instance.
			pdMeta=PDMeta.createInstance(pIPDMeta, null, false);
			pJanusServerProxyEventHandler=pEventHandler;
		}

		public void run() {
			log.Debug("L1: run()");
			// A foreground thread by default, so it keeps the process alive until stop is called.
			Thread serverProxyMainThread =new System.Threading.Thread(new ThreadStart(serverProxyMain));
			serverProxyMainThread .Start();
		}

		public void stop() {
			log.Debug("L1: stop()");
			evtStopThread.Set();
		}

		/**
		 * Der Haupt-Thread. Veroeffentlichen der Remoting-Objekte.
		 * Auf Event zum Beenden warten.
		 *
		 * @return void
		 */
		public void serverProxyMain() {
			log.Debug("L1: serverProxyMain()");

			// Channels must be configured before the objects are published; the URIs below are the
			// names clients connect to.
			RemotingConfiguration.Configure("janusServerProxy.dll.init");
			RemotingServices.Marshal(this, "JanusServerProxy.rem");
			RemotingServices.Marshal(pdMeta, "PDMeta.rem");
			// init must have run before run, since pdMeta.PDClass is dereferenced here.
			RemotingServices.Marshal(pdMeta.PDClass, "PDClass.rem");
			
			// Blocks until stop signals the event.
			evtStopThread.WaitOne();
		}

		/**
		 * Die veroeffentlichten Objekte leben, bis der Proxy beendet wird, und
		 * laufen nicht nach der Standard-Leasezeit ab.
		 */
		public override object InitializeLifetimeService() {
			return null;
		}

		/**
		 * Registriert die Client-Verbindung. Die aufrufende .NET-Anwendung
		 * sollte im Anschluss die Assembly mit den Anwender-J-P-O-Klassen
		 * dynamisch laden, dies ist moeglich, da die Repository-Klassen
		 * als RemotingType implementiert wurden.
		 *
		 * Das ClientInfo-Objekt ist das Repräsentat für die eigentlichen Verbindung
		 * (MIIO3-Session) für den Anwender, .NET-Client.
		 *
		 * @return ein neues ClientInfo-Objekt repraesentiert die Verbindung aus
		 * .NET-Sicht 
		 */
		public ClientInfo registerClient() {
			// Without an event handler, or when it gives no connection, the caller gets null.
			if(pJanusServerProxyEventHandler!=null) {
				IClientInfo pIClientInfo=pJanusServerProxyEventHandler.registerClient();
				if(pIClientInfo!=null) {
					return new ClientInfo(pIClientInfo);

				}
			}
			return null;
		}

		public void unregisterClient(ClientInfo clientInfo) {
			if(pJanusServerProxyEventHandler!=null) {
				// clientInfo must not be null. It is not disposed here.
				pJanusServerProxyEventHandler.unregisterClient(clientInfo.IClientInfo);
			}
		}
	}
}
