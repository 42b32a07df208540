using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace InstallerCommon
{
    /// <summary>
    /// The wizard: one page per registered step, with Back, Next and Cancel.
    /// </summary>
    public class InstallerForm : Form
    {
        private SimpleInstaller _installer;
        /// <summary>
        /// -1 until the constructor shows the first page.
        /// </summary>
        private int _index = -1;
        private Label title_label;
        private Label description_label;
        private Panel content_panel;
        private Button back_button;
        private Button next_button;
        private Button cancel_button;

        public InstallerForm(SimpleInstaller installer) {
            _installer = installer;
            Panel header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White };
            title_label = new Label { Location = new Point(12, 10), AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
            description_label = new Label { Location = new Point(24, 30), Size = new Size(540, 30) };
            header.Controls.Add(title_label);
            header.Controls.Add(description_label);
            content_panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
            Panel footer = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            back_button = new Button { Name = "back_button", Text = "< Back", Location = new Point(330, 10) };
            next_button = new Button { Name = "next_button", Text = "Next >", Location = new Point(410, 10) };
            cancel_button = new Button { Name = "cancel_button", Text = "Cancel", Location = new Point(500, 10) };
            // Back does not call Commit, so the values of the page being left are not stored. Back
            // is only enabled past the first page, so the index never goes below 0.
            back_button.Click += (sender, e) => ShowStep(_index - 1);
            next_button.Click += next_button_Click;
            cancel_button.Click += (sender, e) => Close();
            footer.Controls.AddRange(new Control[] { back_button, next_button, cancel_button });
            // Added before the header and footer so it is docked last and takes only the space
            // they leave.
            Controls.Add(content_panel);
            Controls.Add(header);
            Controls.Add(footer);
            ClientSize = new Size(590, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = InstallerGlobals.InstallerName;
            // Steps must hold at least one step; with none, CurrentStep reads index 0 out of
            // range.
            ShowStep(0);
        }

        public InstallerStep CurrentStep {
            get { return _installer.Steps[_index]; }
        }

        /// <summary>
        /// Builds the page of the step at index and shows it.
        /// </summary>
        private void ShowStep(int index) {
            _index = index;
            List<Control> controls = new List<Control>();
            string title, description;
            CurrentStep.BuildGUI(ref controls, out title, out description);
            content_panel.Controls.Clear();
            content_panel.Controls.AddRange(controls.ToArray());
            title_label.Text = title;
            description_label.Text = description;
            // Runs before Shown, so a step's Shown can still disable buttons.
            SetButtons(index > 0, true, true);
            // With a single step, the first page is also the last and shows Finish.
            next_button.Text = index == _installer.Steps.Count - 1 ? "Finish" : "Next >";
            CurrentStep.Shown(this);
        }

        public void SetButtons(bool back, bool next, bool cancel) {
            back_button.Enabled = back;
            next_button.Enabled = next;
            cancel_button.Enabled = cancel;
        }

        /// <summary>
        /// Stays on the page while one of its fields does not validate; else moves on, or closes
        /// the wizard after the last page.
        /// </summary>
        private void next_button_Click(object sender, EventArgs e) {
            if (!CurrentStep.Commit()) return;
            if (_index == _installer.Steps.Count - 1) {
                Close();
                return;
            }
            ShowStep(_index + 1);
        }
    }
}
