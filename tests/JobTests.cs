/*
 * These tests run the built Medusa.exe and check only its exit code, plus what the service wrote
 * to disk. A class fixture starts the SOAP service project with dotnet run on a free port, waits
 * for its "listening" line, and puts tinyproxy with basic auth in front of it. Each accepted
 * upload becomes a numbered folder in the store directory, which lets tests count records and read
 * back the stored fields and files. The input error tests need no fixture.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Medusa.Tests;

// Runs the built Medusa.exe under mono as its users do: one argument joined by '~'.
public static class Medusa
{
    public static readonly string Root = FindRoot();

    /// <summary>
    /// Climbs from the test binary's folder until a folder holding src/Medusa.csproj turns up; at
    /// the file-system root Parent is null, so the next loop check throws.
    /// </summary>
    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "Medusa.csproj")))
            dir = dir.Parent!;
        return dir.FullName;
    }

    /// <summary>
    /// A null argument starts Medusa with no arguments at all. Both output streams are read to the
    /// end and discarded, and a run that takes longer than 60 seconds fails the test.
    /// </summary>
    public static int Run(string? argument)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(Root, "src", "bin", "Debug", "net48", "Medusa.exe"));
        if (argument != null)
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        process.StandardOutput.ReadToEnd();
        process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60000), "Medusa.exe did not exit");
        return process.ExitCode;
    }

    public static string WriteRecord(string text)
    {
        // The temp file is left in place after the run.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    public static int FreePort()
    {
        // Port 0 lets the OS choose a free loopback port, which is read back and released so a
        // child process can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

// The stand-in service started as the README starts it, with tinyproxy in front of it.
public sealed class Services : IDisposable
{
    public readonly int Port = Medusa.FreePort(), ProxyPort = Medusa.FreePort();
    public readonly string StoreDir = Directory.CreateTempSubdirectory("medusa-store").FullName;
    readonly Process service, proxy;

    public Services()
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = Medusa.Root };
        foreach (var arg in new[] { "run", "--project", "stubs/TestProtocolService", "--", Port.ToString(), "user1", "secret", StoreDir })
            start.ArgumentList.Add(arg);
        service = Process.Start(start)!;
        string? line;
        // A null line means the service's output ended before it printed its listening line, which
        // the assert then reports.
        while ((line = service.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
        Assert.NotNull(line);
        // Keeps draining the service's stdout so its console writes cannot fill the pipe.
        _ = service.StandardOutput.ReadToEndAsync();

        string config = Path.Combine(StoreDir, "tinyproxy.conf");
        // The proxy listens on loopback only, requires the basic-auth pair proxyuser/proxypass,
        // and forwards every request to the service port.
        File.WriteAllText(config, $"Port {ProxyPort}\nListen 127.0.0.1\nTimeout 60\nBasicAuth proxyuser proxypass\nUpstream http 127.0.0.1:{Port}\n");
        proxy = Process.Start(new ProcessStartInfo("tinyproxy", $"-d -c {config}") { RedirectStandardOutput = true, RedirectStandardError = true })!;
        proxy.BeginOutputReadLine();
        proxy.BeginErrorReadLine();
        // Waits until the proxy accepts connections, trying 51 times at 100 ms intervals; after
        // the last try the SocketException propagates.
        for (int tries = 0; ; tries++)
        {
            try { using var client = new TcpClient("127.0.0.1", ProxyPort); break; }
            catch (SocketException) when (tries < 50) { Thread.Sleep(100); }
        }
    }

    /// <summary>
    /// Fields in order: input file, web root (by default the service's own address with /se),
    /// caller ID, user and password.
    /// </summary>
    public string Argument(string inputFile, string password = "secret", string webRoot = "") =>
        $"{inputFile}~{(webRoot.Length > 0 ? webRoot : $"http://127.0.0.1:{Port}/se")}~CALLER7~user1~{password}";

    /// <summary>
    /// Only subdirectories count, so tinyproxy.conf in the same folder is ignored; since folders
    /// are numbered from 1 with no gaps, the count is also the newest folder's number.
    /// </summary>
    public int Records => Directory.GetDirectories(StoreDir).Length;

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, including the child that dotnet run starts.
        service.Kill(true);
        proxy.Kill(true);
        Directory.Delete(StoreDir, true);
    }
}

public class ServiceJobTests : IClassFixture<Services>
{
    /// <summary>
    /// TDATE is read day first: 05/03/2024 08:30:00 is expected back as 2024-03-05T08:30:00Z. Each
    /// FILEC gives hex bytes for the FILEN above it, so 4A6F becomes the two bytes 0x4A, 0x6F.
    /// </summary>
    const string FullRecord = "EQNUM: EQ-100\nTDATE: 05/03/2024 08:30:00\nTENUM: TE-5\nCOMNT: yearly check\nTSTAT: Passed\n"
        + "PERFM: Anna\nWORKO: WO-42\nFILEN: report.txt\nFILEC: 4A6F\nFILEN: data.bin\nFILEC: 00FF10\n";
    readonly Services services;

    public ServiceJobTests(Services services) => this.services = services;

    [Fact]
    public void Upload_StoresRecordAndBothFiles()
    {
        Assert.Equal(0, Medusa.Run(services.Argument(Medusa.WriteRecord(FullRecord))));

        string folder = Path.Combine(services.StoreDir, services.Records.ToString());
        Assert.Equal(new[] { "p_strEquipmentNo: EQ-100", "p_datTestDate: 2024-03-05T08:30:00Z", "p_strTestEquipmentNo: TE-5",
            "p_strComment: yearly check", "p_strStatus: Passed", "p_strTestPerformedBy: Anna", "p_strWorkOrderNo: WO-42",
            "p_strWSCallerID: CALLER7", "p_strUserName: user1" }, File.ReadAllLines(Path.Combine(folder, "record.txt")));
        Assert.Equal(new byte[] { 0x4A, 0x6F }, File.ReadAllBytes(Path.Combine(folder, "report.txt")));
        Assert.Equal(new byte[] { 0x00, 0xFF, 0x10 }, File.ReadAllBytes(Path.Combine(folder, "data.bin")));
    }

    [Theory]
    [InlineData("secret", 21)]
    [InlineData("wrong", 20)]
    public void LoginCheck(string password, int expected)
    {
        Assert.Equal(expected, Medusa.Run(services.Argument("", password)));
    }

    [Theory]
    [InlineData("proxypass", 0)]
    [InlineData("wrongpass", 19)]
    public void UploadThroughProxy(string proxyPassword, int expected)
    {
        int before = services.Records;
        // The web root host is never resolved here: the proxy sends everything to the service,
        // which looks only at the path. The sixth field gives the proxy address, user and
        // password, separated by '|'.
        string argument = services.Argument(Medusa.WriteRecord(FullRecord), webRoot: "http://protocols.example/se")
            + $"~http://127.0.0.1:{services.ProxyPort}|proxyuser|{proxyPassword}";

        Assert.Equal(expected, Medusa.Run(argument));
        // A record is added only when the upload succeeds.
        Assert.Equal(expected == 0 ? before + 1 : before, services.Records);
    }

    [Theory]
    [InlineData("wrong", "EQNUM: E1\nTDATE: 05/03/2024 08:30:00\n", 10)]
    [InlineData("secret", "EQNUM: E1\nTDATE: 05/03/2024 08:30:00\nFILEN: nofolder/x.txt\nFILEC: 4A\n", 14)]
    public void ServiceErrorReplies(string password, string record, int expected)
    {
        Assert.Equal(expected, Medusa.Run(services.Argument(Medusa.WriteRecord(record), password)));
    }
}

public class InputErrorTests
{
    const string Date = "TDATE: 05/03/2024 08:30:00\n";
    // The rest of the argument after the input file; none of these cases reaches the service.
    const string Connection = "~http://127.0.0.1:9/se~CALLER7~user1~secret";

    [Theory]
    [InlineData(null, 3)]
    [InlineData("a~b~c~d", 3)]
    public void CommandLineErrors(string? argument, int expected)
    {
        Assert.Equal(expected, Medusa.Run(argument));
    }

    [Theory]
    [InlineData("EQNUM: E1\nTDATE: 05/03/2024  08:30:00\n", 4)]
    [InlineData("EQNUM: E1\nTDATE: 31/02/2024 08:30:00\n", 4)]
    [InlineData("EQNUM: E1\n" + Date + "FILEN: a.txt\nFILEN: b.txt\n", 5)]
    [InlineData("EQNUM: E1\n" + Date + "FILEN: a.txt\nFILEC: 4A6\n", 6)]
    [InlineData("EQNUM: E1\n" + Date + "FILEC: 4A\n", 7)]
    [InlineData(Date + "FILEN: a.txt\nFILEC: 4A\n", 8)]
    [InlineData("EQNUM: E1\n" + Date + "FILEN: a.txt\nFILEC: 4G\n", 19)]
    public void RecordFileErrors(string record, int expected)
    {
        Assert.Equal(expected, Medusa.Run(Medusa.WriteRecord(record) + Connection));
    }

    [Fact]
    public void MissingInputFile_Exits19()
    {
        Assert.Equal(19, Medusa.Run(Path.Combine(Path.GetTempPath(), "no-such-record.txt") + Connection));
    }
}
