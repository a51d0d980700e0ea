using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SkiaSharp;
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
        // Binding port 0 makes the system pick a free port, which is released right away so
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Servers.Start(port);
        return "http://127.0.0.1:" + port;
    }

    /// <summary>
    /// PlayerLoop.Clear comes first because AddComponent registers every behaviour in a static
    /// list, and without it the previous scene would keep receiving Update. The extra arguments
    /// follow the fixed ones, so an extra creditPortal=... overrides them.
    /// </summary>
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

    /// <summary>
    /// Matches on the name plus ": ", so "result" does not pick up "result scale: (2, 2, 1)", and
    /// Shown(screen, "result scale") returns "(2, 2, 1)" for that line.
    /// </summary>
    static string[] Shown(string screen, string name) =>
        screen.Split('\n').Where(line => line.StartsWith(name + ": ")).Select(line => line.Substring(name.Length + 2)).ToArray();

    [Fact]
    public void TextToImage()
    {
        var screen = Run("prompt a \"red\" fox in C:\\snow\nSampleType 3\ninferenceSteps 20\nseedUI 1234\ngenerate\nwait\n");
        Assert.Equal("1024x1024", Shown(screen, "result").Last());
        Assert.Equal("3", Shown(screen, "TextEtebar").Last());
        var sent = Servers.requests.Single();
        Assert.Equal(("a \"red\" fox in C:\\snow", "1234", "ddim", "20"), (sent["data"], sent["seed"], sent["sampler"], sent["steps"]));

        // The second Run reads the preferences saved by the first, so TextEtebar goes on from 3 to
        // 2.
        screen = Run("EngineType 0\nHdimX 0\nHdimY 5\ngenerate\nwait\n");
        Assert.Equal("512x256", Shown(screen, "result").Last());
        Assert.Equal("2", Shown(screen, "TextEtebar").Last());
    }

    [Fact]
    public void ImageToImage()
    {
        string file = Path.Combine(Path.GetTempPath(), "match.png");
        using (var picture = new SKBitmap(64, 48)) File.WriteAllBytes(file, picture.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        var screen = Run($"MabnaOpen\n{file}\nwait\nEngineType 0\nHdimX 3\nHdimY 5\nMabnaPower 30\ngenerate\nwait\n");
        Assert.Equal("64x48", Shown(screen, "MabnaImage").Last());
        var sent = Servers.requests.Single();
        using var init = SKBitmap.Decode(Convert.FromBase64String(sent["initImg"]));
        // The server gets the init image at the 384x256 output size while initImage keeps the
        // picked 64x48, and MabnaPower 30 is sent as 0.3.
        Assert.Equal((384, 256, "0.3", "64x48"), (init.Width, init.Height, sent["img2imgStrength"], main.initImage.ToString()));
        Assert.Equal("384x256", Shown(screen, "result").Last());
    }

    [Fact]
    public void StartRestoresSettingsAndShowsCredit()
    {
        Run("prompt a fox\nnegativePrompt blur\nEngineType 0\nSampleType 2\nHdimY 4\nHMask 1\ninferenceSteps 12\ncfgScale 7\nMabnaPower 40\nRandomize true\ngenerate\nwait\n");
        var screen = Run("");
        string seed = Servers.requests.Single()["seed"];
        foreach (var shown in new[] { "prompt: a fox", "negativePrompt: blur", "EngineType: 0", "SampleType: 2", "HdimY: 4", "HMask: 1",
            "inferenceSteps: 12", "cfgScale: 7", "MabnaPower: 40", "Randomize: True", "seedUI: " + seed, "TextEtebar: 3", "SoftVersion: 1.0" })
            Assert.Contains(shown + "\n", screen);

        // Nothing listens on loopback port 1, so the credit lookup fails, the internet modal opens
        // and exactly one log line is printed.
        screen = Run("", "creditPortal=http://127.0.0.1:1");
        Assert.Contains("modal_internet: opened\n", screen);
        Assert.Single(Shown(screen, "log"));
    }

    [Fact]
    public void PhoneAndPasswordSavedAsTyped()
    {
        Run("phone 0912\npass secret\n");
        Servers.credit["0912"] = 2;
        var screen = Run("");
        Assert.Equal(("0912", "******"), (Shown(screen, "phone").Single(), Shown(screen, "pass").Single()));
        Assert.Equal("6", Shown(screen, "TextEtebar").Last());
    }

    [Fact]
    public void GenerateErrors()
    {
        // Appending /nowhere makes Answer return 400 before Process records anything, and the
        // empty prompt is refused before any request, so no request is kept.
        var screen = Run("prompt\ngenerate\nwait\nbtCancelGenerate\nprompt a fox\ngenerate\nwait\n", "server=" + Url + "/nowhere");
        Assert.Contains("log: Log: Please enter a prompt\n", screen);
        Assert.Contains("modal_filter: opened\n", screen);
        Assert.Empty(Servers.requests);
        Assert.Equal("4", Shown(screen, "TextEtebar").Last());
    }

    [Fact]
    public void TrialThenPortalCredit()
    {
        // Of five generate attempts only four reach the server, and then TextEtebar shows 0 and
        // the modal opens.
        var screen = Run(string.Concat(Enumerable.Repeat("generate\nwait\n", 5)));
        Assert.Equal(4, Servers.requests.Count);
        Assert.Equal("0", Shown(screen, "TextEtebar").Last());
        Assert.Contains("modal_Etebar: opened\n", screen);

        // One portal credit for the typed phone lets a fifth request through and is used up,
        // leaving 0.
        Servers.credit["0912"] = 1;
        Run("phone 0912\ngenerate\nwait\n");
        Assert.Equal((5, 0), (Servers.requests.Count, Servers.credit["0912"]));
    }

    [Fact]
    public void CancelHidesSpinnerAndEnablesGenerate()
    {
        Run("");
        // Commands are issued directly, without Play, so the cancel lands while the job still
        // runs. The loop steps frames, up to 5000 times, until the spinner turns on.
        Program.Command(main, "generate");
        for (int i = 0; i < 5000 && !main.spinner.enabled; i++) { Thread.Sleep(1); PlayerLoop.Frame(); }
        Program.Command(main, "btCancelGenerate");
        Assert.Equal((false, false, true), (main.spinner.enabled, main.ProgressBarLoad.gameObject.activeSelf, main.generate.interactable));
        PlayerLoop.Wait();
    }

    [Fact]
    public void MatchImageFromResultAndClear()
    {
        var screen = Run("SetAsMatch\ngenerate\nwait\nSetAsMatch\ngenerate\nwait\nMabnaClear\ngenerate\nwait\n");
        // Only the generate after the second SetAsMatch sends an init image, matching the
        // 1024x1024 MabnaImage line between two 512x512 ones.
        Assert.Equal(new[] { "512x512", "1024x1024", "512x512" }, Shown(screen, "MabnaImage"));
        Assert.Equal(new[] { false, true, false }, Servers.requests.Select(sent => sent["initImg"] != ""));
    }

    [Fact]
    public void RandomizeSeed()
    {
        var seeds = Shown(Run("Randomizer\nRandomize true\ngenerate\nwait\n"), "seedUI");
        Assert.InRange(int.Parse(seeds[1]), 100000, 999999);
        Assert.Equal(seeds[2], Servers.requests.Single()["seed"]);
    }

    [Fact]
    public void SaveToSavesAndGallery()
    {
        // The first save has no image yet and only logs. The saved files are deleted afterwards so
        // later tests find none left over.
        var screen = Run("save\nseedUI 4242\ngenerate\nwait\nsave\nIS_ANDROID true\nsave\n");
        Assert.Contains("log: Log: Please Generate an Image before Saving\n", screen);
        var saved = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Saves"), "4242-*.png")
            .Concat(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Gallery", "App Captures"), "App_4242_*.png")).ToArray();
        Assert.Equal(new[] { 1024, 1024 }, saved.Select(file => SKBitmap.Decode(file).Width));
        foreach (var file in saved) File.Delete(file);
    }

    [Fact]
    public void OpenLocationInExplorer()
    {
        var start = new ProcessStartInfo("dotnet", new[] { "App.dll", "server=" + Url, "creditPortal=" + Url })
            { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
        // Puts the stubs folder first on the child's PATH, with the Unix ':' separator, so an
        // explorer command there handles the app's call; its "explorer: " line is what the
        // assertion expects.
        start.Environment["PATH"] = Path.GetFullPath("../../../../stubs", AppContext.BaseDirectory) + ":" + start.Environment["PATH"];
        using var app = Process.Start(start);
        app.StandardInput.Write("btOpenLocation\n");
        app.StandardInput.Close();
        Assert.Contains("explorer: " + Path.Combine(AppContext.BaseDirectory, "Saves") + "\n", app.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void CreditAndOrders()
    {
        Servers.credit["0912"] = 5;
        var screen = Run("phone 0912\nbt_checkOrder\nwait\nbt_order\nbt_orderinAPP\nIS_ANDROID true\nbt_orderinAPP\n");
        Assert.Equal("9", Shown(screen, "TextEtebar").Last());
        Assert.Equal(2, Shown(screen, "URL").Count(url => url == "https://credit-portal.example/3"));
        Assert.Contains("InAppBrowser: Activation https://credit-portal.example/3\n", screen);
    }

    [Fact]
    public void PromptHelpers()
    {
        var screen = Run("copy a cat\nPastClipBoard\nDropDown 2\nNegReplace\nOpenSite\nOpenTranslate\nIS_ANDROID true\nOpenTranslate\n");
        Assert.Equal("a cat, oil painting ", Shown(screen, "prompt").Last());
        Assert.StartsWith("poorly Rendered face", Shown(screen, "negativePrompt").Last());
        Assert.Equal(new[] { "https://photo-studio-site.example/fa", "https://translate.google.com/?sl=fa&tl=en&op=translate" }, Shown(screen, "URL"));
        Assert.Contains("InAppBrowser: ترجمه فارسی به انگلیسی https://translate.google.com/?sl=fa&tl=en&op=translate\n", screen);
    }

    [Fact]
    public void ZoomAndPan()
    {
        var screen = Run("wheel 1\nenter\nwheel 1\ndrag 1 0\npinch -100\ndrag 1 0\nexit\npinch 50\n");
        Assert.Equal(new[] { "(2, 2, 1)", "(1, 1, 1)", "(1.5, 1.5, 1)" }, Shown(screen, "result scale"));
        Assert.Equal(new[] { "(8, 0, 0)" }, Shown(screen, "result position"));
        foreach (var hidden in new[] { "panel1 active", "panel2 active", "panel3 active", "page enabled", "MainScrollbar active" })
            Assert.Equal(new[] { "False", "True", "False" }, Shown(screen, hidden));

        Run("enter\nwheel 1\ndrag 1 0\n");
        // Input keeps mousePosition across frames, so holding the button still at the drag's end
        // point for one more frame must leave the image where the drag put it.
        Input.mouseHeld = true;
        PlayerLoop.Frame();
        Assert.Equal(new Vector3(8, 0, 0), main.result.transform.position);
    }

    [Fact]
    public void SetOneScrollsToTop() => Assert.Equal(new[] { "1" }, Shown(Run(""), "page"));
}
