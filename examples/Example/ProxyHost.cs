/*
 * Links the example to the proxy library in three ways. It is the event handler that the proxy
 * calls when a client registers or unregisters, the server side that starts the proxy over a
 * model, and a remoting client. That client reads the TCP address from janusServerProxy.dll.init
 * in the current directory, then reads and changes one object's attribute. A fourth path loads
 * UserCode.dll from beside this executable and calls a Person's operations through the library on
 * a local object.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Xml;
using AppServer;
using de.talviza.pd.janusServerProxy;

namespace Example
{
	/// <summary>The application server's part for 005: publishes the proxy, and a .NET client of it.</summary>
	public class ProxyHost : IJanusServerProxyEventHandler
	{
		public IClientInfo registerClient()
		{
			// Ids come from a process-wide counter; Model.Create has already taken one, so the
			// first remote registration gets the next id.
			ClientInfoImpl client = new ClientInfoImpl();
			Console.WriteLine("registerClient: client " + client.Id);
			return client;
		}

		public void unregisterClient(IClientInfo pClientInfo)
		{
			// Only logs; no client state is kept between register and unregister.
			Console.WriteLine("unregisterClient: client " + pClientInfo.getClientId());
		}

		/// <summary>P1, server side: starts JanusServerProxy on the stand-in and waits until its channel listens.</summary>
		public static JanusServerProxy StartServer(IPDMeta meta)
		{
			JanusServerProxy proxy = new JanusServerProxy();
			proxy.init(meta, new ProxyHost());
			proxy.run();
			// Polls up to 100 times 50 ms, about 5 seconds, for any registered channel, and
			// returns the proxy even if none appeared.
			for (int i = 0; i < 100 && ChannelServices.RegisteredChannels.Length == 0; i++)
				Thread.Sleep(50);
			return proxy;
		}

		/// <summary>P1, client side: registers, reads the object oid, sets its attribute, reads it back, unregisters.</summary>
		public static void RunClient(string oid, string attribute, string value)
		{
			XmlDocument init = new XmlDocument();
			init.Load("janusServerProxy.dll.init");
			// Takes the first channel element anywhere in the file; without one the cast gives
			// null and GetAttribute throws.
			XmlElement channel = (XmlElement)init.SelectSingleNode("//channel");
			// The trailing slash lets the object URIs below be appended directly.
			string url = "tcp://" + channel.GetAttribute("bindTo") + ":" + channel.GetAttribute("port") + "/";
			// A TcpClientChannel registers under the default name "tcp", so this check avoids
			// registering it twice when RunClient is called again in one process.
			if (ChannelServices.GetChannel("tcp") == null)
				ChannelServices.RegisterChannel(new TcpClientChannel(), false);
			// GetObject only builds a remote reference, so a wrong address first shows up as a
			// failure of registerClient below.
			JanusServerProxy proxy = (JanusServerProxy)Activator.GetObject(typeof(JanusServerProxy), url + "JanusServerProxy.rem");
			PDClass pdClass = (PDClass)Activator.GetObject(typeof(PDClass), url + "PDClass.rem");
			ClientInfo clientInfo = proxy.registerClient();
			Console.WriteLine("registered as client " + clientInfo.ClientId);
			PDObject obj = pdClass.ptr(oid, clientInfo);
			if (obj == null)
				Console.WriteLine("there is no object " + oid);
			else
			{
				Console.WriteLine("object " + obj.OID + " (class " + obj.Id + "): " + attribute + " = " + obj.getAttribute(attribute));
				obj.setAttribute(attribute, value);
				Console.WriteLine("after setAttribute: " + attribute + " = " + obj.getAttribute(attribute));
			}
			// Reached only if nothing above threw, so an exception leaves the client registered.
			proxy.unregisterClient(clientInfo);
			Console.WriteLine("unregistered");
		}

		/// <summary>P2: the server calls the user assembly's operations on an object.</summary>
		public static void RunOperations(IPDMeta meta, IPDObject obj)
		{
			string userAssembly = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "UserCode.dll");
			JanusDotNetServerOperations operations = new JanusDotNetServerOperations();
			operations.init(userAssembly, meta);
			// birthday returns the age after incrementing it, e.g. 41 gives 42, which the
			// attribute read below confirms.
			int age = operations.callOperation1("UserCode.Person", "birthday", obj);
			Console.WriteLine("callOperation1 birthday: " + age + " (age = " + obj.getAttribute("age") + ")");
			string[] outParams;
			// The four strings fill review's prefix, minAge, factor and raise in order. For Anna
			// at ACME with Ben (29): the salary 5000 becomes 5500, the employer is "at ACME", and
			// Ben counts as older than 20, so the result and olderColleagues are 1.
			int result = operations.callOperation2("UserCode.Person", "review", obj,
				new string[] { "at ", "20", "1.1", "true" }, out outParams);
			Console.WriteLine("callOperation2 review: " + result + ", out: " + string.Join(" | ", outParams));
		}
	}
}
