// Stand-ins for the plug-ins: Modern UI Pack, the standalone file browser, NativeGallery, InAppBrowser and TextureScale.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using UnityEngine;

namespace Michsky.UI.ModernUIPack
{
    public class SwitchManager : MonoBehaviour
    {
        public bool isOn;
        public string sizey = "";
        public void UpdateUI() => Console.WriteLine($"{name}: {isOn}");
    }

    public class HorizontalSelector : MonoBehaviour
    {
        public int index;
        public string sizex = "";
        public void UpdateUI() => Console.WriteLine($"{name}: {index}");
    }

    public class ProgressBar : MonoBehaviour
    {
        public float currentPercent;
    }

    public class ModalWindowManager : MonoBehaviour
    {
        public void OpenWindow() => Console.WriteLine($"{name}: opened");
    }
}

namespace SFB
{
    public class ExtensionFilter
    {
        /// <summary>
        /// The name and extensions are dropped here, unlike the library's filter, which keeps both.
        /// </summary>
        public ExtensionFilter(string name, params string[] extensions) { }
    }

    public class ItemWithStream
    {
        readonly string path;
        public ItemWithStream(string path) { this.path = path; }
        public bool HasData => File.Exists(path);
        public Stream OpenStream() => File.OpenRead(path);
    }

    // The dialog takes the next typed line as the chosen file.
    public static class StandaloneFileBrowser
    {
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb)
        {
            Console.WriteLine(title + ":");
            cb(new[] { new ItemWithStream(Console.ReadLine() ?? "") });
        }
    }
}

namespace AiKodex
{
    public static class TextureScale
    {
        public static void Bilinear(Texture2D texture, int width, int height) =>
            texture.bitmap = texture.bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
    }
}

// Writes the PNG into an album folder of the phone's gallery, here beside the program.
public static class NativeGallery
{
    public static void SaveImageToGallery(Texture2D image, string album, string filename)
    {
        var folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Gallery", album));
        File.WriteAllBytes(Path.Combine(folder.FullName, filename), image.EncodeToPNG());
    }
}

public static class InAppBrowser
{
    public class DisplayOptions { public bool displayURLAsPageTitle; public string pageTitle; }
    public static void OpenURL(string url, DisplayOptions options) => Console.WriteLine($"InAppBrowser: {options.pageTitle} {url}");
    /// <summary>
    /// Empty here, unlike the plug-in, which clears the browser's cache.
    /// </summary>
    public static void ClearCache() { }
}
