using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the start's scene against the server stand-ins, started here on a loopback port,
// and reads what the screen printed.
public class JobTests
{
    static readonly string Url = StartServers();
    Main main;

    public JobTests()
    {
        PlayerPrefs.DeleteAll();
        Servers.credit.Clear();
        Servers.requests.Clear();
    }

    static string StartServers()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Servers.Start(port);
        return "http://127.0.0.1:" + port;
    }

    string Run(string typed, params string[] args)
    {
        PlayerLoop.Clear();
        Console.SetIn(new StringReader(typed));
        var screen = new StringWriter();
        Console.SetOut(screen);
        main = Program.Scene(new[] { "server=" + Url, "creditPortal=" + Url }.Concat(args).ToArray());
        Program.Play(main);
        return screen.ToString();
    }

    static string[] Shown(string screen, string name) =>
        screen.Split('\n').Where(line => line.StartsWith(name + ": ")).Select(line => line.Substring(name.Length + 2)).ToArray();

    [Fact]
    public void TextToImage()
    {
        var screen = Run("prompt a red fox in snow\nSampleType 3\ninferenceSteps 20\nseedUI 1234\ngenerate\nwait\n");
        Assert.Equal("1024x1024", Shown(screen, "result").Last());
        Assert.Equal("3", Shown(screen, "TextEtebar").Last());
        var sent = Servers.requests.Single();
        Assert.Equal(("a red fox in snow", "1234", "ddim", "20"), (sent["data"], sent["seed"], sent["sampler"], sent["steps"]));

        screen = Run("EngineType 0\nHdimX 0\nHdimY 5\ngenerate\nwait\n");
        Assert.Equal("512x256", Shown(screen, "result").Last());
        Assert.Equal("2", Shown(screen, "TextEtebar").Last());
    }
}
