/*
 * Turns on visual styles, then hands a new Installer and the raw command-line arguments to
 * InstallerManager.Instance.Run.
 */
using System;
using System.Windows.Forms;
using InstallerCommon;

namespace SyvaTia
{
    static class Program
    {
        /// <summary>
        /// SyvaTia.exe [/uninstall] [/silent]
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Application.EnableVisualStyles();
            InstallerManager.Instance.Run(new Installer(), args);
        }
    }
}
