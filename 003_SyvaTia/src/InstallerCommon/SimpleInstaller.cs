using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace InstallerCommon
{
    /// <summary>
    /// Base of a product's installer: registers the wizard's steps and installs the chosen
    /// components of the archive, with hooks before and after.
    /// </summary>
    public abstract class SimpleInstaller
    {
        public List<InstallerStep> Steps = new List<InstallerStep>();

        /// <summary>Raised for each line that the installation logs</summary>
        public event Action<string> Logged;

        public abstract void SetupSteps();

        protected void RegisterStep(InstallerStep step) {
            Steps.Add(step);
        }

        protected void Log(string text) {
            Console.WriteLine(text);
            if (Logged != null) Logged(text);
        }

        protected virtual bool BeforeCopyFiles() {
            return true;
        }

        /// <summary>
        /// Extracts the entries of the component's folder into the installation location. Each
        /// entry path goes through ReplaceVariables first, so "$UserPath/lib/x" lands in the user area.
        /// </summary>
        protected virtual bool InstallComponent(string component) {
            Log("Installing " + component);
            using (ZipFile zip = ZipFile.Read(InstallerGlobals.ArchiveFile)) {
                foreach (ZipEntry entry in zip.Entries) {
                    if (entry.IsDirectory || !entry.FileName.StartsWith(component + "/")) continue;
                    string target = Path.Combine(InstallerGlobals.InstallationLocation, ReplaceVariables(entry.FileName));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream stream = File.Create(target)) {
                        entry.Extract(stream);
                    }
                    Log("Extracted " + target);
                }
            }
            return true;
        }

        protected virtual bool AfterCopyFiles() {
            return true;
        }

        protected virtual bool BeforeRemoveFiles() {
            return true;
        }

        public virtual string ReplaceVariables(string data) {
            return data;
        }

        /// <summary>
        /// BeforeCopyFiles, each component, AfterCopyFiles, then the installer itself is copied into
        /// the installation location to uninstall it later. progress gets the number of parts done.
        /// </summary>
        public bool Install(IList<string> components, Action<int> progress) {
            Directory.CreateDirectory(InstallerGlobals.InstallationLocation);
            if (!BeforeCopyFiles()) return false;
            progress(1);
            for (int i = 0; i < components.Count; i++) {
                if (!InstallComponent(components[i])) return false;
                progress(i + 2);
            }
            if (!AfterCopyFiles()) return false;
            string installer = GetType().Assembly.Location;
            File.Copy(installer, Path.Combine(InstallerGlobals.InstallationLocation, Path.GetFileName(installer)), true);
            progress(components.Count + 2);
            return true;
        }

        /// <summary>
        /// BeforeRemoveFiles, then every file and folder of the installation location is removed.
        /// </summary>
        public bool Uninstall() {
            if (!BeforeRemoveFiles()) return false;
            foreach (string folder in Directory.GetDirectories(InstallerGlobals.InstallationLocation)) {
                Directory.Delete(folder, true);
            }
            foreach (string file in Directory.GetFiles(InstallerGlobals.InstallationLocation)) {
                File.Delete(file);
            }
            Log("Removed the files of " + InstallerGlobals.InstallationLocation);
            return true;
        }
    }
}
