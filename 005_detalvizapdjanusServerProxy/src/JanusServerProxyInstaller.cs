/*
 * Registers the assembly for COM on install and unregisters it on uninstall. It keeps a
 * per-version reference count in the local machine registry so several installs of one version
 * share one registration. Install adds one and registers only when the count reaches 1; Uninstall
 * subtracts one and unregisters only at 0. updateInstallerReferenceCounter walks or builds the key
 * chain under SOFTWARE, stores the count, and at zero deletes the version key and prunes parent
 * keys that are left empty. It returns -1 on any failure, which Install turns into an
 * InstallException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;

namespace de.talviza.pd.janusServerProxy {
	[RunInstaller(true)]
	public class JanusServerProxyInstaller : Installer {

		public override void Install(IDictionary stateSaver) {
			base.Install(stateSaver);

			Assembly assembly=this .GetType().Assembly;

			// The version string names the registry subkey, so each assembly version is counted on
			// its own.
			int referenceCounter=updateInstallerReferenceCounter(1, assembly.GetName().Version.ToString());
			// Only the first install of this version registers. SetCodeBase records the assembly's
			// path so COM can load it from that location.
			if(referenceCounter==1) {
				RegistrationServices regService=new RegistrationServices();
				if(!regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase)) {
					throw new InstallException("Failed to register janusServerProxy for COM");
				}
			}
			else if(referenceCounter==-1)	{
				// -1 is the failure value from updateInstallerReferenceCounter; counts above 1
				// need no registration work.
				throw new InstallException("Error during increment of reference counter for janusServerProxy");
				
			}
		}

		public override void Uninstall(IDictionary savedState) {
			base.Uninstall(savedState);

			Assembly assembly=this .GetType().Assembly;

			int referenceCounter=updateInstallerReferenceCounter(-1, assembly.GetName().Version.ToString());
			// Unregisters only when no other install of this version remains, so a -1 failure
			// leaves the registration in place.
			if(referenceCounter==0) {
				RegistrationServices regService=new RegistrationServices();
				regService.UnregisterAssembly(assembly);
			}
		}

		/// <summary>
		/// Adds amount to the stored count and returns the new value, or -1 if any key cannot be
		/// opened or created or any registry call throws. For example, a stored 2 with amount -1
		/// gives 1, which is written back, while a stored 1 with amount -1 gives 0, which removes
		/// the value and the version key.
		/// </summary>
		private int updateInstallerReferenceCounter(int amount, string version) {
			RegistryKey softwareRegKey=null;
			RegistryKey talvizaRegKey=null;
			RegistryKey dotnetCOMWrapperRegKey=null;
			RegistryKey janusServerProxyRegKey=null;
			RegistryKey versionRegKey=null;


			try {
				// Opened writable because subkeys are created and deleted below it. A missing
				// SOFTWARE key yields -1.
				softwareRegKey=Microsoft.Win32.Registry.LocalMachine .OpenSubKey("SOFTWARE",true);
				if(softwareRegKey==null)
					return -1;
				talvizaRegKey=softwareRegKey .OpenSubKey("talviza software AG",true);
				if(talvizaRegKey==null)
					talvizaRegKey=softwareRegKey.CreateSubKey("talviza software AG");
				if(talvizaRegKey==null)
					return -1;
				dotnetCOMWrapperRegKey=talvizaRegKey .OpenSubKey("DotnetCOMWrapper", true);
				if(dotnetCOMWrapperRegKey==null) 
					dotnetCOMWrapperRegKey=talvizaRegKey .CreateSubKey("DotnetCOMWrapper");
				if(dotnetCOMWrapperRegKey==null) 
					return -1;
				janusServerProxyRegKey=talvizaRegKey.OpenSubKey("JanusServerProxy", true);
				if(janusServerProxyRegKey==null) 
					janusServerProxyRegKey=dotnetCOMWrapperRegKey .CreateSubKey("JanusServerProxy");
				if(janusServerProxyRegKey==null) 
					return -1;
				versionRegKey=janusServerProxyRegKey .OpenSubKey(version,true);
				if(versionRegKey==null) 
					versionRegKey=janusServerProxyRegKey .CreateSubKey(version);
				if(versionRegKey==null) 
					return -1;

				int referenceCounter=0;
				object obReferenceCounter=versionRegKey .GetValue("ReferenceCounter");
				// A missing or non-integer value starts the count at 0, so a first install yields
				// 1.
				if(obReferenceCounter!=null && obReferenceCounter is int) {
					referenceCounter=(int)obReferenceCounter;
				}

				referenceCounter+=amount;

				// Counts at or below zero are never stored; the value and the whole version key
				// are removed instead.
				if(referenceCounter>0)
					versionRegKey .SetValue("ReferenceCounter", referenceCounter);
				else  {
					versionRegKey .DeleteValue("ReferenceCounter");
					janusServerProxyRegKey .DeleteSubKey(version);
					versionRegKey.Close();
					versionRegKey=null;
					// Parent keys are pruned from the bottom up, each only when it has no subkeys
					// left. Each deleted key is closed and set to null so the finally block does
					// not close it a second time.
					if(janusServerProxyRegKey .SubKeyCount==0) {
						dotnetCOMWrapperRegKey .DeleteSubKey("JanusServerProxy");
						janusServerProxyRegKey.Close();
						janusServerProxyRegKey=null;
					}
					if(dotnetCOMWrapperRegKey .SubKeyCount==0) {
						talvizaRegKey .DeleteSubKey("DotnetCOMWrapper");
						dotnetCOMWrapperRegKey.Close();
						dotnetCOMWrapperRegKey=null;
					}
					// The vendor key can also hold values of its own, so it is removed only when
					// it has neither subkeys nor values.
					if(talvizaRegKey .SubKeyCount==0 && talvizaRegKey .ValueCount==0)  {
						softwareRegKey .DeleteSubKey("talviza software AG");
						talvizaRegKey.Close();
						talvizaRegKey=null;
					}
				}
				return referenceCounter;
			}
			catch(Exception) {
				// Any exception from the registry calls becomes the -1 failure value.
				return -1;
			}
			finally {
				// Closes every key that is still open on every path, including the early -1
				// returns.
				if(versionRegKey!=null)
					versionRegKey .Close();
				if(janusServerProxyRegKey!=null)
					janusServerProxyRegKey .Close();
				if(dotnetCOMWrapperRegKey!=null)
					dotnetCOMWrapperRegKey .Close();
				if(talvizaRegKey!=null)
					talvizaRegKey .Close();
				if(softwareRegKey!=null)
					softwareRegKey .Close();
			}
		}
	}
}
