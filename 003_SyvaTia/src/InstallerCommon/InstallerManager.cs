using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace InstallerCommon
{
    /// <summary>
    /// Starts an installer: sets the globals, then shows the wizard, or uninstalls for /uninstall.
    /// </summary>
    public class InstallerManager
    {
        public static readonly InstallerManager Instance = new InstallerManager();

        /// <summary>True for /silent: no questions are asked</summary>
        public bool IsSilent { get; private set; }

        public SimpleInstaller Installer { get; private set; }

        public void Run(SimpleInstaller installer, string[] args) {
            InstallerForm wizard = Start(installer, args);
            if (wizard != null) Application.Run(wizard);
        }

        /// <summary>
        /// Sets the globals from the installer's assembly and the folder that holds it. With
        /// /uninstall that folder is the installation location and is emptied, and null is
        /// returned; else the steps are registered and the wizard is returned.
        /// </summary>
        public InstallerForm Start(SimpleInstaller installer, string[] args) {
            Installer = installer;
            IsSilent = args.Contains("/silent", StringComparer.OrdinalIgnoreCase);
            Assembly assembly = installer.GetType().Assembly;
            InstallerGlobals.PackagePath = Path.GetDirectoryName(assembly.Location);
            InstallerGlobals.ArchiveFile = Path.Combine(InstallerGlobals.PackagePath, Path.GetFileNameWithoutExtension(assembly.Location) + ".zip");
            InstallerGlobals.ProductVersion = ((AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute))).InformationalVersion;
            InstallerGlobals.InstallerName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute))).Product + " Setup";
            if (args.Contains("/uninstall", StringComparer.OrdinalIgnoreCase)) {
                InstallerGlobals.InstallationLocation = InstallerGlobals.PackagePath;
                installer.Uninstall();
                return null;
            }
            InstallerGlobals.InstallationLocation = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar);
            installer.SetupSteps();
            return new InstallerForm(installer);
        }
    }
}
