/*
 * Drives the built scene from the console: a background thread queues each line of standard input,
 * and the main thread alternates between running all queued commands and stepping one engine frame
 * with the wall-clock time since the previous step, so commands never run during a frame. Run
 * turns a command into a direct call on the named object's input field, slider, button or pointer
 * handlers. Screen prints the active pages as an indented tree, with Describe adding each object's
 * component state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene, runs about 60 frames a second with the measured deltaTime and, between frames,
/// the typed commands of shared/SCENE.md, until `quit` or the end of standard input.
/// The backend's address may be given as the first argument (default http://localhost:3713).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        var scene = Scene.Build(args.Length > 0 ? args[0] : "http://localhost:3713");
        // Filled only by the reader thread; after CompleteAdding, IsCompleted turns true once the
        // queue is empty, so lines read just before the end of input still run.
        var commands = new BlockingCollection<string>();
        // A background thread, so a quit while it still waits in ReadLine does not keep the
        // process running.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!commands.IsCompleted)
        {
            while (commands.TryTake(out var command))
            {
                if (!Run(scene, command))
                {
                    // Quit leaves Main at once; commands queued behind it are dropped.
                    return;
                }
            }
            // The frame gets the measured time, not a fixed 16 ms: the sleep, command handling and
            // the previous frame all count, so 4 ms of work plus the sleep gives about 0.02 s.
            double now = clock.Elapsed.TotalSeconds;
            EngineLoop.Step((float)(now - last));
            last = now;
            Thread.Sleep(16);
        }
    }

    /// <summary>Runs one typed command; false for quit.</summary>
    public static bool Run(Scene scene, string command)
    {
        // A count of 3 keeps the value's inner spaces: "set name two words" splits into set, name
        // and "two words".
        string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        if (words[0] == "quit")
        {
            return false;
        }
        if (words[0] == "screen")
        {
            Console.Write(Screen(scene));
            return true;
        }
        // Set needs exactly three words and every other verb exactly two, so "click play now" or
        // "set name" print the usage line.
        if (words.Length < 2 || !new[] { "set", "click", "hover", "leave" }.Contains(words[0]) || (words[0] == "set") != (words.Length == 3))
        {
            Console.WriteLine("commands: set NAME VALUE, click NAME, hover NAME, leave NAME, screen, quit");
            return true;
        }
        // Find skips inactive objects, so a name on a hidden page reports that it is not on
        // screen.
        var target = scene.Find(words[1]);
        if (target == null)
        {
            Console.WriteLine($"{words[1]}: not on screen");
            return true;
        }
        var pointer = new PointerEventData();
        switch (words[0])
        {
            case "set" when target.GetComponent<TMP_InputField>() != null:
                target.GetComponent<TMP_InputField>().text = words[2];
                break;
            // The value is parsed with the invariant culture, so "0,5" fails and falls through to
            // the can't-set message; assigning goes through the slider's setter, which clamps to
            // its range.
            case "set" when target.GetComponent<Slider>() != null && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value):
                target.GetComponent<Slider>().value = value;
                break;
            case "click" when target.GetComponent<Button>() != null:
                // Listeners run synchronously, so their direct effects show before the next
                // command; anything they leave to coroutines or later frames does not.
                target.GetComponent<Button>().onClick.Invoke();
                break;
            case "hover" when target.GetComponent<IPointerEnterHandler>() != null:
                target.GetComponent<IPointerEnterHandler>().OnPointerEnter(pointer);
                break;
            case "leave" when target.GetComponent<IPointerExitHandler>() != null:
                target.GetComponent<IPointerExitHandler>().OnPointerExit(pointer);
                break;
            default:
                Console.WriteLine($"{words[1]}: can't {words[0]} it");
                break;
        }
        return true;
    }

    /// <summary>
    /// What the shown pages hold: each active object with its text, input, slider, sprite, colour and position;
    /// a line repeated at once is counted instead of printed again.
    /// </summary>
    public static string Screen(Scene scene)
    {
        var lines = new List<string>();
        foreach (var page in scene.PageManager.pages.Where(p => p.activeInHierarchy))
        {
            lines.Add($"== {page.name} (alpha {page.GetComponent<CanvasGroup>().alpha:0.##})");
            // Skip(1) drops the page, already printed as the heading; Tree yields parents before
            // children, so the indentation reads as a tree.
            foreach (var gameObject in Scene.Tree(page).Skip(1).Where(g => g.activeInHierarchy))
            {
                int depth = 0;
                // Counts ancestors below the page: a direct child gets depth 0, a grandchild depth
                // 1 and two spaces.
                for (var t = gameObject.transform.parent; t != page.transform; t = t.parent)
                {
                    depth++;
                }
                lines.Add(new string(' ', 2 * depth) + gameObject.name + Describe(gameObject));
            }
        }
        var screen = new StringBuilder();
        // Collapses runs of identical consecutive lines, indentation included: A, A, A, B prints
        // "A (x3)" then B, and i jumps past the whole run.
        for (int i = 0, repeats; i < lines.Count; i += repeats)
        {
            for (repeats = 1; i + repeats < lines.Count && lines[i + repeats] == lines[i]; repeats++)
            {
            }
            screen.AppendLine(repeats > 1 ? $"{lines[i]} (x{repeats})" : lines[i]);
        }
        return screen.ToString();
    }

    static string Describe(GameObject gameObject)
    {
        var parts = new StringBuilder();
        var white = new Color(1f, 1f, 1f);
        var text = gameObject.GetComponent<TMP_Text>();
        if (text != null)
        {
            parts.Append($" \"{text.text}\" size {text.fontSize:0}").Append(text.color.Equals(white) ? "" : " " + text.color);
        }
        var input = gameObject.GetComponent<TMP_InputField>();
        if (input != null)
        {
            parts.Append($" input \"{input.text}\"");
        }
        var slider = gameObject.GetComponent<Slider>();
        if (slider != null)
        {
            parts.Append(string.Format(CultureInfo.InvariantCulture, " slider {0:0.##} of {1:0.##}..{2:0.##}", slider.value, slider.minValue, slider.maxValue));
        }
        var renderer = gameObject.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            parts.Append($" sprite {renderer.sprite?.name ?? "-"}").Append(renderer.color.Equals(white) ? "" : " " + renderer.color);
        }
        var image = gameObject.GetComponent<Image>();
        if (image != null)
        {
            parts.Append($" image {image.sprite?.name ?? "-"}");
        }
        // Every object has a RectTransform, attached by the GameObject constructor, so no null
        // check is made.
        var transform = gameObject.GetComponent<RectTransform>();
        if (transform.anchoredPosition.magnitude > 0f)
        {
            parts.Append($" at {transform.anchoredPosition}");
        }
        if (!transform.localScale.Equals(new Vector3(1f, 1f, 1f)))
        {
            parts.Append($" scale {transform.localScale}");
        }
        return parts.ToString();
    }
}
