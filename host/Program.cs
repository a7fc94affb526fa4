using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: builds the scene, then reads lines of "FRAMES [AXIS=VALUE ...] [BUTTON ...]" and runs that
/// many frames of 1/60 s with those axes set and those buttons held, printing a status block after each.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var scene = Scene.Build();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            Run(scene, line, Console.Out);
        }
    }

    public static void Run(Scene scene, string line, TextWriter output)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        var axes = new Dictionary<string, float>();
        var buttons = words.Skip(1).Where(w => !w.Contains('=')).ToList();
        foreach (var word in words.Skip(1).Where(w => w.Contains('=')))
        {
            var parts = word.Split('=');
            if (parts.Length != 2 || parts[0].Length == 0 ||
                !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                output.WriteLine("error: '" + word + "' is not AXIS=VALUE");
                return;
            }
            axes[parts[0]] = value;
        }
        if (!int.TryParse(words[0], out var frames) || frames < 0)
        {
            output.WriteLine("error: '" + words[0] + "' is not a number of frames");
            return;
        }

        foreach (var axis in axes)
        {
            Input.SetAxis(axis.Key, axis.Value);
        }
        buttons.ForEach(b => Input.SetButton(b, true));
        for (var i = 0; i < frames && !Application.quitRequested; i++)
        {
            SceneManager.Step();
        }
        buttons.ForEach(b => Input.SetButton(b, false));
        foreach (var axis in axes)
        {
            Input.SetAxis(axis.Key, 0);
        }
        Print(scene, output);
    }

    static void Print(Scene scene, TextWriter output)
    {
        var game = scene.game;
        output.WriteLine(FormattableString.Invariant($"time {Time.time:0.00}"));
        foreach (var player in game.players)
        {
            var text = "  " + player.name + " " + player.state;
            var leader = player.leader;
            if (leader != null)
            {
                var trail = Trail(leader);
                var status = !leader.isPlaying ? "out" : leader.transform.Find("Pusher").gameObject.activeSelf ? "playing" : "stunned";
                text += $": {leader.gameObject.name} at {leader.transform.position} {status}, trail " +
                    string.Join(" ", Enum.GetValues<Domino.DominoState>().Select(s => trail.Count(d => d.state == s) + " " + s));
                var feedback = FeedbackRegistry.Of(leader);
                if (feedback != null)
                {
                    text += feedback.zombieFeedback.enabled ? ", zombie marker" : FormattableString.Invariant($", idle bar {feedback.remainingFraction:0.00}");
                }
            }
            output.WriteLine(text);
        }
        output.WriteLine("  banners: " + Banner(game.winnerName) + ", " + Banner(game.winMessage) +
            "; draw animation " + (game.noWin.isPlaying ? "played" : "not played") +
            "; zoom on " + (scene.zoom.zoomTarget == null ? "nothing" : scene.zoom.zoomTarget.gameObject.name));
        output.WriteLine("  music: " + string.Join(", ", scene.music.layers.Select((l, i) => FormattableString.Invariant($"layer {i} {l.volume:0.00}"))));
        output.WriteLine("  menu: " + (scene.menu.menuRoot.activeSelf
            ? "open, " + (EventSystem.current.currentSelectedGameObject?.name ?? "nothing") + " selected" : "closed"));
    }

    /// <summary>
    /// The leader's standing trail dominoes, oldest first.
    /// </summary>
    public static List<Domino> Trail(Leader leader) => leader.GetTrailFront() == null ? new List<Domino>() :
        leader.GetTrailFront().transform.parent.Cast<Transform>().Select(t => t.GetComponent<Domino>())
            .Where(d => d.leader == leader).OrderBy(d => d.GetInstanceID()).ToList();

    static string Banner(UISlide banner) =>
        banner.gameObject.activeSelf && banner.image.sprite != null ? banner.image.sprite.name : "hidden";
}
