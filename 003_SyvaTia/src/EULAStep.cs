/*
 * Wraps the license pane as the installer step named EULAStep. The pane is built once in the
 * constructor and handed to the page in BuildGUI.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using InstallerCommon;

namespace SyvaTia
{
    class EULAStep : InstallerStep
    {
        EULAPane _pane;

        public EULAStep() : base("EULAStep") {
            _pane = new EULAPane();
            _target = this;
        }

        public override void BuildGUI(ref System.Collections.Generic.List<Control> controls, out string title, out string description) {
            title = "oblazo Model End User License Acceptance";
            description = "Please read the terms and conditions of use for oblazo Model. Installing this product is considered acceptance of this license.";
            _pane.Dock = DockStyle.Fill;
            // _target moves from the step to the pane here, so from the first BuildGUI on the base
            // class holds the pane.
            _target = _pane;
            controls.Add(_pane);
        }
    }
}
