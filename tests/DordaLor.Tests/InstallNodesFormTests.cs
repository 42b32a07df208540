/*
 * Drives the nodes-installation form through its private click handlers inside a temp folder of
 * its own, answering its message boxes with Dialogs.Answer and checking the entry names read back
 * from the source, destination and numbered backup files. The constructor writes a source holding
 * entries x and y. ExistingDestination plants a read-only destination in a "user" subfolder when a
 * test needs one. Form puts the destination path and the operation index on the form before
 * showing it. The assembly attribute makes these tests run one at a time, since they share the
 * registry and the open-forms list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DordaLor;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InstallNodesFormTests : IDisposable
{
    /// <summary>
    /// The defaults test deletes and recreates this key under the local-machine hive, and
    /// SavedRegistryKey puts it back as it was afterwards.
    /// </summary>
    const string AppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\oblazo.exe";
    /// <summary>
    /// A fresh GUID per test instance keeps each test's files apart, and Dispose removes the whole
    /// tree.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), "nodes-" + Guid.NewGuid().ToString("N"));
    readonly string _source, _destination;

    public InstallNodesFormTests()
    {
        Directory.CreateDirectory(_folder);
        _source = Path.Combine(_folder, "new.oblazo11n");
        // The "user" folder is not created here, so one test can check that installing into a
        // folder that does not exist yet still writes the file.
        _destination = Path.Combine(_folder, "user", "nodes.4d");
        File.WriteAllText(_source, Nodes("x", "y"));
    }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Builds a minimal nodes file: Nodes("a", "b") gives one td:nodes element holding two
    /// td:client elements whose td:name texts are a and b.
    /// </summary>
    static string Nodes(params string[] names) =>
        "<?xml version=\"1.0\"?><td:xml12d xmlns:td=\"http://www.oblazo.com/schema/xml12d-10.0\"><td:nodes>" +
        string.Concat(names.Select(n => "<td:client><td:name>" + n + "</td:name></td:client>")) +
        "</td:nodes></td:xml12d>";

    static string[] Names(string file)
    {
        var document = new XmlDocument();
        document.Load(file);
        // GetElementsByTagName matches the qualified name as written, so this relies on the "td"
        // prefix, and it yields names in document order, which the append and prepend checks
        // depend on.
        return document.GetElementsByTagName("td:name").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
    }

    /// <summary>
    /// By the assertions, operation 0 replaces, 1 appends and 2 prepends; the destination box is
    /// overwritten so that the constructor's default path is not used.
    /// </summary>
    InstallNodesForm Form(int operation)
    {
        var form = new InstallNodesForm(_source);
        Dialogs.Field<TextBox>(form, "existing_file_box").Text = _destination;
        Dialogs.Field<ComboBox>(form, "op_box").SelectedIndex = operation;
        form.Show();
        return form;
    }

    void ExistingDestination(string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_destination));
        File.WriteAllText(_destination, content);
        // The read-only flag lets the replace test check that the form clears it when it writes
        // the new file.
        File.SetAttributes(_destination, FileAttributes.ReadOnly);
    }

    [Fact]
    public void Replace_AsksThenBacksUpUnderTheFirstFreeNumber()
    {
        ExistingDestination(Nodes("a"));
        // With nodes.1.4d taken, the first free backup number is 2, so the old file is expected at
        // nodes.2.4d.
        File.WriteAllText(Path.Combine(_folder, "user", "nodes.1.4d"), "older backup");
        var form = Form(0);

        // Yes answers the replace confirmation and OK dismisses the completion message; shown
        // holds both texts in that order.
        var shown = Dialogs.Answer(() => Dialogs.Click(form, "instal_button_Click"),
            Dialogs.Reply(DialogResult.Yes), Dialogs.Reply(DialogResult.OK));

        string backup = Path.Combine(_folder, "user", "nodes.2.4d");
        Assert.Equal("Are you sure you wish to replace your existing file?", shown[0]);
        Assert.Equal("Nodes update completed!\nOld nodes backed up to: " + backup, shown[1]);
        Assert.Equal(new[] { "a" }, Names(backup));
        Assert.Equal(new[] { "x", "y" }, Names(_destination));
        Assert.False(File.GetAttributes(_destination).HasFlag(FileAttributes.ReadOnly));
        // A successful install closes and disposes the form.
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void Replace_AnsweredNoOrWhenTheBackupFails_LeavesTheFile()
    {
        ExistingDestination(Nodes("a"));
        var form = Form(0);
        // Answering No must leave the destination unchanged and must create no backup.
        Dialogs.Answer(() => Dialogs.Click(form, "instal_button_Click"), Dialogs.Reply(DialogResult.No));
        Assert.Equal(new[] { "a" }, Names(_destination));
        Assert.False(File.Exists(Path.Combine(_folder, "user", "nodes.1.4d")));

        // A name as long as a file's may be: the backup's name (".1" more) can't be made
        string longest = Path.Combine(_folder, "user", new string('n', 252) + ".4d");
        // The copy's name already fills the allowed length, so adding ".1" for the backup pushes
        // it past the limit and the backup step fails.
        File.Copy(_destination, longest);
        Dialogs.Field<TextBox>(form, "existing_file_box").Text = longest;
        var shown = Dialogs.Answer(() => Dialogs.Click(form, "instal_button_Click"),
            Dialogs.Reply(DialogResult.Yes), Dialogs.Reply(DialogResult.OK));
        // The failure text is the second dialog, after the Yes to the confirmation.
        Assert.Equal("Unable to update target nodes file! Is the file being used by oblazo Model already?", shown[1]);
        Assert.Equal(new[] { "a" }, Names(longest));
        // On failure the form stays open, so the user can try again.
        Assert.False(form.IsDisposed);
    }

    [Fact]
    public void AppendAndPrepend_MergeTheEntriesInOrder_AfterABackup()
    {
        ExistingDestination(Nodes("a", "b"));
        // Only an OK is supplied; Answer would cancel any further dialog that the append opened.
        Dialogs.Answer(() => Dialogs.Click(Form(1), "instal_button_Click"), Dialogs.Reply(DialogResult.OK));
        Assert.Equal(new[] { "a", "b", "x", "y" }, Names(_destination));
        Assert.Equal(new[] { "a", "b" }, Names(Path.Combine(_folder, "user", "nodes.1.4d")));

        // The second run finds the nodes.1.4d left by the first run, so its backup goes to
        // nodes.2.4d.
        File.WriteAllText(_destination, Nodes("a", "b"));
        Dialogs.Answer(() => Dialogs.Click(Form(2), "instal_button_Click"), Dialogs.Reply(DialogResult.OK));
        Assert.Equal(new[] { "x", "y", "a", "b" }, Names(_destination));
        Assert.True(File.Exists(Path.Combine(_folder, "user", "nodes.2.4d")));
    }

    [Fact]
    public void Append_ToADestinationThatIsNotXml_OffersReplace()
    {
        // Text that is not XML cannot be merged, so the form offers a replace instead; the backup
        // keeps the old text as it was.
        ExistingDestination("old format nodes");
        var shown = Dialogs.Answer(() => Dialogs.Click(Form(1), "instal_button_Click"),
            Dialogs.Reply(DialogResult.Yes), Dialogs.Reply(DialogResult.OK));
        Assert.StartsWith("This file can not be appended to", shown[0]);
        Assert.Equal(new[] { "x", "y" }, Names(_destination));
        Assert.Equal("old format nodes", File.ReadAllText(Path.Combine(_folder, "user", "nodes.1.4d")));
    }

    [Fact]
    public void Install_RefusesAMissingSource_AndCopiesToAMissingDestination()
    {
        var form = Form(2);
        // A missing source must be refused with a single message, and no destination file may
        // appear.
        Dialogs.Field<TextBox>(form, "file_box").Text = Path.Combine(_folder, "missing.4d");
        var shown = Dialogs.Answer(() => Dialogs.Click(form, "instal_button_Click"), Dialogs.Reply(DialogResult.OK));
        Assert.Equal(new[] { "The supplied nodes file, " + Path.Combine(_folder, "missing.4d") + ", does not exist!" }, shown);
        Assert.False(File.Exists(_destination));

        Dialogs.Field<TextBox>(form, "file_box").Text = _source;
        // When the destination does not exist, the install shows no dialog at all and leaves the
        // form open.
        Assert.Empty(Dialogs.Answer(() => Dialogs.Click(form, "instal_button_Click")));
        Assert.Equal(new[] { "x", "y" }, Names(_destination));
        Assert.False(form.IsDisposed);
    }

    [Fact]
    public void Inspect_RefusesMissingAndNonXmlFiles_AndShowsTheEntries()
    {
        var form = Form(0);
        // manageTextBox names the file that the inspect button examines, which is separate from
        // the source and destination boxes.
        var manage = Dialogs.Field<TextBox>(form, "manageTextBox");
        manage.Text = Path.Combine(_folder, "missing.4d");
        // Single also proves that exactly one dialog was shown.
        Assert.EndsWith("missing.4d, does not exist!", Dialogs.Answer(() => Dialogs.Click(form, "inspect_new_button_Click"), Dialogs.Reply(DialogResult.OK)).Single());

        manage.Text = Path.Combine(_folder, "plain.4d");
        File.WriteAllText(manage.Text, "not xml");
        Assert.Equal(new[] { "The supplied file is not a valid v11 nodes file!" },
            Dialogs.Answer(() => Dialogs.Click(form, "inspect_new_button_Click"), Dialogs.Reply(DialogResult.OK)));

        manage.Text = _source;
        string[] entries = null;
        // The reply here reads the viewer's tree: each top-level node is one client entry and its
        // first child holds the name line. Clicking close_button ends the modal loop, so the click
        // returns.
        Dialogs.Answer(() => Dialogs.Click(form, "inspect_new_button_Click"), view =>
        {
            Assert.IsType<ViewNodesForm>(view);
            var tree = (TreeView)view.Controls.Find("nodes_tree", true)[0];
            entries = tree.Nodes.Cast<TreeNode>().Select(n => n.Text + "=" + n.Nodes[0].Text).ToArray();
            ((Button)view.Controls.Find("close_button", true)[0]).PerformClick();
        });
        Assert.Equal(new[] { "client 1=name: x", "client 2=name: y" }, entries);
    }

    /// <summary>Types a path into Mono's file dialog and presses its Open or Save button.</summary>
    static Action<Form> Pick(string path) => dialog =>
    {
        // Flattens the dialog's controls one level deep, taking each control and its direct
        // children.
        var all = dialog.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).ToList();
        all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        all.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
    };

    [Fact]
    public void Browse_PicksTheSourceTheDestinationAndTheFileToManage()
    {
        var form = Form(0);
        string other = Path.Combine(_folder, "other.4d");
        File.WriteAllText(other, Nodes("z"));
        // By the assertions, the three browse handlers fill file_box, existing_file_box and
        // manageTextBox in that order.
        Dialogs.Answer(() => Dialogs.Click(form, "browse_button_Click"), Pick(other));
        Dialogs.Answer(() => Dialogs.Click(form, "button2_Click"), Pick(Path.Combine(_folder, "picked.4d")));
        Dialogs.Answer(() => Dialogs.Click(form, "button1_Click"), Pick(other));
        Assert.Equal(other, Dialogs.Field<TextBox>(form, "file_box").Text);
        Assert.Equal(Path.Combine(_folder, "picked.4d"), Dialogs.Field<TextBox>(form, "existing_file_box").Text);
        Assert.Equal(other, Dialogs.Field<TextBox>(form, "manageTextBox").Text);
    }

    [Fact]
    public void Cancel_AsksFirst()
    {
        var form = Form(0);
        // No keeps the form open; only Yes disposes it.
        Dialogs.Answer(() => Dialogs.Click(form, "cancel_button_Click"), Dialogs.Reply(DialogResult.No));
        Assert.False(form.IsDisposed);
        var shown = Dialogs.Answer(() => Dialogs.Click(form, "cancel_button_Click"), Dialogs.Reply(DialogResult.Yes));
        Assert.Equal(new[] { "Are you sure you wish to cancel this nodes installation?" }, shown);
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void Defaults_ComeFromTheVersionAndTheAppPathsUserPath()
    {
        string user = Path.Combine(_folder, "user");
        using (new SavedRegistryKey(Registry.LocalMachine, AppPaths))
        {
            // With no App Paths key, the constructor falls back to the fixed c:\ path, and an
            // empty source makes manageTextBox show the destination.
            Registry.LocalMachine.DeleteSubKeyTree(AppPaths, false);
            using (var form = new InstallNodesForm(""))
            {
                Assert.Equal("Install a oblazo Model 11 Nodes File", form.Text);
                Assert.Equal(Path.Combine(@"c:\oblazo\11.00", "nodes.4d"), Dialogs.Field<TextBox>(form, "existing_file_box").Text);
                Assert.Equal(Path.Combine(@"c:\oblazo\11.00", "nodes.4d"), Dialogs.Field<TextBox>(form, "manageTextBox").Text);
            }
            // The UserPath value under the "11" subkey becomes the destination folder, and a
            // non-empty source goes into manageTextBox.
            Registry.LocalMachine.CreateSubKey(AppPaths + @"\11").SetValue("UserPath", user);
            using (var form = new InstallNodesForm(_source))
            {
                form.Show();
                Assert.Equal(Path.Combine(user, "nodes.4d"), Dialogs.Field<TextBox>(form, "existing_file_box").Text);
                Assert.Equal(_source, Dialogs.Field<TextBox>(form, "manageTextBox").Text);
                // op_box stays hidden while the destination does not exist, and shows once
                // ExistingDestination has written it.
                Assert.False(Dialogs.Field<ComboBox>(form, "op_box").Visible);
            }
            ExistingDestination(Nodes("a"));
            using (var form = new InstallNodesForm(_source))
            {
                form.Show();
                Assert.True(Dialogs.Field<ComboBox>(form, "op_box").Visible);
            }
        }
    }
}
