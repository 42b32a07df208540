/*
 * Shows the license text from eula.rtf in the package folder in a read-only box, and exposes the
 * accept checkbox as the EulaAccepted installer field. ValidateEula is that field's validator. It
 * passes only when the box is checked; otherwise it shows a message and returns false.
 */
using System.Windows.Forms;
using InstallerCommon;
using System.Dynamic;

namespace SyvaTia
{
    public partial class EULAPane : UserControl
    {
        public EULAPane()
        {
            InitializeComponent();

            // LoadFile runs in the constructor, so a missing or unreadable eula.rtf throws while
            // the pane is being built.
            edit_box.LoadFile(InstallerGlobals.PackagePath + @"\eula.rtf");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [InstallerField(Name = "EulaAccepted", Validator = "ValidateEula")]
        public bool IsAccepted {
            get {
                return accept_box.Checked;
            }
            set {
                accept_box.Checked = value;
            }
        }

        public bool ValidateEula() {
            if (accept_box.Checked) {
                return true;
            }
            MessageBox.Show("You must accept the terms and conditions before installing!", InstallerGlobals.InstallerName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
    }
}
