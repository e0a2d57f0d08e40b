using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The stand-in server on 18080 and JalnoVan started as Program starts it, once for all tests.</summary>
public class App : IDisposable
{
    /// <summary>
    /// Port 18080 matches Push, PostPush and the domains the tests send. With no file given, the
    /// server reads data.json beside the test binaries.
    /// </summary>
    public readonly StandInServer Server = new StandInServer(18080);
    public const string Push = "ws://127.0.0.1:18080/push";
    private readonly Thread ui;

    public App()
    {
        Server.Start();
        ui = new Thread(() => JalnoVan.Program.Main()) { IsBackground = true };
        // Windows Forms needs an STA thread. The thread is a background one, so it cannot keep the
        // process alive.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // Waits up to the default 20 s for JalnoVan's service port.
        Assert.True(Until(() => new JalnoVan.PortHelper().portInUse(16660, JalnoVan.PortType.TCP)), "JalnoVan did not start");
    }

    /// <summary>Ends as Application.Restart ends the old instance: JalnoVan must let Application.Exit close it.</summary>
    public void Dispose()
    {
        Server.Stop();
        // Application.Exit is run on the UI thread through the first open form, so at least one
        // form must still be open.
        System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(System.Windows.Forms.Application.Exit));
        Assert.True(ui.Join(10000), "JalnoVan did not exit");
    }

    public static bool Until(Func<bool> done, int seconds = 20)
    {
        // Checks at once, then every 200 ms. With the default 20 s that is about 100 checks before
        // it gives up and returns false.
        for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
        {
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    public static string PostPush(string body)
    {
        using (var client = new System.Net.WebClient { Encoding = Encoding.UTF8 })
        {
            return client.UploadString("http://127.0.0.1:18080/push", body);
        }
    }

    /// <summary>The newest PDF that cups-pdf wrote after <paramref name="since"/> with this text, or null.</summary>
    public static string PrintedText(DateTime since, string text)
    {
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        string found = null;
        // Each poll runs pdftotext on every PDF written at or after since, and keeps the first
        // text that contains the wanted string. found is set inside the lambda, so a failed poll
        // leaves it null.
        Until(() => Directory.Exists(dir) && (found = Directory.GetFiles(dir, "*.pdf").Where(f => File.GetLastWriteTime(f) >= since)
            .Select(f => Run("pdftotext", f + " -")).FirstOrDefault(t => t.Contains(text))) != null, 30);
        return found;
    }

    private static string Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        // Output is read to the end before WaitForExit, because waiting first can block once the
        // child fills the pipe.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}

/// <summary>A web page connected to JalnoVan's WebSocket service.</summary>
public class Page : IDisposable
{
    private readonly ClientWebSocket _socket = new ClientWebSocket();
    private readonly byte[] _buffer = new byte[8192];
    private System.Threading.Tasks.Task<WebSocketReceiveResult> _receive;

    public Page()
    {
        _socket.ConnectAsync(new Uri("ws://127.0.0.1:16660"), CancellationToken.None).Wait();
    }

    public void Send(string message)
    {
        _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    /// <summary>The next reply, or null when none comes in time.</summary>
    public string Receive(int seconds = 10)
    {
        // A receive that timed out stays pending and is reused. A late reply is then returned by
        // the next call instead of being lost, and only one ReceiveAsync is ever outstanding.
        _receive = _receive ?? _socket.ReceiveAsync(new ArraySegment<byte>(_buffer), CancellationToken.None);
        if (!_receive.Wait(TimeSpan.FromSeconds(seconds)))
        {
            return null;
        }
        // Only the bytes of this one receive are decoded. A message longer than 8192 bytes, or one
        // sent in several frames, comes back in pieces.
        string reply = Encoding.UTF8.GetString(_buffer, 0, _receive.Result.Count);
        _receive = null;
        return reply;
    }

    public string Ask(string message, int seconds = 10)
    {
        Send(message);
        return Receive(seconds);
    }

    public void Dispose()
    {
        _socket.Dispose();
    }
}

/// <summary>
/// Ties App to the name in [Collection("app")], so xUnit builds one App and hands it to each class
/// that names it.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<App>
{
}
