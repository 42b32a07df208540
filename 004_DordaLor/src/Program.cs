/*
 * Runs InstallNodesForm with visual styles on, passing the first argument or, when none is given,
 * an empty string.
 */
using System;
using System.Windows.Forms;

namespace DordaLor
{
    static class Program
    {
        /// <summary>
        /// oblazoNodesUtility.exe [nodes file]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new InstallNodesForm(args.Length > 0 ? args[0] : ""));
        }
    }
}
