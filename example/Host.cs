using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part, as the Unity player does it: registers the house as build index 0, loads it,
/// runs frames of 1/60 s and turns typed commands into a player's keys, pointer and clicks.
/// </summary>
public class Host
{
    public const float FrameTime = 1f / 60f;

    public void Start()
    {
        Engine.Reset();
        SceneManager.RegisterScene(0, House.Build);
        SceneManager.LoadScene(0);
    }

    public void Frames(float seconds)
    {
        int count = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        for (int i = 0; i < count; i++) Engine.RunFrame(FrameTime);
    }

    public void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "press":
                Tap(words.Skip(1));
                break;
            case "hold":
                Keys(words.Skip(1).SkipLast(1), true);
                Frames(Number(words.Last()));
                Keys(words.Skip(1).SkipLast(1), false);
                break;
            case "wait":
                Frames(Number(words[1]));
                break;
            case "mouse":
                Mouse.current.MoveTo(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "click":
                Mouse.current.MoveTo(new Vector2(Number(words[1]), Number(words[2])));
                Tap(new[] { "LeftButton" });
                break;
            case "menu":
                Menu(rest);
                break;
            case "where":
                Where(rest);
                break;
            case "screen":
                foreach (string text in UIScreen.VisibleTexts()) Console.WriteLine(text);
                foreach (var label in GUI.labels) Console.WriteLine(label.text);
                break;
            default:
                Console.WriteLine("Unknown command: " + words[0]);
                break;
        }
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>The keys go down for one frame, then up for one.</summary>
    private void Tap(IEnumerable<string> names)
    {
        Keys(names, true);
        Frames(FrameTime);
        Keys(names, false);
        Frames(FrameTime);
    }

    private static void Keys(IEnumerable<string> names, bool down)
    {
        foreach (string name in names)
        {
            if (name == "LeftButton" || name == "RightButton")
            {
                MouseButton button = name == "LeftButton" ? MouseButton.Left : MouseButton.Right;
                if (down) Mouse.current.Press(button); else Mouse.current.Release(button);
            }
            else if (Enum.TryParse(name, out Key key))
            {
                if (down) Keyboard.current.Press(key); else Keyboard.current.Release(key);
            }
            else if (down) Console.WriteLine("Unknown key: " + name);
        }
    }

    /// <summary>Runs the [ContextMenu] item of that text on the live component that has it, as the inspector does.</summary>
    private static void Menu(string text)
    {
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            MethodInfo method = behaviour.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == text));
            if (method == null) continue;
            method.Invoke(behaviour, null);
            return;
        }
        Console.WriteLine("No menu item: " + text);
    }

    private static void Where(string name)
    {
        GameObject go = UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .FirstOrDefault(g => g.name == name);
        if (go == null)
        {
            Console.WriteLine("No object: " + name);
            return;
        }
        string state = go.activeInHierarchy ? "active" : "inactive";
        string line = $"{name}: {state}, position {go.transform.position}, rotation {go.transform.eulerAngles}";
        Light light = go.GetComponentInChildren<Light>(true);
        if (light != null) line += $", light {(light.enabled ? "on" : "off")} intensity {light.intensity.ToString("F2", CultureInfo.InvariantCulture)}";
        Console.WriteLine(line);
    }
}
