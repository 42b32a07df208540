/*
 * Installs a nodes XML file into a destination nodes file, and lets a user open a nodes file for
 * viewing. Installing either replaces the destination or adds the source's client entries to the
 * end or the start of it. The constructor first reads a version string from the name of the
 * program's folder, then uses it to look up the destination folder in the registry, so _version
 * must be set before GetUserPath runs. The Install handler checks the source and destination and
 * dispatches on the operation box index. It takes a numbered backup through Backup before changing
 * an existing file, and if merging fails and the user agrees, it copies the source over the
 * destination instead. File paths pass between the handlers only through the form's text boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DordaLor
{
    public partial class InstallNodesForm : Form
    {
        /// <summary>
        /// Holds the text of the program folder's name before its first dot, set by
        /// get_oblazo_version. It feeds the title, the registry key, the fallback folder and the
        /// file dialog filters.
        /// </summary>
        string _version;
        public InstallNodesForm(string new_file)
        {
            InitializeComponent();
            // Must run before GetUserPath and the title, because both read _version.
            get_oblazo_version();
            Text = "Install a oblazo Model " + _version + " Nodes File";
            string author_path;
            if (!GetUserPath(out author_path))
            {
                // When no registry entry is found, this falls back to a folder named after the
                // version, for example c:\oblazo\12.00.
                author_path = string.Format(@"c:\oblazo\{0}.00", _version);
            }
            // Index 0 is Replace. The Items order Replace, Append, Prepend is the order
            // instal_button_Click dispatches on.
            op_box.SelectedIndex = 0;
            file_box.Text = new_file;
            manageTextBox.Text = new_file;
            // The default destination is nodes.4d in the user path, for example
            // c:\oblazo\12.00\nodes.4d when the fallback applies.
            existing_file_box.Text = Path.Combine(author_path, "nodes.4d");
            if (new_file == "")
            {
                manageTextBox.Text = Path.Combine(author_path, "nodes.4d");
            }
            // With no existing destination there is nothing to merge into, so the operation choice
            // is hidden and Replace stays selected. The Install handler then copies the source to
            // the destination.
            if (!File.Exists(existing_file_box.Text))
            {
                op_box.Visible = false;
                op_box_label.Visible = false;
            }
        }

        private void get_oblazo_version()
        {
            string location = Assembly.GetEntryAssembly().Location;
            location = Path.GetDirectoryName(location);
            DirectoryInfo parent_directory = new DirectoryInfo(location);
            string parent_directory_name = parent_directory.Name;
            // For a program folder named 12.00, the text before the first dot gives 12. A folder
            // name with no dot gives the fixed value 11.
            int offset = parent_directory_name.IndexOf(".");
            if (offset < 0)
            {
                _version = "11";
            }
            else
            {
                _version = parent_directory_name.Substring(0, offset);
            }
        }

        /// <summary>
        /// Looks in the 32-bit registry view first and tries the 64-bit view only on a 64-bit
        /// system. It returns false when neither view yields a non-empty value.
        /// </summary>
        private bool GetUserPath(out string path)
        {
            path = null;
            Microsoft.Win32.RegistryKey lkm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine,
                Microsoft.Win32.RegistryView.Registry32
            );
            if (GetUserPath(lkm, out path))
            {
                return true;
            }

            // On a 32-bit system there is no separate 64-bit view to try.
            if (!Environment.Is64BitOperatingSystem)
            {
                return false;
            }
            lkm = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine,
                Microsoft.Win32.RegistryView.Registry64
            );
            return GetUserPath(lkm, out path);
        }

        /// <summary>
        /// Reads the UserPath value, read-only, under the App Paths key for oblazo.exe and the
        /// current version. A missing key, a missing value (defaulted to an empty string) or an
        /// empty value all return false. The caller then moves on to the next view or the fixed
        /// folder.
        /// </summary>
        private bool GetUserPath(Microsoft.Win32.RegistryKey lkm, out string path)
        {
            path = null;
            Microsoft.Win32.RegistryKey application_subKey = lkm.OpenSubKey(
                string.Format(
                    @"Software\Microsoft\Windows\CurrentVersion\App Paths\oblazo.exe\{0}",
                    _version
                ),
                false
            );
            if (application_subKey == null)
            {
                return false;
            }
            path = application_subKey.GetValue("UserPath", "").ToString();
            application_subKey.Close();
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the form only after the user answers Yes; any other answer keeps it open.
        /// </summary>
        private void cancel_button_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show(
                this,
                "Are you sure you wish to cancel this nodes installation?",
                "oblazo Nodes Installer",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question
            );
            if (result != DialogResult.Yes)
            {
                return;
            }
            Close();
        }

        /// <summary>
        /// Returns the client elements inside the nodes element of the file's last top-level node,
        /// matched in the td namespace. A file that fails to parse throws here, and the Append and
        /// Prepend branches catch that to offer a replace instead.
        /// </summary>
        private XmlNodeList GetNodes(string file)
        {
            var mod_file = new XmlDocument();
            // With no resolver, external resources that the file refers to, such as a DTD, are not
            // fetched during Load.
            mod_file.XmlResolver = null;
            mod_file.Load(file);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(mod_file.NameTable);
            nsmgr.AddNamespace("td", "http://www.oblazo.com/schema/xml12d-10.0");
            // SelectNodes returns an empty list when nothing matches, so the merge then adds no
            // entries.
            XmlNodeList node_list = mod_file.LastChild.SelectNodes("td:nodes/td:client", nsmgr);
            return node_list;
        }

        /// <summary>
        /// Validates the source, prepares the destination, then branches on op_box.SelectedIndex. A
        /// branch that returns early skips the completion message and leaves the form open.
        /// </summary>
        private void instal_button_Click(object sender, EventArgs e)
        {
            try
            {
                string source = file_box.Text;
                if (!File.Exists(source))
                {
                    MessageBox.Show(
                        this,
                        "The supplied nodes file, " + source + ", does not exist!",
                        "oblazo Nodes Installer",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    return;
                }
                string destination = existing_file_box.Text;
                string destination_folder = Path.GetDirectoryName(destination);
                // The destination folder is created when missing, so the default folder from the
                // constructor need not exist yet.
                if (!Directory.Exists(destination_folder))
                {
                    Directory.CreateDirectory(destination_folder);
                }
                bool old_file_exists = false;
                if (File.Exists(destination))
                {
                    FileAttributes attrs = File.GetAttributes(destination);
                    // Read-only is cleared before the write test, since opening a read-only file
                    // for writing would fail.
                    File.SetAttributes(destination, attrs & ~FileAttributes.ReadOnly);
                    old_file_exists = true;
                    try
                    {
                        // Opening and at once closing a write stream tests that the file can be
                        // written, for instance that it is not locked, before any backup or change
                        // is made. OpenWrite does not truncate, so the content stays intact.
                        using (File.OpenWrite(destination))
                        {
                        }
                    }
                    catch
                    {
                        MessageBox.Show(
                            this,
                            "Unable to open " + destination + " for writing!",
                            "oblazo Nodes Installer",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                        return;
                    }
                }

                string backup_file = "";
                // Replace asks for confirmation only when there is an existing file to lose, backs
                // that file up, then overwrites it with the source.
                if (op_box.SelectedIndex == 0)
                {
                    if (old_file_exists)
                    {
                        var res = MessageBox.Show(
                            this,
                            "Are you sure you wish to replace your existing file?",
                            "oblazo Nodes Installer",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question
                        );
                        if (res != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                    if (old_file_exists)
                    {
                        backup_file = Backup(destination);
                    }
                    File.Copy(source, destination, true);
                }
                else if (op_box.SelectedIndex == 1)
                {
                    // With no destination to merge into, Append becomes a plain copy. It returns
                    // here, so no completion message is shown and the form stays open.
                    if (!File.Exists(destination))
                    {
                        File.Copy(source, destination, true);
                        FileAttributes attrs = File.GetAttributes(destination);
                        File.SetAttributes(destination, attrs & ~FileAttributes.ReadOnly);
                        return;
                    }
                    // append
                    try
                    {
                        var mod_file = new XmlDocument();
                        mod_file.XmlResolver = null;
                        mod_file.Load(destination);
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(mod_file.NameTable);
                        nsmgr.AddNamespace("td", "http://www.oblazo.com/schema/xml12d-10.0");
                        // The source entries are read after the destination has parsed, so either
                        // file failing to load ends up in the catch below.
                        XmlNodeList node_list = GetNodes(source);
                        // source_nodes is the nodes element of the destination document. If it is
                        // missing, the null result makes AppendChild throw, which leads to the
                        // catch.
                        XmlNode source_nodes = mod_file.LastChild.SelectSingleNode(
                            "td:nodes",
                            nsmgr
                        );
                        foreach (XmlNode item in node_list)
                        {
                            // ImportNode with deep set to true copies the element and its children
                            // into the destination document. A node that belongs to another
                            // document cannot be appended directly.
                            var node = mod_file.ImportNode(item, true);
                            source_nodes.AppendChild(node);
                        }
                        // The backup is taken after the merge has succeeded in memory and just
                        // before Save, so a failure while parsing or merging makes no backup.
                        if (old_file_exists)
                        {
                            backup_file = Backup(destination);
                        }
                        mod_file.Save(destination);
                    }
                    catch
                    {
                        // Any failure in the merge, from parsing to saving, leads here. The user
                        // is offered a replace instead, and declining returns without the
                        // completion message.
                        if (old_file_exists)
                        {
                            var res = MessageBox.Show(
                                this,
                                "This file can not be appended to - it may be an old format nodes file. Do you wish to replace it instead?",
                                "oblazo Nodes Installer",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning
                            );
                            if (res != DialogResult.Yes)
                            {
                                return;
                            }
                        }
                        if (old_file_exists)
                        {
                            backup_file = Backup(destination);
                        }
                        // Overwrites the destination with the source, after the backup above.
                        File.Copy(source, destination, true);
                    }
                }
                else if (op_box.SelectedIndex == 2)
                {
                    if (!File.Exists(destination))
                    {
                        File.Copy(source, destination, true);
                        FileAttributes attrs = File.GetAttributes(destination);
                        File.SetAttributes(destination, attrs & ~FileAttributes.ReadOnly);
                        return;
                    }
                    // prepend
                    try
                    {
                        var mod_file = new XmlDocument();
                        mod_file.XmlResolver = null;
                        mod_file.Load(destination);
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(mod_file.NameTable);
                        nsmgr.AddNamespace("td", "http://www.oblazo.com/schema/xml12d-10.0");
                        XmlNodeList node_list = GetNodes(source);
                        XmlNode destination_nodes = mod_file.LastChild.SelectSingleNode("td:nodes", nsmgr);
                        // The existing children are snapshotted and removed (the element keeps its
                        // attributes), so the imported entries can be spliced in ahead of them and
                        // the whole list re-attached in order. For example, existing [a, b] and
                        // new [x, y] become [x, y, a, b].
                        List<XmlNode> nodes = destination_nodes.ChildNodes.OfType<XmlNode>().ToList();
                        // Children are removed by walking the snapshot list rather than the live
                        // ChildNodes list, which would shift as nodes are removed.
                        nodes.ForEach(child => destination_nodes.RemoveChild(child));
                        int index = 0;
                        foreach (XmlNode item in node_list)
                        {
                            var node = mod_file.ImportNode(item, true);
                            // index rises with each import, so the new entries keep their source
                            // order ahead of the old ones; for example, x goes in at 0 and y at 1.
                            nodes.Insert(index++, node);
                        }
                        foreach (var item in nodes)
                        {
                            // Re-appending every entry, new ones first and old ones after,
                            // rebuilds the children in the merged order.
                            destination_nodes.AppendChild(item);
                        }
                        if (old_file_exists)
                        {
                            backup_file = Backup(destination);
                        }
                        mod_file.Save(destination);
                    }
                    catch
                    {
                        if (old_file_exists)
                        {
                            var res = MessageBox.Show(
                                this,
                                "This file can not be prepended to - it may be an old format nodes file. Do you wish to replace it instead?",
                                "oblazo Nodes Installer",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning
                            );
                            if (res != DialogResult.Yes)
                            {
                                return;
                            }
                        }
                        if (old_file_exists)
                        {
                            backup_file = Backup(destination);
                        }
                        File.Copy(source, destination, true);
                    }
                }

                // Read-only is cleared again because File.Copy carries the source file's
                // attributes over to the destination.
                FileAttributes attributes = File.GetAttributes(destination);
                File.SetAttributes(destination, attributes & ~FileAttributes.ReadOnly);
                string message = "Nodes update completed!";
                // backup_file stays empty when no existing file was replaced or merged into, so
                // the backup line is added only when a backup was made.
                if (!string.IsNullOrWhiteSpace(backup_file))
                {
                    message += "\nOld nodes backed up to: " + backup_file;
                }
                MessageBox.Show(
                    this,
                    message,
                    "oblazo Nodes Installer",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
                Close();
            }
            catch (IOException)
            {
                // IOException is caught before the general handler, so locking and sharing
                // failures get the in-use message. Exceptions already caught inside the Append and
                // Prepend branches do not reach here.
                MessageBox.Show(
                    this,
                    "Unable to update target nodes file! Is the file being used by oblazo Model already?",
                    "oblazo Nodes Installer",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "An unexpected error occurred! Error: - " + ex.Message,
                    "oblazo Nodes Installer",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }
        }

        /// <summary>
        /// Copies file to the first free name of the form stem.N.ext, counting N from 1. For
        /// example, nodes.4d goes to nodes.1.4d, or to nodes.2.4d if that already exists. Returns
        /// null when file is missing. A failed copy is thrown on to the caller, so the file is not
        /// overwritten without its backup.
        /// </summary>
        private string Backup(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            string folder = Path.GetDirectoryName(file);
            string file_name = Path.GetFileName(file);
            int index = 1;
            string name = Path.Combine(
                        folder,
                        string.Format(
                            "{0}.{1}{2}",
                            Path.GetFileNameWithoutExtension(file_name),
                            index,
                            Path.GetExtension(file_name)
                        )
                    );
            while (File.Exists(name))
            {
                index += 1;
                name = Path.Combine(
                        folder,
                        string.Format(
                            "{0}.{1}{2}",
                            Path.GetFileNameWithoutExtension(file_name),
                            index,
                            Path.GetExtension(file_name)
                        )
                    );
            }
            File.Copy(file, name);
            return name;
        }

        private void browse_button_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Select a nodes file to install";
            // The filter offers .4d files and version-specific files; with _version 12 the second
            // pattern is *.oblazo12n. CheckFileExists rejects names of files that are not there.
            ofd.Filter = string.Format("All nodes file|*.4d;*.oblazo{0}n|*.4d (Nodes file)|*.4d|*.oblazo{0}n (V{0} nodes file)|*.oblazo{0}n", _version);
            ofd.CheckFileExists = true;
            var res = ofd.ShowDialog(this);
            if (res != DialogResult.OK)
            {
                return;
            }
            else
            {
                file_box.Text = ofd.FileName;
            }
        }

        private void inspect_new_button_Click(object sender, EventArgs e)
        {
            string file = manageTextBox.Text;
            // A blank or missing path is reported before any parse is attempted.
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
            {
                MessageBox.Show(
                    this,
                    "The supplied nodes file, " + file + ", does not exist!",
                    "oblazo Nodes Installer",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }
            try
            {
                // Loading only checks that the file is well-formed XML; the namespace and the
                // nodes element are not checked here.
                XmlDocument new_file = new XmlDocument();
                new_file.XmlResolver = null;
                new_file.Load(file);
            }
            catch
            {
                MessageBox.Show(
                    "The supplied file is not a valid v" + _version + " nodes file!",
                    "oblazo Nodes Installer",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }
            // The viewer receives the path and the version and is shown modally over this form.
            var view_form = new ViewNodesForm(file, _version);
            view_form.StartPosition = FormStartPosition.CenterParent;
            view_form.ShowDialog(this);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Title = "Select a destination file";
            saveFileDialog1.Filter = "*.4d (Nodes file)|*.4d";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;
            // There is no overwrite prompt, because an existing nodes file is an expected target
            // for Append or Prepend. Replace asks its own question before overwriting.
            saveFileDialog1.OverwritePrompt = false;
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            existing_file_box.Text = saveFileDialog1.FileName;
        }

        /// <summary>
        /// Picks the Manage tab's file with the same filter as the Install source browser. Only the
        /// text box changes here, and inspect_new_button_Click reads it later.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Select a nodes file";
            ofd.Filter = string.Format("All nodes file|*.4d;*.oblazo{0}n|*.4d (Nodes file)|*.4d|*.oblazo{0}n (V{0} nodes file)|*.oblazo{0}n", _version);
            ofd.CheckFileExists = true;
            var res = ofd.ShowDialog(this);
            if (res != DialogResult.OK)
            {
                return;
            }
            else
            {
                manageTextBox.Text = ofd.FileName;
            }
        }
    }
}
