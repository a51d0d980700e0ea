// Stand-in for the image server (POST /process) and the credit portal (GET /1), both on one loopback port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;

public static class Servers
{
    // Everyone is unpaid: only a test's own call sets a credit.
    public static readonly Dictionary<string, int> credit = new Dictionary<string, int>();
    public static readonly List<Dictionary<string, string>> requests = new List<Dictionary<string, string>>();

    static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine($"image server and credit portal on http://127.0.0.1:{args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                try { Answer(context); } catch (HttpListenerException) { }
            }
        });
    }

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        string body;
        try
        {
            if (request.Url.AbsolutePath == "/1") body = Credit(request.QueryString["phone"] ?? "", request.QueryString["type"]);
            else if (request.Url.AbsolutePath == "/process") body = Process(new StreamReader(request.InputStream).ReadToEnd());
            else throw new InvalidDataException();
        }
        catch (Exception)
        {
            context.Response.StatusCode = 400;
            body = "";
        }
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
        context.Response.Close();
    }

    // type=A answers the phone's credit; type=D takes one credit while above 0.
    static string Credit(string phone, string type)
    {
        lock (credit)
        {
            int left = credit.GetValueOrDefault(phone);
            if (type == "D" && left > 0) credit[phone] = --left;
            return left.ToString();
        }
    }

    // A width x height PNG coloured from the prompt, negative prompt and seed; an init image is scaled
    // to that size and mixed toward the colour by img2imgStrength.
    static string Process(string json)
    {
        var r = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
        lock (requests) requests.Add(r);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(r["data"] + r["neg"] + r["seed"]));
        var colour = new SKColor(hash[0], hash[1], hash[2]);
        using var image = new SKBitmap(int.Parse(r["width"]), int.Parse(r["height"]));
        using (var canvas = new SKCanvas(image))
        {
            canvas.Clear(colour);
            if (r["initImg"] != "")
            {
                using var init = SKBitmap.Decode(Convert.FromBase64String(r["initImg"]));
                canvas.DrawBitmap(init, SKRect.Create(image.Width, image.Height));
                float strength = float.Parse(r["img2imgStrength"], CultureInfo.InvariantCulture);
                canvas.DrawColor(colour.WithAlpha((byte)(255 * strength)), SKBlendMode.SrcOver);
            }
        }
        return "{\"data\":\"" + Convert.ToBase64String(image.Encode(SKEncodedImageFormat.Png, 100).ToArray()) + "\"}\n";
    }
}
