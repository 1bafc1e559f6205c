/*
 * Keeps a per-version reference count in the local machine registry so that COM registration of
 * this assembly happens only on the first install and is removed only on the last uninstall.
 * Install adds one to the counter and registers the assembly when the count reaches 1. Uninstall
 * subtracts one and unregisters at exactly 0. updateGridInstallerReferenceCounter walks or creates
 * the key chain down to a key named after the assembly version. It then adjusts the stored counter
 * and, when the count drops to zero or below, deletes the version key and prunes parents that
 * became empty. Any failure there yields -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace de.talviza.gui.dataSpecifier
{
    [RunInstaller(true)]
    public class DataSpecifierInstaller : Installer
    {
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // Runs the base installer steps before the counter is touched.
            base.Install(stateSaver);

            Assembly assembly = GetType().Assembly;

            // The counter is kept per assembly version string, so two installs of the same version
            // give 1 and then 2, and only the first of them registers.
            int referenceCounter = updateGridInstallerReferenceCounter(+1, assembly.GetName().Version.ToString());
            if (referenceCounter == 1)
            {
                RegistrationServices regSvcs = new RegistrationServices();
                // SetCodeBase records the assembly's file location in the COM registration; a
                // false result means no types were registered, which aborts the install.
                bool result = regSvcs.RegisterAssembly(assembly,
                    AssemblyRegistrationFlags.SetCodeBase );
                if (!result)
                {
                    throw new InstallException("Failed to register DataSpecifier for COM");
                }
            }
            else if (referenceCounter == -1)
            {
                throw new InstallException("Error during increment of reference counter for DataSpecifier");
            }
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);

            Assembly assembly = GetType().Assembly;

            // Only an exact zero unregisters: a count of 2 drops to 1 and keeps the registration,
            // and a -1 result leaves it in place as well.
            int referenceCounter = updateGridInstallerReferenceCounter(-1, assembly.GetName().Version.ToString());
            if (referenceCounter == 0)
            {
                RegistrationServices regSvcs = new RegistrationServices();
                regSvcs.UnregisterAssembly(assembly);
            }
        }

        /// <summary>
        /// Adds the given amount to the reference counter value. If the reference counter value is non-existent, 0 is
        /// used as start value. If the new value is not greater than zero, the key containing the value is removed.
        /// 
        /// </summary>
        /// <returns>New value of reference counter, or -1 if any error occurs</returns>
        int updateGridInstallerReferenceCounter(int amount, string version)
        {
            RegistryKey softwareKey = null;
            RegistryKey talvizaKey = null;
            RegistryKey dotnetCOMWrapperKey = null;
            RegistryKey dataSpecifierKey = null;
            RegistryKey dataSpecifierVersionKey = null;

            try
            {
                // Opened writable because keys below it may be created or deleted; a failure to
                // open, for example from missing rights, ends up as -1.
                softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                if (softwareKey == null)
                {
                    return -1;
                }

                // Each level is opened writable or created; CreateSubKey returns null only when
                // creation fails, which gives -1.
                talvizaKey = softwareKey.OpenSubKey("talviza software AG", true);
                if (talvizaKey == null)
                {
                    talvizaKey = softwareKey.CreateSubKey("talviza software AG");
                }

                if (talvizaKey == null)
                {
                    return -1;
                }

                dotnetCOMWrapperKey = talvizaKey.OpenSubKey("DotnetCOMWrapper", true);
                if (dotnetCOMWrapperKey == null)
                {
                    dotnetCOMWrapperKey = talvizaKey.CreateSubKey("DotnetCOMWrapper");
                }

                if (dotnetCOMWrapperKey == null)
                {
                    return -1;
                }

                // This looks under talvizaKey while the create below uses dotnetCOMWrapperKey, so
                // the open never finds a key created by an earlier run, and CreateSubKey opens the
                // existing one instead.
                dataSpecifierKey = talvizaKey.OpenSubKey("DataSpecifier", true);
                if (dataSpecifierKey == null)
                {
                    dataSpecifierKey = dotnetCOMWrapperKey.CreateSubKey("DataSpecifier");
                }


                if (dataSpecifierKey == null)
                {
                    return -1;
                }

                // The version key is created on the first install of that version.
                dataSpecifierVersionKey = dataSpecifierKey.OpenSubKey(version, true);
                if (dataSpecifierVersionKey == null)
                {
                    dataSpecifierVersionKey = dataSpecifierKey.CreateSubKey(version);
                }

                if (dataSpecifierVersionKey == null)
                {
                    return -1;
                }

                int referenceCounter = 0;
                Object value = dataSpecifierVersionKey.GetValue("ReferenceCounter");
                // Only a DWORD value is read as the count; a missing value or one of another type
                // counts as 0, so the first install gives 0 + 1 = 1.
                if (value != null && value is Int32)
                {
                    referenceCounter = (Int32)value;
                }
                referenceCounter += amount;

                // A positive count is stored; zero or below removes the value and the version key
                // instead.
                if (referenceCounter > 0)
                {
                    dataSpecifierVersionKey.SetValue("ReferenceCounter", referenceCounter);
                }
                else
                {
                    // Cleanup runs bottom-up, and each parent is removed only once it is empty. A
                    // removed key is closed at once and its local set to null, so the finally block
                    // does not close it again.
                    dataSpecifierVersionKey.DeleteValue("ReferenceCounter");
                    dataSpecifierKey.DeleteSubKey( version );
                    dataSpecifierVersionKey.Close();
                    dataSpecifierVersionKey = null;
                    if (dataSpecifierKey.SubKeyCount == 0)
                    {
                        dotnetCOMWrapperKey.DeleteSubKey("DataSpecifier");
                        dataSpecifierKey.Close();
                        dataSpecifierKey = null;
                    }
                    if (dotnetCOMWrapperKey.SubKeyCount == 0)
                    {
                        talvizaKey.DeleteSubKey("DotnetCOMWrapper");
                        dotnetCOMWrapperKey.Close();
                        dotnetCOMWrapperKey = null;
                    }
                    // The vendor key may also hold values of its own, so it is deleted only when
                    // it has neither subkeys nor values.
                    if (talvizaKey.SubKeyCount == 0 && talvizaKey.ValueCount == 0)
                    {
                        softwareKey.DeleteSubKey("talviza software AG");
                        talvizaKey.Close();
                        talvizaKey = null;
                    }
                }

                return referenceCounter;
            }
            catch (Exception)
            {
                // Any registry exception, such as denied access or deleting a value that does not
                // exist, is reported as -1.
                return -1;
            }
            finally
            {
                // Every handle still open is closed from the innermost key outward, whichever way
                // the try block ended.
                if (dataSpecifierVersionKey != null)
                {
                    dataSpecifierVersionKey.Close();
                }
                if (dataSpecifierKey != null)
                {
                    dataSpecifierKey.Close();
                }
                if (dotnetCOMWrapperKey != null)
                {
                    dotnetCOMWrapperKey.Close();
                }
                if (talvizaKey != null)
                {
                    talvizaKey.Close();
                }
                if (softwareKey != null)
                {
                    softwareKey.Close();
                }
            }
        }
    }
}
