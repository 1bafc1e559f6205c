/*
 * Builds the example model and its client first, then runs the one host named by the first
 * argument. The remaining arguments go to that host, each with a default when it is missing. An
 * unknown or missing command prints the usage and returns 2, and each known command returns 0.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using AppServer;
using de.talviza.pd.janusServerProxy;

namespace Example
{
	/// <summary>Plays the host of each library, one subcommand per part.</summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string command = args.Length > 0 ? args[0] : "";
			ClientInfoImpl client;
			Server server = Model.Create(out client);
			switch (command) {
				case "server":
					JanusServerProxy proxy = ProxyHost.StartServer(server);
					ManualResetEvent stopped = new ManualResetEvent(false);
					// Cancelling the default Ctrl+C handling keeps the process alive, so the code
					// after WaitOne still stops the proxy.
					Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
					// The thread is marked as background so it cannot keep the process running
					// after Main returns. ReadLine gives null at the end of redirected input,
					// which does not stop the server, so only Ctrl+C does then.
					new Thread(() => { if (Console.ReadLine() != null) stopped.Set(); }) { IsBackground = true }.Start();
					Console.WriteLine("server: JanusServerProxy runs; objects 1:1, 1:2 (Person), 2:3 (Company); Enter or Ctrl+C stops it");
					stopped.WaitOne();
					proxy.stop();
					Console.WriteLine("server: stopped");
					return 0;
				case "client":
					// This runs against a server in another process over TCP and does not use the
					// model built above; with no arguments it sets age of 1:1 to 42.
					ProxyHost.RunClient(Arg(args, 1, "1:1"), Arg(args, 2, "age"), Arg(args, 3, "42"));
					return 0;
				case "operations":
					// The object is looked up in the local model directly, not through the proxy.
					IPDObject person = server.getPDClass().ptr(Arg(args, 1, "1:1"), client);
					if (person == null)
						Console.WriteLine("there is no object " + Arg(args, 1, "1:1"));
					else
						ProxyHost.RunOperations(server, person);
					return 0;
				case "form":
					// The oid is the second argument and the file the third, in the reverse of the
					// parameter order.
					FormHost.RunForm(server, client, Arg(args, 2, "person-form.xml"), Arg(args, 1, "1:1"));
					return 0;
				case "control":
					ControlHost.Run(server, client);
					return 0;
				case "spec":
					// Any language argument other than "uk" selects de, and the description file
					// path is made absolute against the current directory.
					SpecHost.Run(Arg(args, 1, "de") == "uk" ? de.talviza.gui.dataSpecifier.Language.uk : de.talviza.gui.dataSpecifier.Language.de,
						args.Length > 2 ? System.IO.Path.GetFullPath(args[2]) : null);
					return 0;
				case "grid":
					// int.Parse throws on a row count that is not a whole number.
					Application.Run(new GridHost(int.Parse(Arg(args, 1, "30"))).CreateForm());
					return 0;
				case "designer":
					Application.Run(FormHost.CreateDesigner());
					return 0;
			}
			Console.WriteLine("usage: Example server | client [oid attribute value] | operations [oid] | form [oid [file]] | designer | control | spec [de|uk [descriptionFile]] | grid [rows]");
			return 2;
		}

		/// <summary>
		/// Gives fallback when args has no element at index i.
		/// </summary>
		private static string Arg(string[] args, int i, string fallback)
		{
			return args.Length > i ? args[i] : fallback;
		}
	}
}
