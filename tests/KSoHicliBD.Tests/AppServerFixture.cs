/*
 * Runs the AppServer under mono as a child process shared by one test class, and keeps every line
 * it prints in Lines. The port is fixed once in the constructor, so Stop followed by Start brings
 * the server back on the same port.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace KSoHicliBD.Tests;

/// <summary>Runs the stand-in application server from stubs/ under mono on a free local port.</summary>
public sealed class AppServerFixture : IDisposable
{
    public readonly string Port;
    public readonly List<string> Lines = new();
    Process server;

    public AppServerFixture()
    {
        // Port 0 makes the system pick a free port, and the probe is stopped so the server can
        // bind it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
        probe.Stop();
        Start();
    }

    public void Start()
    {
        // Takes the configuration from the folder above the output folder, e.g.
        // bin/Debug/<framework>/ gives "Debug".
        string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin", config, "net48/AppServer.exe");
        server = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Port}") { RedirectStandardOutput = true } };
        using SemaphoreSlim listening = new SemaphoreSlim(0);
        server.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null) return;
            // Output arrives on another thread while tests read Lines, so both sides lock it.
            lock (Lines) Lines.Add(e.Data);
            if (e.Data.Contains("listening")) listening.Release();
        };
        server.Start();
        server.BeginOutputReadLine();
        // Start returns only after the "listening on" line, or fails after 30 seconds.
        Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the stand-in server did not start");
    }

    public void Stop()
    {
        server.Kill();
        server.WaitForExit();
    }

    public void Dispose() => Stop();
}
