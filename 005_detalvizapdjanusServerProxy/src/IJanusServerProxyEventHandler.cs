/*
 * Callback interface that the proxy calls to have the backend create or release a client
 * connection.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("9D0F74AD-7306-4DA8-822A-C472E8A9DC8D")]
	public interface IJanusServerProxyEventHandler {
		IClientInfo registerClient();
		void unregisterClient(IClientInfo pClientInfo);
	}
}
