using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace de.talviza.gui.control
{
	/// <summary>
	/// Der Installers für das UserControl.
	/// </summary>
	[RunInstaller (true)]
	public class JanusDotNetControlInstaller : Installer
	{
		/// <summary>
		/// Inkrementiert einen Referenzzähler für .NET Assemblies, die als COM-Komponente
		/// zur Verfügung stehen.  Damit D&D-Grids gemeinsam genutzt werden können, ist dieser
		/// Referenzzähler notwendig. Bei Deinstallation eines MSI-Paketes ist der Referenzzähler
		/// wieder zu dekrementieren, damit der Aufruf von <CODE>UnregisterAssembly</CODE> nicht
		/// zum Entzug der Verfügbarkeit für andere Applikationen bewirkt.
		/// 
		/// Die hier vorhandene Locking-Strategie ist nur so zulässig, da die D&D-Grids ihre
		/// Installationsroutine in einem einzigen Thread ausführen.
		/// </summary>
		/// <param name="amount">Menge der Inkrementierung/Dekrementierung.</param>
		/// <param name="version">Die Version, für die ein Zähler inkrementiert/dekrementiert werden soll.</param>
		/// <returns>neuer Wert des Referenzzählers, <CODE>-1</CODE> im Fehlerfall.</returns>
		private int updateGridInstallerReferenceCounter (int amount, string version)
		{
			RegistryKey softwareKey = null;
			RegistryKey janusKey = null;
			RegistryKey wrapperKey = null;
			RegistryKey controlKey = null;
			RegistryKey versionKey = null;

			// Each level is opened or else created; a null key or any exception makes the result
			// -1.
			try
			{
				softwareKey = Registry.LocalMachine.OpenSubKey ("SOFTWARE", true);
				if (softwareKey == null) {
					return -1;
				}

				janusKey = softwareKey.OpenSubKey ("talviza software AG", true);
				if (janusKey == null) {
					janusKey = softwareKey.CreateSubKey ("talviza software AG");
				}
				if (janusKey == null) {
					return -1;
				}

				wrapperKey = janusKey.OpenSubKey ("DotnetCOMWrapper", true);
				if (wrapperKey == null) {
					wrapperKey = janusKey.CreateSubKey ("DotnetCOMWrapper");
				}
				if (wrapperKey == null) {
					return -1;
				}

				controlKey = janusKey.OpenSubKey ("JanusDotNetControl", true);
				if (controlKey == null) {
					controlKey = wrapperKey.CreateSubKey ("JanusDotNetControl");
				}
				if (controlKey == null) {
					return -1;
				}

				versionKey = controlKey.OpenSubKey (version, true);
				if (versionKey == null) {
					versionKey = controlKey.CreateSubKey (version);
				}
				if (versionKey == null) {
					return -1;
				}

				// Referenzzähler aktualisieren
				int referenceCount = 0;
				object o = versionKey.GetValue ("ReferenceCounter");
				// A missing value, or a value of another type such as a string, counts as zero.
				if (o != null && o is int) {
					referenceCount = (int) o;
				}
				// For example, a stored 2 with amount -1 leaves 1; a stored 1 with -1 reaches 0
				// and removes the branch.
				referenceCount += amount;

				// At zero or below, the version key is deleted, then each parent key once it has
				// no subkeys left.
				if (referenceCount > 0) {
					versionKey.SetValue ("ReferenceCounter", referenceCount);
				}
				else {
					// Referenzzähler löschen und Zweig entfernen
					versionKey.DeleteValue ("ReferenceCounter");
					controlKey.DeleteSubKey (version);
					versionKey.Close ();
					// The key is nulled after closing so the finally block does not close it
					// again.
					versionKey = null;
					if (controlKey.SubKeyCount == 0) {
						wrapperKey.DeleteSubKey ("JanusDotNetControl");
						controlKey.Close ();
						controlKey = null;
					}
					if (wrapperKey.SubKeyCount == 0) {
						janusKey.DeleteSubKey ("DotnetCOMWrapper");
						wrapperKey.Close ();
						wrapperKey = null;
					}
					// The company key is also kept while it still holds values of its own.
					if (janusKey.SubKeyCount == 0 && janusKey.ValueCount == 0) {
						softwareKey.DeleteSubKey ("talviza software AG");
						janusKey.Close ();
						janusKey = null;
					}
				}

				return referenceCount;
			}
			catch (Exception)
			{
				return -1;
			}
			finally {
				if (versionKey != null) {
					versionKey.Close ();
				}
				if (controlKey != null) {
					controlKey.Close ();
				}
				if (wrapperKey != null) {
					wrapperKey.Close ();
				}
				if (janusKey != null) {
					janusKey.Close ();
				}
				if (softwareKey != null) {
					softwareKey.Close ();
				}
			}
		}

		public override void Install (IDictionary stateSaver)
		{
			base.Install (stateSaver);

			Assembly assembly = GetType().Assembly;

			int count = updateGridInstallerReferenceCounter (1, assembly.GetName().Version.ToString());
			// Only the first installation of a version registers it for COM; later ones just raise
			// the count.
			if (count == 1) {
				RegistrationServices rs = new RegistrationServices();

				if (rs.RegisterAssembly (assembly, AssemblyRegistrationFlags.SetCodeBase) == false) {
					throw new System.Configuration.Install.InstallException ("Failed to register dataGrid for COM");
				}
			}
			else if (count == -1) {
				throw new System.Configuration.Install.InstallException ("Error during increment of reference counter for JanusDotNetControl");
			}
		}

		public override void Uninstall (IDictionary savedState)
		{
			base.Uninstall (savedState);

			Assembly assembly = GetType().Assembly;

			int count = updateGridInstallerReferenceCounter (-1, assembly.GetName().Version.ToString());
			// The assembly is unregistered only when the last installation of this version goes; a
			// result of -1 is ignored here.
			if (count == 0) {
				RegistrationServices rs = new RegistrationServices();
				rs.UnregisterAssembly (assembly);
			}
		}
	}
}
