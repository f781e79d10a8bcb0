/*
 * The example host: plays the part of the BepInEx loader and of a player. It loads the plugins
 * beside it and in DIR/BepInEx/plugins, keeps their .cfg files in DIR/BepInEx/config, builds the
 * game's menu scene and prints the screen after each frame. Commands, one a line: click N,
 * type N TEXT, back (the game's back action) and quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    private static GameObject scene;
    private static List<Selectable> numbered = new List<Selectable>();

    public static void Main(string[] args)
    {
        Load(args.Length > 0 ? args[0] : ".");
        Console.Write(Start());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Run(line));
    }

    public static void Load(string dir)
    {
        Paths.ConfigPath = Path.Combine(dir, "BepInEx", "config");
        Chainloader.Start(AppContext.BaseDirectory, Path.Combine(dir, "BepInEx", "plugins"));
    }

    /// Builds the scene anew, runs a frame and returns the print.
    public static string Start()
    {
        UnityEngine.Object.DestroyImmediate(scene);
        scene = GameScene.Build();
        Engine.Frame();
        return Print();
    }

    /// Carries out one command, runs a frame and returns the print.
    public static string Run(string command)
    {
        string[] words = command.Trim().Split(' ', 3);
        try
        {
            Selectable target = words.Length > 1 && int.TryParse(words[1], out int n) && n >= 1 && n <= numbered.Count
                ? numbered[n - 1] : null;
            if (words[0] == "back")
                global::Main.UIManager.CloseCurrentUIScreen();
            else if (target == null)
                Console.WriteLine($"No such command or control: {command}");
            else if (!target.interactable)
            {
                // A disabled control does nothing.
            }
            else if (words[0] == "click" && target is Button button)
                button.onClick.Invoke();
            else if (words[0] == "click" && target is Toggle toggle)
                toggle.isOn = !toggle.isOn;
            else if (words[0] == "type" && target is TMP_InputField input)
                input.Type(words.Length > 2 ? words[2] : "");
            else
                Console.WriteLine($"Can't {words[0]} {target.name}.");
        }
        catch (Exception e)
        {
            // As Unity does with an exception from a click: log it and go on.
            Console.WriteLine($"[Exception] {e}");
        }
        Engine.Frame();
        return Print();
    }

    /// The active texts in hierarchy order as shown, and each active control numbered.
    public static string Print()
    {
        StringBuilder text = new StringBuilder("----\n");
        numbered = new List<Selectable>();
        foreach (GameObject root in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                     .Where(g => g.transform.parent == null))
            Print(root, text);
        return text.ToString();
    }

    private static void Print(GameObject go, StringBuilder text)
    {
        if (!go.activeInHierarchy) return;
        Selectable control = go.GetComponent<Selectable>();
        if (control != null && control.isActiveAndEnabled)
        {
            numbered.Add(control);
            string shown = control switch
            {
                Toggle toggle => toggle.isOn ? "[x]" : "[ ]",
                TMP_InputField input => $"\"{input.text}\"",
                _ => string.Join(" ", go.GetComponentsInChildren<TMP_Text>(false).Select(t => t.shownText).DefaultIfEmpty(go.name))
            };
            text.Append($"[{numbered.Count}] {shown}{(control.interactable ? "" : " (disabled)")}\n");
            return;
        }
        TMP_Text label = go.GetComponent<TMP_Text>();
        if (label != null && label.isActiveAndEnabled && label.text.Length > 0)
            text.Append(label.shownText).Append('\n');
        foreach (Transform child in go.transform)
            Print(child.gameObject, text);
    }
}
