/*
 * Tests crash-dump delivery against a loopback listener that accepts one connection and passes it
 * to UploadServer.Program.Handle. That handler saves each received part as a file in a "received"
 * folder and returns text that the tests match. Each test starts with a temp folder holding a
 * small dump and log, and with the per-user settings key deleted; _settings snapshots that key
 * first and restores it in Dispose. SaveProxy plants proxy settings in the registry, and
 * ClosedPort gives a port nobody listens on, which forces a send to fail. Modal dialogs are
 * answered through Dialogs.Answer.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using MiniDumpHandler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DumpDeliveryTests : IDisposable
{
    readonly string _folder = Path.Combine(Path.GetTempPath(), "mdh-" + Guid.NewGuid().ToString("N"));
    readonly string _dump, _log;
    /// <summary>
    /// Field initialisers run before the constructor body, so the snapshot is taken before the key
    /// is deleted on the following lines.
    /// </summary>
    readonly SavedRegistryKey _settings = new SavedRegistryKey(Registry.CurrentUser, @"SOFTWARE\oblazo");

    public DumpDeliveryTests()
    {
        Directory.CreateDirectory(_folder);
        _dump = Path.Combine(_folder, "crash.dmp");
        _log = Path.Combine(_folder, "crash.log");
        // Zero and 0xFF bytes make the byte-for-byte comparison fail if the upload handled the
        // dump as text.
        File.WriteAllBytes(_dump, new byte[] { 0x4D, 0x44, 0, 1, 2, 0xFF });
        File.WriteAllText(_log, "Access violation at 0x1234");
        // Passing false avoids an exception when the key does not exist, as on a first run.
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\oblazo", false);
    }

    public void Dispose()
    {
        _settings.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>Listens on loopback for one request, handled by the upload server stand-in.</summary>
    Task<string> Serve(out int port)
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string received = Directory.CreateDirectory(Path.Combine(_folder, "received")).FullName;
        // The accept runs on a worker thread so the test thread can send meanwhile. Only one
        // connection is accepted per Serve, and Stop in finally frees the port even if Handle
        // throws. Reading Result blocks until the handler has finished.
        return Task.Run(() =>
        {
            try { using (var client = listener.AcceptTcpClient()) return UploadServer.Program.Handle(client.GetStream(), received); }
            finally { listener.Stop(); }
        });
    }

    /// <summary>
    /// The port was free a moment ago and no listener is left on it, so a connection there is
    /// refused unless another process takes it in the meantime.
    /// </summary>
    static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static void SaveProxy(string address, string port, string usesCredentials)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\oblazo\ProxySettings"))
        {
            key.SetValue("Address", address);
            key.SetValue("Port", port);
            // A null argument leaves UsesCredentials unset, to cover settings that lack it.
            if (usesCredentials != null)
                key.SetValue("UsesCredentials", usesCredentials);
        }
    }

    [Fact]
    public void SendByEmail_PostsDumpLogAndFieldsThroughTheProxy_AndSavesIt()
    {
        var request = Serve(out int port);
        // With the listener acting as proxy, the HTTPS post arrives as a CONNECT to host:443
        // followed by the POST, which the prefix check expects.
        var proxy = new ProxyDetails("127.0.0.1", port);

        Assert.True(DumpDelivery.SendByEmail(new Form(), _dump, _log, "11.00.1.2", "V11", proxy));

        var address = new Uri(DumpDelivery.strWebAddress);
        Assert.StartsWith("CONNECT " + address.Host + ":443 HTTP/1.1 -> POST " + address.PathAndQuery + " ", request.Result);
        string received = Path.Combine(_folder, "received");
        Assert.Equal(File.ReadAllBytes(_dump), File.ReadAllBytes(Path.Combine(received, "crash.dmp")));
        Assert.Equal(File.ReadAllText(_log), File.ReadAllText(Path.Combine(received, "crash.log")));
        // Each form field is saved as its own file: T1 holds the address, S1 the subject with the
        // version, M1 a message containing the log text, and N1 the dump's file name.
        Assert.Equal(DumpDelivery.strEmailAddress, File.ReadAllText(Path.Combine(received, "T1.txt")));
        Assert.Equal("Minidump for 11.00.1.2", File.ReadAllText(Path.Combine(received, "S1.txt")));
        Assert.Contains("Access violation at 0x1234", File.ReadAllText(Path.Combine(received, "M1.txt")));
        Assert.Equal("oblazo.dmp", File.ReadAllText(Path.Combine(received, "N1.txt")));
        // A successful send saves the proxy, with UsesCredentials "0" because this ProxyDetails
        // carries no credentials.
        using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo\ProxySettings"))
        {
            Assert.Equal("127.0.0.1", key.GetValue("Address"));
            Assert.Equal("0", key.GetValue("UsesCredentials"));
        }
    }

    [Fact]
    public void LoadProxyDetails_AsksForCredentialsOnlyWhenTheSavedProxyUsesThem()
    {
        // A missing key and the "NOPROXY" address both give null.
        Assert.Null(DumpDelivery.LoadProxyDetails());
        SaveProxy("NOPROXY", "0", null);
        Assert.Null(DumpDelivery.LoadProxyDetails());

        SaveProxy("proxy.local", "3128", "0");
        ProxyDetails plain = null;
        // Empty proves that no credentials dialog opens when the saved value is "0".
        Assert.Empty(Dialogs.Answer(() => plain = DumpDelivery.LoadProxyDetails()));
        Assert.Equal("proxy.local", plain.Address);
        Assert.Equal(3128, plain.Port);
        Assert.False(plain.UseCredentials);

        SaveProxy("proxy.local", "3128", "1");
        ProxyDetails asked = null;
        // The reply checks that neither label is clipped, fills both boxes and presses OK, so the
        // returned details carry the typed values.
        var shown = Dialogs.Answer(() => asked = DumpDelivery.LoadProxyDetails(), form =>
        {
            Assert.IsType<CredentialsForm>(form);
            foreach (Control label in new[] { form.Controls.Find("lblUserName", true)[0], form.Controls.Find("lblPassword", true)[0] })
                Assert.True(label.Width >= label.PreferredSize.Width && label.Height >= label.PreferredSize.Height, label.Text + " is cut");
            form.Controls.Find("txtUserName", true)[0].Text = "alice";
            form.Controls.Find("txtPassword", true)[0].Text = "secret";
            ((Button)form.Controls.Find("butOK", true)[0]).PerformClick();
        });
        Assert.Single(shown);
        Assert.True(asked.UseCredentials);
        Assert.Equal("alice", asked.UserName);
        Assert.Equal("secret", asked.Password);
    }

    [Fact]
    public void ConnectionErrorForm_RetryChecksThePortAndReportsFailureAndSuccess()
    {
        // The saved proxy points at a closed port, so the form opens with the proxy boxes filled
        // and its first retry fails.
        SaveProxy("127.0.0.1", ClosedPort().ToString(), "0");
        using (var form = new ConnectionErrorForm(_dump, _log, "11.00", "V11"))
        {
            form.Show();
            var useProxy = Dialogs.Field<CheckBox>(form, "chkUseProxy");
            var port = Dialogs.Field<TextBox>(form, "txtProxyPort");
            Assert.True(useProxy.Checked);
            Assert.Equal("127.0.0.1", Dialogs.Field<TextBox>(form, "txtProxyAddress").Text);

            Assert.Equal(new[] { "Unable to send data! Please check your connection and try again!" },
                Dialogs.Answer(() => Dialogs.Click(form, "butRetry_Click"), Dialogs.Reply(DialogResult.OK)));
            Assert.False(form.IsDisposed);

            // A port that is not a number is refused with its own message before anything is sent.
            port.Text = "80a";
            Assert.Equal(new[] { "Port must be a number!" },
                Dialogs.Answer(() => Dialogs.Click(form, "butRetry_Click"), Dialogs.Reply(DialogResult.OK)));

            var request = Serve(out int live);
            port.Text = live.ToString();
            // Checking credentials here leads the successful send to save UsesCredentials "1".
            Dialogs.Field<CheckBox>(form, "chkCredentials").Checked = true;
            Dialogs.Field<TextBox>(form, "txtUserName").Text = "bob";
            Assert.Equal(new[] { "The crash data has been sent! Thank you!" },
                Dialogs.Answer(() => Dialogs.Click(form, "butRetry_Click"), Dialogs.Reply(DialogResult.OK)));
            Assert.Contains("8 parts saved", request.Result);
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo\ProxySettings"))
                Assert.Equal("1", key.GetValue("UsesCredentials"));
        }
    }

    [Fact]
    public void ConnectionErrorForm_RetryWithoutProxy_DeletesTheSavedSettingsAndSendsTheSystemWay()
    {
        SaveProxy("127.0.0.1", ClosedPort().ToString(), "0");
        IWebProxy system = WebRequest.DefaultWebProxy;
        var request = Serve(out int port);
        // DefaultWebProxy is process-wide, so it is pointed at the listener to catch the send made
        // without a proxy and is put back in finally.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        try
        {
            using (var form = new ConnectionErrorForm(_dump, _log, "11.00", "V11"))
            {
                form.Show();
                // Sending without a proxy must also delete the saved ProxySettings key.
                Dialogs.Field<CheckBox>(form, "chkUseProxy").Checked = false;
                Assert.Equal(new[] { "The crash data has been sent! Thank you!" },
                    Dialogs.Answer(() => Dialogs.Click(form, "butRetry_Click"), Dialogs.Reply(DialogResult.OK)));
                Application.DoEvents(); // takes the quit that the sent message's Shutdown posts
                Assert.Contains("8 parts saved", request.Result);
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\oblazo\ProxySettings"));
            }
        }
        finally { WebRequest.DefaultWebProxy = system; }
    }

    [Fact]
    public void SendLater_NumbersTheCopiesWhenTheDesktopHasThemAlready()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        // This is the real desktop, so the files the test makes are deleted before and after it;
        // File.Delete does not throw for a missing file.
        Directory.CreateDirectory(desktop);
        string[] made = { "oblazo.dmp", "oblazo_1.dmp", "oblazo_2.dmp", "oblazo_error_2.txt" };
        foreach (string name in made)
            File.Delete(Path.Combine(desktop, name));
        File.WriteAllText(Path.Combine(desktop, "oblazo.dmp"), "older");
        // With the unnumbered name and _1 taken, the copies get suffix 2, and the log copy shares
        // that number as oblazo_error_2.txt.
        File.WriteAllText(Path.Combine(desktop, "oblazo_1.dmp"), "older");
        try
        {
            var shown = Dialogs.Answer(() => DumpDelivery.SendLater(_dump, _log), Dialogs.Reply(DialogResult.OK));

            // The message lists each copied name on a line of its own, between CRLFs.
            Assert.Contains("\r\noblazo_2.dmp\r\noblazo_error_2.txt\r\n", shown[0]);
            Assert.Equal(File.ReadAllBytes(_dump), File.ReadAllBytes(Path.Combine(desktop, "oblazo_2.dmp")));
            Assert.Equal(File.ReadAllText(_log), File.ReadAllText(Path.Combine(desktop, "oblazo_error_2.txt")));
        }
        finally
        {
            foreach (string name in made)
                File.Delete(Path.Combine(desktop, name));
        }
    }

    [Fact]
    public void DoNotSend_ClosesTheProgram()
    {
        var form = new ConnectionErrorForm(_dump, _log, "11.00", "V11");
        form.Show();
        Dialogs.Click(form, "butDoNotSend_Click");
        // DoEvents runs the pending messages so the close takes effect before Visible is checked.
        Application.DoEvents();
        Assert.False(form.Visible);
    }
}
