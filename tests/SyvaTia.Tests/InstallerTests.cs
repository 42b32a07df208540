/*
 * Runs the installer wizard and its panels against a temp folder, while SavedRegistryKey snapshots
 * the App Paths entry and the two file-type keys and restores them in Dispose. The constructor
 * copies the built helper executables next to the test assembly and writes a zip whose three
 * top-level folders, one named $UserPath, appear as components. Wizard starts an installer through
 * InstallerManager.Instance and shows its form, and Next presses the wizard's next button. Tests
 * also read and set InstallerGlobals, which is process-wide, and the assembly attribute runs them
 * one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using InstallerCommon;
using InstallerCommon.CommonSteps.ComponentSelection;
using Ionic.Zip;
using Microsoft.Win32;
using SyvaTia;
using SyvaTia.PickLocation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InstallerTests : IDisposable
{
    /// <summary>
    /// The loaded test assembly's folder is where the helper executables and SyvaTia.zip are
    /// placed.
    /// </summary>
    static readonly string Package = Path.GetDirectoryName(typeof(Installer).Assembly.Location);
    /// <summary>
    /// Walks five levels up from the test output to the setup project's build folder, so it depends
    /// on that folder layout.
    /// </summary>
    static readonly string Built = Path.GetFullPath(Path.Combine(Package, "../../../../../003_SyvaTia/bin/Debug/net48"));
    readonly string _folder = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));
    readonly string _location, _user;
    readonly SavedRegistryKey[] _keys =
    {
        new SavedRegistryKey(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\App Paths\oblazo.exe"),
        new SavedRegistryKey(Registry.ClassesRoot, ".oblazo11n"),
        new SavedRegistryKey(Registry.ClassesRoot, "oblazo11n"),
    };

    public InstallerTests()
    {
        // Ends with the product subpath that the location panel insists on, so this location
        // passes its check.
        _location = _folder + @"\oblazo\12dmodel\11.00";
        _user = Path.Combine(_folder, "user");
        Directory.CreateDirectory(_folder);
        // Every helper executable except the setup program itself is copied, overwriting the
        // copies from earlier tests.
        foreach (string file in Directory.GetFiles(Built, "*.exe").Where(f => !f.EndsWith("SyvaTia.exe")))
            File.Copy(file, Path.Combine(Package, Path.GetFileName(file)), true);
        using (var zip = new ZipFile())
        {
            // Each entry's first path segment becomes a component; $UserPath is later replaced by
            // the chosen user area, as the x.txt check shows.
            zip.AddEntry("nt.x64/oblazo.exe", "program");
            zip.AddEntry("$UserPath/lib/x.txt", "user library");
            zip.AddEntry("docs/readme.txt", "readme");
            zip.Save(Path.Combine(Package, "SyvaTia.zip"));
        }
    }

    public void Dispose()
    {
        Directory.Delete(_folder.Replace('\\', '/'), true);
        foreach (var key in _keys)
            key.Dispose();
    }

    static InstallerForm Wizard(Installer installer)
    {
        // An empty argument array starts the wizard with no command-line switches.
        var wizard = InstallerManager.Instance.Start(installer, new string[0]);
        wizard.Show();
        return wizard;
    }

    /// <summary>
    /// Searches all descendants and takes the first match; a missing name throws instead of
    /// returning null.
    /// </summary>
    static Control Find(Control parent, string name) => parent.Controls.Find(name, true)[0];

    static void Next(InstallerForm wizard) => ((Button)Find(wizard, "next_button")).PerformClick();

    [Fact]
    public void Wizard_RunsEveryStepInOrder_AndInstalls()
    {
        var installer = new Installer();
        var wizard = Wizard(installer);
        Assert.Equal(new[] { "EULAStep", "ComponentSelection", "PickLocation", "UserAreaStep", "InstallStep" }, installer.Steps.Select(s => s.Name));
        Assert.Contains("This software is licensed", ((RichTextBox)Find(wizard, "edit_box")).Text);

        // Next without accepting the licence shows one message and stays on the first step.
        var shown = Dialogs.Answer(() => Next(wizard), Dialogs.Reply(DialogResult.OK));
        Assert.Equal(new[] { "You must accept the terms and conditions before installing!" }, shown);
        Assert.Equal("EULAStep", wizard.CurrentStep.Name);
        ((CheckBox)Find(wizard, "accept_box")).Checked = true;
        Next(wizard);
        // Accepting stores EulaAccepted as a custom variable.
        Assert.Equal(true, InstallerGlobals.CustomVariables.GetVariable("EulaAccepted"));

        var components = (CheckedListBox)Find(wizard, "components_list");
        // All three components start checked; unchecking index 2 leaves docs out, which the docs
        // check confirms later.
        Assert.Equal(new[] { "nt.x64", "$UserPath", "docs" }, components.CheckedItems.Cast<string>());
        components.SetItemChecked(2, false);
        Next(wizard);

        Find(wizard, "location_box").Text = _location;
        Next(wizard);
        Find(wizard, "workspace_box").Text = _user;
        Next(wizard);

        // The install runs within the last Next click, so its log and its files can be checked
        // right after it.
        Assert.Equal("InstallStep", wizard.CurrentStep.Name);
        var log = ((ListBox)Find(wizard, "log_list")).Items.Cast<string>().ToList();
        Assert.Equal("Installation complete", log.Last());
        string exe = Path.Combine(_location, "nt.x64", "oblazo.exe");
        Assert.Equal("program", File.ReadAllText(exe));
        Assert.Equal("user library", File.ReadAllText(Path.Combine(_user, "lib", "x.txt")));
        Assert.False(Directory.Exists(Path.Combine(_location, "docs")));
        Assert.True(File.Exists(Path.Combine(_location, "SyvaTia.exe")));

        // Both libraries must appear in regasm.log under the runtime directory, each with the full
        // path it was installed to.
        string regasm = File.ReadAllText(Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "regasm.log"));
        Assert.Contains("regasm.exe " + Path.Combine(_location, "nt.x64", "gpslibrary11.dll"), regasm);
        Assert.Contains("regasm.exe " + Path.Combine(_location, "nt.x64", "serialportlibrary11.dll"), regasm);
        Assert.Contains("vcredist_x86.exe /install /quiet /norestart", File.ReadAllText(Path.Combine(Package, "vcredist_x86.log")));
        Assert.Contains("vcredist_2005_sp1_x86.exe /Q", File.ReadAllText(Path.Combine(Package, "vcredist_2005_sp1_x86.log")));
        using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\oblazo.exe\11"))
        {
            Assert.Equal(_user, key.GetValue("UserPath"));
            Assert.Equal(exe, key.GetValue("ExePath"));
        }
        // The nodes utility goes under Program Files (x86), and the .oblazo11n type opens files
        // with it, passing the file as "%1".
        string nodes = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "oblazo", "Nodes", "11.00", "oblazoNodesUtility.exe");
        Assert.True(File.Exists(nodes));
        Assert.Equal("oblazo11n", Registry.ClassesRoot.OpenSubKey(".oblazo11n").GetValue(""));
        Assert.Equal("\"" + nodes + "\" \"%1\"", Registry.ClassesRoot.OpenSubKey(@"oblazo11n\shell\open\command").GetValue(""));

        // Next on the finished install step closes the wizard.
        Next(wizard);
        Assert.True(wizard.IsDisposed);

        // Runs the installed setup program in a separate process with /uninstall /silent, which
        // must empty the location without asking.
        var uninstall = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(_location, "SyvaTia.exe") + "\" /uninstall /silent") { UseShellExecute = false });
        uninstall.WaitForExit();
        Assert.Empty(Directory.GetFileSystemEntries(_location.Replace('\\', '/')));
    }

    [Fact]
    public void Location_MustEndWithTheProductFolder_BeOnADrive_AndHaveTheSpace()
    {
        InstallerManager.Instance.Start(new Installer(), new string[0]).Dispose();
        var panel = new PickLocationPanel();
        panel.InstallerLocation = _folder;
        // For a folder that lacks the product subpath, the panel asks; No keeps the path, while
        // Yes appends the subpath. Both return false, so the user sees the new path before going
        // on.
        Dialogs.Answer(() => Assert.False(panel.ValidatePanel()), Dialogs.Reply(DialogResult.No));
        Assert.Equal(_folder, panel.InstallerLocation);
        Dialogs.Answer(() => Assert.False(panel.ValidatePanel()), Dialogs.Reply(DialogResult.Yes));
        Assert.Equal(Path.GetFullPath(Path.Combine(_folder, @"oblazo\12dmodel\11.00")), panel.InstallerLocation);

        panel.InstallerLocation = _location;
        // Setting _total_space to long.MaxValue makes the required space never fit, which triggers
        // the space message.
        typeof(PickLocationPanel).GetField("_total_space", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, long.MaxValue);
        var shown = Dialogs.Answer(() => Assert.False(panel.ValidatePanel()), Dialogs.Reply(DialogResult.OK));
        Assert.Equal(new[] { "There is not enough space available at that location!" }, shown);

        InstallerGlobals.InstallationLocation = "relative";
        panel = new PickLocationPanel();
        // A relative path is refused even though it ends with the product subpath.
        panel.InstallerLocation = @"relative\oblazo\12dmodel\11.00";
        shown = Dialogs.Answer(() => Assert.False(panel.ValidatePanel()), Dialogs.Reply(DialogResult.OK));
        Assert.Equal(new[] { "The installation path must be a full path on a drive!" }, shown);
    }

    [Fact]
    public void UserArea_RefusesAnEmptyPathOrOneItCannotCreate_AndCreatesTheFolder()
    {
        new Installer();
        var pane = new UserAreaPane();
        pane.UserArea = "";
        Assert.Equal(new[] { "Please define your user area" }, Dialogs.Answer(() => Assert.False(pane.ValidateTarget()), Dialogs.Reply(DialogResult.OK)));
        // A file standing where a folder should be makes the user area impossible to create, and
        // the error text begins with a fixed prefix.
        File.WriteAllText(Path.Combine(_folder, "file"), "");
        pane.UserArea = Path.Combine(_folder, "file", "user");
        var shown = Dialogs.Answer(() => Assert.False(pane.ValidateTarget()), Dialogs.Reply(DialogResult.OK));
        Assert.StartsWith("Unable to create user area! Error :- ", Assert.Single(shown));
        pane.UserArea = _user;
        Assert.True(pane.ValidateTarget());
        Assert.True(Directory.Exists(_user));
    }

    [Fact]
    public void Uninstall_AsksFirstUnlessSilent()
    {
        var installer = new Installer();
        InstallerManager.Instance.Start(installer, new string[0]).Dispose();
        // No returns false and keeps every file; Yes empties the folder but leaves the folder
        // itself in place.
        InstallerGlobals.InstallationLocation = _folder;
        File.WriteAllText(Path.Combine(_folder, "kept.txt"), "");
        Dialogs.Answer(() => Assert.False(installer.Uninstall()), Dialogs.Reply(DialogResult.No));
        Assert.True(File.Exists(Path.Combine(_folder, "kept.txt")));
        Dialogs.Answer(() => Assert.True(installer.Uninstall()), Dialogs.Reply(DialogResult.Yes));
        Assert.Empty(Directory.GetFileSystemEntries(_folder));
    }

    [Fact]
    public void ReplaceVariables_ReplacesEachDollarName()
    {
        var installer = new Installer();
        InstallerGlobals.CustomVariables.SetVariable("UserPath", "/home/u/11.00");
        InstallerGlobals.CustomVariables.SetVariable("$Exe", "nt.x64");
        // Trace: $UserPath becomes /home/u/11.00 and $Exe becomes nt.x64, while the bare
        // "UserPath" with no dollar is left as it is. One variable was stored without the $ and
        // one with it, and both are replaced.
        Assert.Equal("/home/u/11.00/lib/nt.x64/UserPath", installer.ReplaceVariables("$UserPath/lib/$Exe/UserPath"));
    }
}
