using System;
using System.Collections.Generic;

namespace InstallerCommon
{
    /// <summary>
    /// Named values that the steps collect and the installer reads, for example UserPath.
    /// </summary>
    public class VariableCollection
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetVariable(string name, object value) {
            _values[name] = value;
        }

        public object GetVariable(string name) {
            object value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public IEnumerable<string> GetNames() {
            return new List<string>(_values.Keys);
        }
    }

    /// <summary>
    /// What the whole installation shares; InstallerManager sets it up at the start.
    /// </summary>
    public static class InstallerGlobals
    {
        public static VariableCollection CustomVariables = new VariableCollection();
        /// <summary>Version of the installer's assembly, for example 11.00.0.0</summary>
        public static string ProductVersion = "";
        /// <summary>Folder the product is installed into</summary>
        public static string InstallationLocation = "";
        /// <summary>Folder holding the installer and its package</summary>
        public static string PackagePath = "";
        /// <summary>The product archive in the package: one top-level folder per component</summary>
        public static string ArchiveFile = "";
        /// <summary>Caption of the installer's windows</summary>
        public static string InstallerName = "";
    }
}
