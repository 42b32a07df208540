/*
 * Defines the product installer. It seeds the ExeSubDirectory and UserPath variables and registers
 * the license, component selection, location, user area and install steps. It also hooks the file
 * copy and removal. Before copying, it makes sure the user path folder exists. After copying, it
 * registers two libraries with regasm, writes App Paths values, sets up a file extension that
 * opens with a utility program, and runs the bundled runtime redistributable installers one after
 * another. Before removal, it asks for confirmation unless the run is silent.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

using InstallerCommon;
using InstallerCommon.CommonSteps.ComponentSelection;
using InstallerCommon.CommonSteps.Install;
using System.Diagnostics;
using System.IO;
using SyvaTia.PickLocation;
using System.Runtime.InteropServices;

namespace SyvaTia
{
    public class Installer : SimpleInstaller
    {
        public Installer() {
            // The subfolder follows the bitness of the running process, not of the OS: a 32-bit
            // installer on 64-bit Windows picks nt.x86.
            InstallerGlobals.CustomVariables.SetVariable("ExeSubDirectory", (Environment.Is64BitProcess ? "nt.x64" : "nt.x86"));
            // Default user path. UserAreaPane fills its box from this value when it is built, and
            // BeforeCopyFiles creates whatever folder the variable holds by then.
            InstallerGlobals.CustomVariables.SetVariable("UserPath", @"c:\oblazo\11.00");
        }

        /// <summary>
        /// Each step's constructor builds its pane here. PickLocationPanel therefore reads the
        /// installation location and archive sizes, and UserAreaPane reads UserPath, at this call
        /// rather than when the page is shown.
        /// </summary>
        public override void SetupSteps() {
            RegisterStep(new EULAStep());
            RegisterStep(new ComponentSelectionStep());
            RegisterStep(new PickLocationStep());
            RegisterStep(new UserAreaStep());
            RegisterStep(new InstallStep());
        }


        /// <summary>
        /// Use the ".NET Runtime directory" to guarantee that we are calling 
        /// the correct version of .NET's regasm.exe.
        /// </summary>
        private void RunRegasm(string file) {
            // Determine the location of regasm.exe and add to search path
            string runtime_directory = RuntimeEnvironment.GetRuntimeDirectory();
            string regasm = Path.Combine(runtime_directory, "regasm.exe");
            Log("Regasm path: " + regasm);

            // Run regasm
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo();
            // The path is quoted so a folder with spaces passes as one argument; no other switches
            // are given.
            process.StartInfo.Arguments = string.Format("\"{0}\"", file);
            Log("Args: " + process.StartInfo.Arguments);
            process.StartInfo.FileName = regasm;
            // Hide output
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            // This blocks until regasm ends, but its exit code is never read, so a failed
            // registration does not stop the install.
            process.WaitForExit();
            process.Dispose();
        }


        protected override bool AfterCopyFiles() {
            //Simplified product version is the first section of the version number (i.e. 11.00.xyz.abc would be 11)
            string[] version_sections = InstallerGlobals.ProductVersion.Split('.');

            string product_version_simple = version_sections[0];

            string exe_destination = InstallerGlobals.CustomVariables.GetVariable("ExeSubDirectory").ToString();

            // For example, <install location>\nt.x64\oblazo.exe; the App Paths key below records
            // this value.
            InstallerGlobals.CustomVariables.SetVariable("ExePath", Path.Combine(InstallerGlobals.InstallationLocation, exe_destination, "oblazo.exe"));

            // Register GPSLibrary.dll and SerialPortLibrary.dll
            string gps_library_path = Path.Combine(InstallerGlobals.InstallationLocation, exe_destination, "gpslibrary" + product_version_simple + ".dll");
            // Library names carry the major version. For example, version 11.00.x gives
            // gpslibrary11.dll inside the exe subfolder.
            RunRegasm(gps_library_path);

            string serial_port_library_path = Path.Combine(InstallerGlobals.InstallationLocation, exe_destination, "serialportlibrary" + product_version_simple + ".dll");
            RunRegasm(serial_port_library_path);

            //Add reg keys for app paths
            using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths", true)) {
                // If the App Paths key can't be opened, registry is null and this line throws.
                // That ends AfterCopyFiles before the extension and redistributable work.
                using (RegistryKey baseKey = registry.CreateSubKey(@"oblazo.exe")) {
                    // Each major version gets its own subkey (App Paths\oblazo.exe\11), so
                    // versions keep separate UserPath and ExePath values.
                    using (RegistryKey versionKey = baseKey.CreateSubKey(product_version_simple)) {
                        versionKey.SetValue("UserPath", InstallerGlobals.CustomVariables.GetVariable("UserPath"));
                        versionKey.SetValue("ExePath", InstallerGlobals.CustomVariables.GetVariable("ExePath"));
                    }
                }
            }

            //Install oblazo Nodes association
            try {
                // The utility goes to a fixed folder under Program Files (x86) with 11.00 in its
                // path, whatever install location or product version was chosen.
                string nodes_utility_dest_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "oblazo", "Nodes", "11.00");
                if (!Directory.Exists(nodes_utility_dest_folder)) Directory.CreateDirectory(nodes_utility_dest_folder);
                string nodes_utility_dest = Path.Combine(nodes_utility_dest_folder, "oblazoNodesUtility.exe");
                try {
                    string nodes_utility_src = Path.Combine(InstallerGlobals.PackagePath, "oblazoNodesUtility.exe");
                    // Overwrite is on, so a rerun replaces an older copy. A failed copy is
                    // swallowed, and the association below is still written pointing at this
                    // destination.
                    File.Copy(nodes_utility_src, nodes_utility_dest, true);
                }
                catch {
                    //Probably means there's no nodes utility package
                }
                
                //Add 'n' extension association to HKEY_CLASSES_ROOT
                string file_type = "oblazo" + product_version_simple + "n";
                // The type name is a fixed prefix, the major version and n. The extension key is
                // that name with a leading dot, and its default value names the type key written
                // next.
                string ext_reg_path = "." + file_type;
                using (RegistryKey ext_key = Registry.ClassesRoot.CreateSubKey(ext_reg_path))
                    ext_key.SetValue("", file_type);

                //Add extension runtime command
                string file_command_reg_path = string.Format(@"{0}\shell\open\command", file_type);
                // Builds the command as the quoted utility path followed by "%1". The shell puts
                // the opened file's path in place of %1, and the quotes keep paths with spaces
                // whole.
                string command_string = string.Format("\"{0}\" \"%1\"", nodes_utility_dest);
                // Any error from the folder creation through here lands in the outer catch and is
                // ignored, so the install goes on without the association.
                using (RegistryKey command_key = Registry.ClassesRoot.CreateSubKey(file_command_reg_path))
                    command_key.SetValue("", command_string, RegistryValueKind.String);
            }
            catch {
                //Ignored
            }

            //Microsoft Redistributables
            Log("Installing Microsoft Redistributables");
            string package_path = InstallerGlobals.PackagePath;
            string to_run = "";
            Process redistrbutable_process = null;
            // The installers run one at a time in this fixed order, each awaited before the next,
            // with their exit codes unchecked. Each one gets its own quiet switches.
            to_run = Path.Combine(package_path, "vcredist_2005_sp1_x86.exe");
            redistrbutable_process = Process.Start(to_run, "/Q");
            redistrbutable_process.WaitForExit();
            redistrbutable_process.Dispose();
            to_run = Path.Combine(package_path, "vcredist_2008_x86.exe");
            redistrbutable_process = Process.Start(to_run, "/qb!");
            redistrbutable_process.WaitForExit();
            redistrbutable_process.Dispose();
            // The x64 package runs only in a 64-bit process; the x86 packages run in both.
            if (Environment.Is64BitProcess) {
                to_run = Path.Combine(package_path, "vcredist_x64.exe");
                redistrbutable_process = Process.Start(to_run, "/install /quiet /norestart");
                redistrbutable_process.WaitForExit();
                redistrbutable_process.Dispose();
            }
            to_run = Path.Combine(package_path, "vcredist_x86.exe");
            redistrbutable_process = Process.Start(to_run, "/install /quiet /norestart");
            redistrbutable_process.WaitForExit();
            redistrbutable_process.Dispose();

            // The base hook runs only after all the work above. An exception from the registry or
            // Process.Start skips it and propagates instead.
            return base.AfterCopyFiles();
        }

        private void Install64BitOfficeComponents() {
            bool pretending_x86_exists = false;
            try {
                using (RegistryKey files_paths_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\14.0\Common\FilesPaths")) {
                    if (files_paths_key != null) {
                        using (RegistryKey mso_dll_key = files_paths_key.OpenSubKey("mso.dll")) {
                            if (mso_dll_key != null) { // Key already present, so there's nothing to do
                                return;
                            }
                        }
                    }
                }

                pretending_x86_exists = true;
                string ace_path = Path.Combine(InstallerGlobals.PackagePath, "AccessDatabaseEngine_x64");
                Process process = System.Diagnostics.Process.Start(ace_path, "/passive /norestart");
                process.WaitForExit();
            }
            catch {
                //Skip!
                return;
            }
            finally {
                //Make sure to clear up the "x86 exists" because someone may want to install the x86 components too
                try {
                    if (pretending_x86_exists) {
                        Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\Office\14.0\Common\FilesPaths\mso.dll", false);
                    }
                }
                catch {
                }
            }
        }

        protected override bool BeforeRemoveFiles() {
            // In a silent run the prompt is skipped and removal proceeds. Answering No returns
            // false without calling the base hook.
            if (!InstallerManager.Instance.IsSilent) {
                DialogResult result = MessageBox.Show("Warning! Proceeding with the uninstaller will delete all files from your installation directory.\nAre you sure you wish to continue?", InstallerGlobals.InstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.No) return false;
            }
            return base.BeforeRemoveFiles();
        }

        protected override bool BeforeCopyFiles() {
            //Create user path if it doesn't exist
            try {
                // The folder is created before any file is copied. A null variable would throw in
                // ToString and be reported by the same message below.
                string user_path = InstallerGlobals.CustomVariables.GetVariable("UserPath").ToString();
                if (!Directory.Exists(user_path)) {
                    Directory.CreateDirectory(user_path);
                }
            }
            catch (Exception ex) {
                MessageBox.Show("Unable to create user area! Error :- " +ex.Message, InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning false skips base.BeforeCopyFiles.
                return false;
            }
            return base.BeforeCopyFiles();
        }

        protected override bool InstallComponent(string component) {
            return base.InstallComponent(component);
        }

        public override string ReplaceVariables(string data)
        {
            string replacement = data;
            // Each name is matched with a "$" prefix whether or not it is stored with one. For
            // example, "$UserPath\lib" becomes "c:\oblazo\11.00\lib" with the default.
            foreach (string name in InstallerGlobals.CustomVariables.GetNames())
            {
                string key = name;
                // A name already stored with $ is used as is, so it never becomes $$.
                if (!key.StartsWith("$")) key = "$" + name;
                // Replace is plain ordinal text replacement done name by name in GetNames order. A
                // name that prefixes another, such as $User before $UserPath, can therefore
                // rewrite part of the longer one first.
                replacement = replacement.Replace(key, InstallerGlobals.CustomVariables.GetVariable(name).ToString());
            }
            return replacement;
        }
    }


}
