using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using StandInHost;
using StandInServer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace lanvodor.Tests;

/// <summary>
/// One run of the app as a user has it: the stand-in server on 127.0.0.1 with fresh state, and a new App
/// in the stand-in host, both with their own data folder.
/// </summary>
public sealed class Session : IDisposable
{
    public static readonly Dictionary<string, string> Jane = new() { ["role"] = "Client", ["user_no"] = "101", ["username"] = "jane", ["full_names"] = "Jane Doe", ["phone"] = "0701000101" };
    public static readonly Dictionary<string, string> Okello = new() { ["role"] = "Obrovel", ["user_no"] = "675", ["username"] = "okello", ["full_names"] = "Okello James", ["phone"] = "256772000675" };

    readonly WebApplication server;
    public string Data { get; } = Directory.CreateTempSubdirectory("lanvodor").FullName;
    public string Backend { get; }
    public Phone Phone { get; } = new();
    public string Screen { get; private set; }

    /// <summary>Starts the server and the app; the user's stored session, if given, is there before the start.</summary>
    public Session(Dictionary<string, string> user = null, string location = "0.3540,32.6140")
    {
        server = StandInServer.Backend.Build(["--urls", "http://127.0.0.1:0", "--state", System.IO.Path.Combine(Data, "state.json"), "--Logging:LogLevel:Default=Warning"]);
        server.StartAsync().GetAwaiter().GetResult();
        Backend = server.Urls.First() + "/";
        if (user != null)
            File.WriteAllText(System.IO.Path.Combine(Data, "preferences.json"), JsonConvert.SerializeObject(user));
        Phone.Configure(Backend, Data, location);
        Screen = Phone.Start();
    }

    /// <summary>Runs typed commands in order; returns what the last one printed.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
            Screen = Phone.Command(command);
        return Screen;
    }

    /// <summary>What the server now holds.</summary>
    public State Server => State.Load(System.IO.Path.Combine(Data, "state.json"));

    public string Preference(string key) =>
        JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(System.IO.Path.Combine(Data, "preferences.json"))).GetValueOrDefault(key);

    /// <summary>The host as its own process, for what ends the process; returns its exit code and output.</summary>
    public (int code, string output) RunHost(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", [System.IO.Path.Combine(AppContext.BaseDirectory, "host.dll"), "--backend", Backend, "--data", Data])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var host = Process.Start(start);
        foreach (var command in commands)
            host.StandardInput.WriteLine(command);
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        return (host.ExitCode, output);
    }

    public void Dispose()
    {
        server.StopAsync().GetAwaiter().GetResult();
        Directory.Delete(Data, true);
    }
}
