/*
 * Wizard step named UserAreaStep that shows the user area pane. It builds the pane once. The step
 * is its own target until BuildGUI docks the pane, adds it to the page and makes the pane the
 * target.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using InstallerCommon;

namespace SyvaTia
{
    class UserAreaStep : InstallerStep
    {
        UserAreaPane _pane;


        public UserAreaStep() : base("UserAreaStep") {
            _pane = new UserAreaPane();
            _target = this;
        }

        public override void BuildGUI(ref System.Collections.Generic.List<Control> controls, out string title, out string description) {
            title = "Select User Area";
            description = "Select the path where your User and User Lib folders will reside";
            _pane.Dock = DockStyle.Fill;
            controls.Add(_pane);
            _target = _pane;
        }
    }

}
