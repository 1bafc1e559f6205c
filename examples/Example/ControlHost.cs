/*
 * Hosts a JanusDotNetControlContainer for a console example. The host creates and sizes the
 * container, registers itself as its event handler, loads a user control type from a DLL in the
 * application directory, and shows the container in a form. After the form closes, Run calls the
 * container's drag, notify, reference-change, XML export, refresh and release methods in turn and
 * prints their results. Most callbacks only print their arguments. setControlDataAsXml reads a
 * file from the application directory, and table models live in a dictionary for the host's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AppServer;
using de.talviza.gui.control;
using de.talviza.pd.janusServerProxy;

namespace Example
{
	/// <summary>The client application's part for 003: hosts JanusDotNetControlContainer and answers its callbacks.</summary>
	public class ControlHost : IDotNetControlEventHandler
	{
		/// <summary>
		/// Directory of the running assembly; UserCode.dll and control-data.xml are looked up
		/// there.
		/// </summary>
		public static readonly string ApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		private readonly Server server;
		private readonly ClientInfoImpl client;
		/// <summary>
		/// Table models by configuration name, kept in memory only; nothing outlives the process.
		/// </summary>
		private readonly Dictionary<string, string> tableModels = new Dictionary<string, string>();

		public ControlHost(Server server, ClientInfoImpl client)
		{
			this.server = server;
			this.client = client;
		}

		private class ContextMenuEntry : IContextMenuEntry
		{
			public int EntryId { get; set; }
			public string Text { get; set; }
		}

		/// <summary>C1: the container loads UserCode.PersonControl with its mapping and pulls the host's data.</summary>
		public JanusDotNetControlContainer CreateContainer()
		{
			JanusDotNetControlContainer container = new JanusDotNetControlContainer();
			container.setDotNetControlEventHandler(this);
			container.setSize(500, 280);
			container.init(Path.Combine(ApplicationPath, "UserCode.dll"), "UserCode.PersonControl", "person", "", ApplicationPath);
			container.update();
			return container;
		}

		/// <summary>C1, C2, C4: shows the user control; when its window closes, plays the host's further calls and prints the returned XML.</summary>
		public static void Run(Server server, ClientInfoImpl client)
		{
			PerformanceCounter counter = new PerformanceCounter();
			counter.start();
			JanusDotNetControlContainer container = new ControlHost(server, client).CreateContainer();
			// The measured time covers construction, init and update of the container.
			Console.WriteLine("PerformanceCounter: init and update took " + counter.getElapsed_ms().ToString("0.000") + " ms");
			Form form = new Form { Text = "control (Escape closes)", ClientSize = container.Size, KeyPreview = true };
			form.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) form.Close(); };
			form.Controls.Add(container);
			// A form disposes the controls it still holds when it closes. Removing the container
			// first keeps it alive for the calls after Application.Run.
			form.FormClosing += (s, e) => form.Controls.Remove(container);
			// Blocks until the form closes. Escape closes it through the KeyDown handler, which
			// the form receives before its child controls because KeyPreview is on.
			Application.Run(form);

			string parentObjectId, relationRole;
			Console.WriteLine("handleDragOver Project 3:6: " + container.handleDragOver(10, 10, "Project", "3:6", out parentObjectId, out relationRole)
				+ " " + parentObjectId + " " + relationRole);
			container.handleDragDrop(10, 10, "Project", "3:6");
			Console.WriteLine("notifyControl: " + container.notifyControl("reload"));
			container.changeReferenceObject("1:1");
			string xml;
			container.getControlDataAsXml(out xml);
			Console.WriteLine(xml);
			container.refresh(0);
			// release comes last; no container call follows it.
			container.release();
			Console.WriteLine("released");
		}

		public void setControlDataAsXml(out string xmlData, out string oidReferenceObject)
		{
			// File.ReadAllText throws if control-data.xml is not in the application directory; the
			// reference-object oid is passed back empty.
			xmlData = File.ReadAllText(Path.Combine(ApplicationPath, "control-data.xml"));
			oidReferenceObject = "";
			Console.WriteLine("setControlDataAsXml: control-data.xml");
		}

		/// <summary>
		/// The server object itself serves as the PD metadata source, and the client info is handed
		/// back unchanged.
		/// </summary>
		public IPDMeta getPDMeta() { return server; }
		public IClientInfo getClientInfo() { return client; }

		/// <summary>
		/// Offers the same two entries, ids 1 and 2, for any object; the chosen id arrives in
		/// handleJanusContextMenuEntrySelected.
		/// </summary>
		public void getJanusContextMenuEntries(string oidObject, out IContextMenuEntry[] entries)
		{
			Console.WriteLine("getJanusContextMenuEntries: " + oidObject);
			entries = new IContextMenuEntry[] {
				new ContextMenuEntry { EntryId = 1, Text = "Show history" },
				new ContextMenuEntry { EntryId = 2, Text = "Print" } };
		}

		public void handleUserEvent(string id, string sourceObjectId, bool async) { Console.WriteLine("handleUserEvent: " + id + " " + sourceObjectId); }
		public void handleUserEventXml(string id, string sourceObjectId, string xmlEventData, bool async) { Console.WriteLine("handleUserEventXml: " + id + " " + sourceObjectId + " " + xmlEventData); }

		/// <summary>
		/// Answers with the same empty answer element for every event.
		/// </summary>
		public void handleUserEventXmlOutData(string id, string sourceObjectId, string xmlEventData, out string outputData)
		{
			Console.WriteLine("handleUserEventXmlOutData: " + id + " " + sourceObjectId);
			outputData = "<answer/>";
		}

		public void handleApply() { Console.WriteLine("handleApply"); }
		public void handleReferenceObjectChanged(string oidReferenceObject) { Console.WriteLine("handleReferenceObjectChanged: " + oidReferenceObject); }
		public void handleJanusContextMenuEntrySelected(int idEntry) { Console.WriteLine("handleJanusContextMenuEntrySelected: " + idEntry); }
		public void showDotNetViewForObject(string oidObject, string idControl) { Console.WriteLine("showDotNetViewForObject: " + oidObject + " " + idControl); }
		public void handleControlModified(string oidObject, string attr) { Console.WriteLine("handleControlModified: " + oidObject + " " + attr); }

		/// <summary>
		/// Prints the request and returns false, leaving localFile as it was.
		/// </summary>
		public bool handleReceiveFileFromServer(string remoteFile, ref string localFile)
		{
			Console.WriteLine("handleReceiveFileFromServer: " + remoteFile);
			return false;
		}

		/// <summary>
		/// Prints the request and returns false, leaving sLocalFile as it was.
		/// </summary>
		public bool handleGetDocumentFromServer(string oidObject, string docAttribute, ref string sLocalFile)
		{
			Console.WriteLine("handleGetDocumentFromServer: " + oidObject + " " + docAttribute);
			return false;
		}

		/// <summary>
		/// An unknown configuration name yields an empty string, not null.
		/// </summary>
		public string getTableModelFromProperties(string configurationName)
		{
			string model;
			return tableModels.TryGetValue(configurationName, out model) ? model : "";
		}

		/// <summary>
		/// Overwrites any model saved earlier under the same name.
		/// </summary>
		public void saveTableModelInProperties(string configurationName, string tableModel) { tableModels[configurationName] = tableModel; }
	}
}
