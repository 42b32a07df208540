/*
 * Page for choosing the installation folder. It fills the box from InstallationLocation, sums the
 * uncompressed sizes of the archive's entries as the space needed, and shows the free space on the
 * chosen drive, refreshing it after Browse. ValidatePanel, the validator of the InstallerLocation
 * field, requires the path to end in a fixed suffix, sit on a drive and have room for the total.
 * Only then does it write the path back to InstallationLocation.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using InstallerCommon;
using System.Dynamic;
using System.IO;
using Ionic.Zip;

namespace SyvaTia.PickLocation
{
    public partial class PickLocationPanel : UserControl
    {
        /// <summary>
        /// Sum of uncompressed entry sizes in bytes. It stays 0 if the archive can't be read, and
        /// then the space check in ValidatePanel always passes.
        /// </summary>
        private long _total_space;

        public PickLocationPanel()
        {
            InitializeComponent();

            location_box.Text = InstallerGlobals.InstallationLocation;
            try {
                using (ZipFile zf = ZipFile.Read(InstallerGlobals.ArchiveFile)) {
                    _total_space = 0;
                    foreach (var entry in zf.Entries) {
                        _total_space += entry.UncompressedSize;
                    }
                    space_req_label.Text = String.Format(new FileSizeFormatProvider(), "{0:fs}", _total_space);
                }
            }
            catch {
                // Any failure reading the archive hides the required-space line instead of
                // stopping the page.
                space_req_label.Visible = false;
                label3.Visible = false;
            }

            SetAvailable();
        }


        private void pick_button_Click(object sender, EventArgs e) {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "Select installation location";
            dialog.SelectedPath = location_box.Text;
            dialog.ShowNewFolderButton = true;
            DialogResult result = dialog.ShowDialog(this);

            if (result != DialogResult.OK) return;

            location_box.Text = dialog.SelectedPath;
            SetAvailable();
        }

        private void SetAvailable() {
            // Free space is for the drive holding the chosen path; for example, D:\Apps checks
            // D:\. A path on no drive (empty, relative or a network share) shows none.
            try {
                DriveInfo drive_info = new DriveInfo(Path.GetPathRoot(location_box.Text));
                space_available_label.Text = String.Format(new FileSizeFormatProvider(), "{0:fs}", drive_info.AvailableFreeSpace);
            }
            catch (ArgumentException) {
                // Only ArgumentException is caught; other errors from DriveInfo, such as a drive
                // that isn't ready, propagate.
                space_available_label.Text = "";
            }
        }

        public bool ValidatePanel() {
            // An empty box fails with no message.
            if (location_box.Text == "") {
                return false;
            }

            string postPath = @"oblazo\12dmodel\11.00";
            // The suffix matches in any letter case, with or without a final backslash.
            if (!location_box.Text.EndsWith(postPath, StringComparison.InvariantCultureIgnoreCase) && !location_box.Text.EndsWith(postPath + @"\", StringComparison.InvariantCultureIgnoreCase))
            {
                DialogResult result = MessageBox.Show("The installation path must end with " + postPath + "!\nWould you like to add this now?", InstallerGlobals.InstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result != DialogResult.Yes) return false;
                // For example, "D:\Apps" becomes "D:\Apps\oblazo\12dmodel\11.00". Returning
                // false makes the user see and confirm the new path before moving on.
                string replace = Path.Combine(location_box.Text, postPath);
                // GetFullPath turns a relative entry into an absolute one based on the current
                // directory.
                location_box.Text = Path.GetFullPath(replace);
                return false;
            }

            DriveInfo drive_info;
            try {
                drive_info = new DriveInfo(Path.GetPathRoot(location_box.Text));
            }
            catch (ArgumentException) {
                MessageBox.Show("The installation path must be a full path on a drive!", InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (drive_info.AvailableFreeSpace < _total_space) {
                MessageBox.Show("There is not enough space available at that location!", InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The global is written only after every check passes, so a failed validation leaves
            // it unchanged.
            InstallerGlobals.InstallationLocation = location_box.Text;
            return true;
        }

        [InstallerField(Name = "InstallerLocation", Validator = "ValidatePanel")]
        public string InstallerLocation {
            // The property reads and writes the text box directly; setting it does not refresh the
            // free space label.
            get {
                return location_box.Text;
            }
            set {
                location_box.Text = value;
            }
        }
    }
}
