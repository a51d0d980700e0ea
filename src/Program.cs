// The start: builds the scene that Unity would load, sets Main's inspector fields from NAME=VALUE
// arguments, then runs one frame after each typed command.
using System;
using System.Globalization;
using System.Linq;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

Program.Play(Program.Scene(args));

public partial class Program
{
    public static Main Scene(string[] args)
    {
        var main = new GameObject("Main").AddComponent<Main>();
        foreach (var field in typeof(Main).GetFields())
            if (typeof(Component).IsAssignableFrom(field.FieldType))
                field.SetValue(main, new GameObject(field.Name).AddComponent(field.FieldType));
        // The chained assignment gives defaultImage and both RawImages one shared 512x512 texture,
        // and each RawImage prints it as soon as it is assigned.
        main.defaultImage = main.result.texture = main.MabnaImage.texture = new Texture2D(512, 512);
        main.pass.contentType = TMP_InputField.ContentType.Password;
        main.dropdownx.options = new[] { "photorealistic", "anime", "oil painting", "watercolor" }
            .Select(style => new TMP_Dropdown.OptionData { text = style }).ToList();

        var zoom = main.result.gameObject.AddComponent<MapZoomController>();
        zoom.object1 = new GameObject("panel1");
        zoom.object2 = new GameObject("panel2");
        zoom.object3 = new GameObject("panel3");
        zoom.object4 = new GameObject("page");
        zoom.object4.AddComponent<ScrollRect>();
        zoom.object4.AddComponent<Scrollbar>();
        zoom.object4.AddComponent<setOne>();
        zoom.scrol = main.MainScrollbar.gameObject;

        foreach (var arg in args.Select(a => a.Split('=', 2)))
        {
            var field = typeof(Main).GetField(arg[0]);
            field.SetValue(main, Convert.ChangeType(arg[1], field.FieldType, CultureInfo.InvariantCulture));
        }
        return main;
    }

    public static void Play(Main main)
    {
        PlayerLoop.Frame();
        PlayerLoop.Wait();
        for (string line; (line = Console.ReadLine()) != null; PlayerLoop.Frame())
            PlayerLoop.Call(() => Command(main, line));
        PlayerLoop.Wait();
    }

    public static void Command(Main main, string line)
    {
        var words = line.Split(' ', 2);
        string value = words.Length > 1 ? words[1] : "";
        // Only the first word of the value is parsed, and a failed parse leaves number at 0: "drag
        // 1 0" gives 1, and "generate" gives 0.
        float.TryParse(value.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float number);
        var zoom = main.result.GetComponent<MapZoomController>();
        var field = typeof(Main).GetField(words[0]);
        var method = typeof(Main).GetMethod(words[0]);
        // A word that names a Main field switches on that field's value, so "generate" clicks a
        // Button field and "prompt a fox" fills an input field. Any other word, or a field holding
        // null, switches on the word itself for the fixed actions.
        switch (field?.GetValue(main) ?? words[0])
        {
            case "wait": PlayerLoop.Wait(); break;
            case "copy": GUIUtility.systemCopyBuffer = value; break;
            case "enter": zoom.OnPointerEnter(null); break;
            case "exit": zoom.OnPointerExit(null); break;
            case "wheel": Input.scrollWheel = number; break;
            case "pinch":
                Input.touches = new[] { new Touch(), new Touch { position = new Vector2(100 + number, 0), deltaPosition = new Vector2(number, 0) } };
                break;
            // The press and the move take two frames because Input.EndFrame clears the mouse flags
            // after every frame. The held flag is set again for the frame that Play runs after
            // this command.
            case "drag":
                Input.mousePosition = new Vector3(0, 0, 0);
                Input.mouseDown = Input.mouseHeld = true;
                PlayerLoop.Frame();
                Input.mousePosition = new Vector3(number, float.Parse(value.Split(' ')[1], CultureInfo.InvariantCulture), 0);
                Input.mouseHeld = true;
                break;
            case TMP_InputField input: input.text = value; break;
            case Slider slider: slider.value = number; break;
            case Scrollbar scrollbar: scrollbar.value = number; break;
            case HorizontalSelector selector: selector.index = (int)number; selector.UpdateUI(); break;
            case SwitchManager toggle: toggle.isOn = bool.Parse(value); toggle.UpdateUI(); break;
            case Button button: if (button.interactable) button.onClick.Invoke(); break;
            default:
                if (field != null) field.SetValue(main, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                else if (method != null) method.Invoke(main, method.GetParameters().Length > 0 ? new object[] { (int)number } : null);
                else Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }
}
