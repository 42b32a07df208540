using System.Collections.Generic;
using System.Windows.Forms;

namespace InstallerCommon.CommonSteps.Install
{
    /// <summary>
    /// Installs the chosen components once its page is shown, with progress and the log lines.
    /// </summary>
    public class InstallStep : InstallerStep
    {
        ProgressBar _progress;
        ListBox _log;

        public InstallStep() : base("InstallStep") {
            _progress = new ProgressBar();
            _progress.Dock = DockStyle.Top;
            _log = new ListBox();
            _log.Name = "log_list";
            _log.Dock = DockStyle.Fill;
        }

        public override void BuildGUI(ref List<Control> controls, out string title, out string description) {
            title = "Installing";
            description = "Please wait while the selected components are installed";
            controls.Add(_log);
            controls.Add(_progress);
        }

        public override void Shown(InstallerForm wizard) {
            // All three buttons stay off while the install runs.
            wizard.SetButtons(false, false, false);
            SimpleInstaller installer = InstallerManager.Instance.Installer;
            string[] components = (string[])InstallerGlobals.CustomVariables.GetVariable("Components");
            // ProgressBar.Value throws outside 0 to Maximum, so every reported count must stay
            // within this range. With 3 components, Maximum is 5.
            _progress.Maximum = components.Length + 2;
            // The log handler is attached only for this run, so nothing is added after it.
            installer.Logged += AddLine;
            // The install runs on the UI thread, and DoEvents keeps the form painting between
            // steps.
            bool success = installer.Install(components, done => { _progress.Value = done; Application.DoEvents(); });
            installer.Logged -= AddLine;
            AddLine(success ? "Installation complete" : "Installation failed");
            wizard.SetButtons(false, true, !success);
        }

        private void AddLine(string text) {
            _log.Items.Add(text);
            // Scrolls so the newest line stays visible.
            _log.TopIndex = _log.Items.Count - 1;
            Application.DoEvents();
        }
    }
}
