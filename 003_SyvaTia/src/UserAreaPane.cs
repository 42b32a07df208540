using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using InstallerCommon;
using System.Dynamic;
using System.IO;

namespace SyvaTia
{
    public partial class UserAreaPane : UserControl
    {
        public UserAreaPane()
        {
            InitializeComponent();

            // Prefills from the UserPath variable, whose default the Installer constructor sets.
            workspace_box.Text = InstallerGlobals.CustomVariables.GetVariable("UserPath").ToString();
        }

        private void browse_button_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "Select a target folder";
            dialog.ShowNewFolderButton = true;

            DialogResult result = dialog.ShowDialog(this);
            if (result != DialogResult.OK) return;

            workspace_box.Text = dialog.SelectedPath;
        }

        /// <summary>
        /// Rejects an empty path, one holding characters from Path.GetInvalidPathChars, or one whose
        /// folder can't be created. Any other text is accepted as a folder path.
        /// </summary>
        public bool ValidateTarget()
        {
            string work_area = workspace_box.Text;

            if (work_area == "") {
                MessageBox.Show(this, "Please define your user area", InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            char[] invalidChars = Path.GetInvalidPathChars();
            foreach (char check in invalidChars) {
                if (work_area.Contains(check)) {
                    MessageBox.Show(this, "This path contains invalid characters!", InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // Passing validation creates the folder straight away, before any file is copied, so
            // backing out later leaves it on disk. A folder that can't be created fails it.
            if (!Directory.Exists(work_area)) {
                try {
                    Directory.CreateDirectory(work_area);
                }
                catch (Exception ex) {
                    MessageBox.Show(this, "Unable to create user area! Error :- " + ex.Message, InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        [InstallerField(Name = "UserPath", Validator = "ValidateTarget")]
        public string UserArea {
            get {
                return workspace_box.Text;
            }
            set {
                workspace_box.Text = value;
            }
        }
    }
}
