/*
 * The start: does the host's part for the scripts in src/. It registers the scenes (Scenes.cs),
 * loads scene 0 and runs the frame loop, turning typed lines (or the lines of a file given as the
 * argument) into input, and after each line prints what the screen shows.
 *
 *   key Enter|Escape|Up|Down|Left|Right   press and release a key
 *   click <name>                          click the button or toggle with that name or label
 *   frames <n>                            run n frames (1/60 s each, in real time)
 *   screen <width> <height>               resize the screen
 *   throw <message>                       game code throws an error
 *   exit
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galnefen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    static readonly Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "Enter", "enter" }, { "Escape", "escape" }, { "Up", "upArrow" }, { "Down", "downArrow" },
        { "Left", "leftArrow" }, { "Right", "rightArrow" },
    };

    static int shownUrls;
    static string shownClipboard = "";

    public static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        EngineLoop.Reset();
        EngineLoop.paced = true;
        Scenes.Register();
        SceneManager.LoadScene(0);
        Settle();
        Show();

        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "exit") break;
            Run(line);
            Show();
        }
    }

    static void Run(string line)
    {
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "key":
                if (!keys.TryGetValue(rest, out string control))
                {
                    Console.WriteLine("No key '" + rest + "'; keys: " + string.Join(", ", keys.Keys));
                    return;
                }
                Keyboard.current.Press(control);
                EngineLoop.Step();
                Keyboard.current.Release(control);
                Settle();
                break;
            case "click":
                // Only the view on top (the one opened last) takes clicks.
                Selectable target = OnScreen().LastOrDefault()?.GetComponentsInChildren<Selectable>()
                    .FirstOrDefault(s => s.IsActive() && (Same(s.name, rest) || Same(Label(s.transform), rest)));
                if (target == null)
                {
                    Console.WriteLine("No button or toggle '" + rest + "' on screen.");
                    return;
                }
                var click = new PointerEventData(EventSystem.current);
                // Like the host's event system, an exception from a click handler is logged.
                try
                {
                    if (target is Toggle toggle) toggle.OnPointerClick(click);
                    else if (target is UnityEngine.UI.Button button) button.OnPointerClick(click);
                }
                catch (Exception e) { Debug.LogException(e); }
                Settle();
                break;
            case "frames":
                if (!int.TryParse(rest, out int frames) || frames < 0)
                {
                    Console.WriteLine("frames takes a count, e.g. frames 60");
                    return;
                }
                EngineLoop.Run(frames);
                break;
            case "screen":
                string[] size = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (size.Length != 2 || !int.TryParse(size[0], out int width) || !int.TryParse(size[1], out int height))
                {
                    Console.WriteLine("screen takes a width and a height, e.g. screen 1080 1920");
                    return;
                }
                Screen.SetSize(width, height);
                Settle();
                break;
            case "throw":
                new GameObject("GameCode").AddComponent<ThrowingGameCode>().message = rest;
                Settle();
                break;
            default:
                Console.WriteLine("Unknown command '" + words[0] + "'; commands: key, click, frames, screen, throw, exit");
                break;
        }
    }

    // Half a second, long enough for a view to finish opening or closing.
    static void Settle() => EngineLoop.Run(30);

    // The views on screen: the main menu, the open menus and the error screen.
    static List<MonoBehaviour> OnScreen()
    {
        var screens = new List<MonoBehaviour>();
        screens.AddRange(Object.FindObjectsOfType<MainMenuView>());
        screens.AddRange(Object.FindObjectsOfType<OpenCloseView>().Where(v => v.isOpen || v.isOpening)
            .OrderBy(v => v.isOpening ? int.MaxValue : v.openedOnFrame));
        screens.AddRange(Object.FindObjectsOfType<ErrorDisplayView>());
        return screens.Where(s => s.gameObject.activeInHierarchy).ToList();
    }

    static void Show()
    {
        Console.WriteLine("scene " + SceneManager.GetActiveScene().name + ", time scale " + Time.timeScale.ToString("0.##")
            + ", screen " + Screen.width + "x" + Screen.height + " " + Screen.fullScreenMode + ", UI scale " + GalnefenCanvas.scaleFactor.ToString("0.##"));
        foreach (var screen in OnScreen())
        {
            var parts = new List<string>();
            Describe(screen.transform, parts);
            Console.WriteLine("  " + screen.name.Replace("(Clone)", "") + ": " + string.Join(" ", parts));
        }
        var focused = ToggleButtonGroup.GetFocusedGroup();
        if (focused != null && focused.gameObject.activeInHierarchy && focused.selectedToggle != null)
            Console.WriteLine("  focus: " + Label(focused.selectedToggle.transform));
        foreach (var url in Application.openedURLs.Skip(shownUrls))
            Console.WriteLine("  opened URL: " + url);
        shownUrls = Application.openedURLs.Count;
        if (GUIUtility.systemCopyBuffer != shownClipboard)
        {
            shownClipboard = GUIUtility.systemCopyBuffer;
            Console.WriteLine("  clipboard: " + shownClipboard.TrimEnd().Replace("\n", "\n             "));
        }
        if (Application.quitRequested)
            Console.WriteLine("  quit requested");
    }

    // Texts as "text", toggles and buttons as [label], with * when on and - when not interactable.
    static void Describe(Transform t, List<string> parts)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var selectable = t.GetComponent<Selectable>();
        var text = t.GetComponent<TMP_Text>();
        if (selectable != null && !(selectable is Slider))
        {
            string state = (selectable is Toggle toggle && toggle.isOn ? "*" : "") + (selectable.interactable ? "" : "-");
            parts.Add("[" + Label(t) + state + "]");
        }
        else if (text != null && t.parent.GetComponent<Selectable>() == null && text.text != "")
        {
            parts.Add("\"" + text.text.TrimEnd().Split('\n')[0] + "\"");
        }
        for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), parts);
    }

    static string Label(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            var text = t.GetChild(i).GetComponent<TMP_Text>();
            if (text != null && text.gameObject.activeSelf) return text.text;
        }
        return t.name;
    }

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}

// Game code that throws on its first frame, as a game's own script would on a fault.
public class ThrowingGameCode : MonoBehaviour
{
    public string message;

    void Update()
    {
        Destroy(gameObject);
        throw new InvalidOperationException(message);
    }
}
