using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;

namespace InstallerCommon.CommonSteps.ComponentSelection
{
    /// <summary>
    /// Lists the components of the archive (its top-level folders), each ticked by default.
    /// </summary>
    public class ComponentSelectionStep : InstallerStep
    {
        CheckedListBox _list;

        public ComponentSelectionStep() : base("ComponentSelection") {
            _list = new CheckedListBox();
            _list.Name = "components_list";
            _list.Dock = DockStyle.Fill;
            _list.CheckOnClick = true;
            // The archive is read when the step is built, so the archive file must already exist
            // at that point.
            using (ZipFile zip = ZipFile.Read(InstallerGlobals.ArchiveFile)) {
                foreach (ZipEntry entry in zip.Entries) {
                    // Only the part before the first slash names a component. Root-level entries
                    // have no slash (-1), and names starting with '/' give 0, so both are skipped.
                    int slash = entry.FileName.IndexOf('/');
                    // Many entries share a folder, so each name is added only once.
                    if (slash > 0 && !_list.Items.Contains(entry.FileName.Substring(0, slash))) {
                        _list.Items.Add(entry.FileName.Substring(0, slash), true);
                    }
                }
            }
            _target = this;
        }

        [InstallerField(Name = "Components")]
        public string[] Components {
            get { return _list.CheckedItems.Cast<string>().ToArray(); }
        }

        public override void BuildGUI(ref List<Control> controls, out string title, out string description) {
            title = "Select Components";
            description = "Select the components that you would like to install";
            controls.Add(_list);
        }
    }
}
