/*
 * Reads commands from standard input and turns each one into held axes, a pressed Rewired button,
 * a UISystem or ChoiceButton call, or a pointer event on an inventory row, then runs frames and
 * prints a text view of the scene. Command and Screen both go through DemoScene.Current and the
 * shown objects under its Canvas, matched by the names DemoScene gives them, and Command also uses
 * MyInputManager.Instance, so DemoScene.Load must run before either. A refused command runs no
 * frames and returns a message; an accepted one runs its frames and returns null, on which Main
 * prints Screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace PELTAVAN.Example
{
    /// <summary>
    /// Plays the engine's part: loads the scene, reads one command a line, runs frames after each and
    /// prints what the screen shows. Ends at the end of its input or when the game quits.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// At EngineLoop's 1/30 s frame this is two seconds of game time, run after every accepted
        /// command.
        /// </summary>
        const int FramesAfterCommand = 60;

        /// <summary>
        /// Case-insensitive, so press interact works too; Pause has no InputActions member, so its
        /// id is written as the number 3.
        /// </summary>
        static readonly Dictionary<string, int> Actions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Interact"] = (int)InputActions.Interact,
            ["DialogContinue"] = (int)InputActions.DialogContinue,
            ["Pause"] = 3
        };

        public static void Main()
        {
            DemoScene.Load();
            Console.WriteLine(Screen());
            string line;
            // Stops at end of input or once Application.Quit has set HasQuit; blank lines are
            // skipped without running frames, which also guarantees that words[0] exists in
            // Command.
            while (!Application.HasQuit && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                Console.WriteLine(Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) ?? Screen());
            }
        }

        /// <summary>Runs one command and its frames; returns a message when the command is refused.</summary>
        public static string Command(string[] words)
        {
            var player = MyInputManager.Instance.Player;
            // Missing or non-numeric words give the fallback: click Choice and click Choice x both
            // pick the first shown Choice.
            int Number(int index, int fallback) => words.Length > index && int.TryParse(words[index], out var n) ? n : fallback;
            var verb = words[0].ToLowerInvariant();
            switch (verb)
            {
                case "move" when words.Length >= 3:
                    // float.Parse throws on a non-number. The axes are held for Number(3, 30)
                    // frames, then zeroed, and the 60 frames below follow, so move 1 0 runs 90
                    // frames in all, 30 of them with the axes held.
                    player.SetAxis((int)InputActions.MoveX, float.Parse(words[1]));
                    player.SetAxis((int)InputActions.MoveY, float.Parse(words[2]));
                    EngineLoop.Run(Number(3, 30));
                    player.SetAxis((int)InputActions.MoveX, 0);
                    player.SetAxis((int)InputActions.MoveY, 0);
                    break;
                case "press" when words.Length >= 2 && Actions.ContainsKey(words[1]):
                    // PressButton makes the button down on the next frame only, so GetButtonDown
                    // is true in the first of the 60 frames run below and false after that.
                    player.PressButton(Actions[words[1]]);
                    break;
                case "click" when words.Length >= 2:
                    // The number counts from 1 over shown objects in screen order; 0, a negative
                    // or a count past the end gives null and the refusal.
                    var button = Shown(words[1]).ElementAtOrDefault(Number(2, 1) - 1);
                    if (button == null)
                        return "No shown button " + string.Join(" ", words.Skip(1));
                    Click(button);
                    break;
                case "point":
                case "away":
                    var row = Shown("ItemRow").ElementAtOrDefault(Number(1, 1) - 1)?.GetComponent<UIInventoryItem>();
                    if (row == null)
                        return "No shown inventory row " + Number(1, 1);
                    // The pointer handlers are given null in place of event data.
                    if (verb == "point")
                        row.OnPointerEnter(null);
                    else
                        row.OnPointerExit(null);
                    break;
                // Unknown verbs, and move or press with missing or unknown words, fall here and
                // run no frames.
                default:
                    return "Commands: move <x> <y> [frames] | press Interact|DialogContinue|Pause | "
                        + "click Start|Yes|No|Exit | click Choice <n> | click Use <n> | point <n> | away <n>";
            }
            EngineLoop.Run(FramesAfterCommand);
            return null;
        }

        static void Click(GameObject button)
        {
            var ui = DemoScene.Current.UI;
            // A shown object with a name not listed here does nothing, though the frames still
            // run.
            switch (button.name)
            {
                case "Start": ui.StartPressed(); break;
                case "Yes": ui.QuitYesPressed(); break;
                case "No": ui.QuitNoPressed(); break;
                case "Exit": ui.ExitPressed(); break;
                case "Choice": button.GetComponent<ChoiceButton>().ChoicePressed(); break;
                case "Use": button.transform.parent.GetComponent<UIInventoryItem>().ActivateInventoryItem(); break;
            }
        }

        /// <summary>The shown objects with the given name, in screen order.</summary>
        public static IEnumerable<GameObject> Shown(string name) =>
            Walk(DemoScene.Current.Canvas).Where(o => o.activeInHierarchy && o.name == name);

        /// <summary>
        /// Pre-order: each object comes before its children, and children come in index order,
        /// which is the screen order that Shown and Screen use.
        /// </summary>
        static IEnumerable<GameObject> Walk(Transform parent) =>
            new[] { parent.gameObject }.Concat(Enumerable.Range(0, parent.childCount).SelectMany(i => Walk(parent.GetChild(i))));

        public static string Screen()
        {
            var scene = DemoScene.Current;
            var screen = new StringBuilder();
            foreach (var shown in Walk(scene.Canvas).Where(o => o.activeInHierarchy))
            {
                // Depth counts every ancestor, so Canvas prints flush and ChatBubble, one level
                // down, gets two spaces.
                int depth = 0;
                for (var parent = shown.transform.parent; parent != null; parent = parent.parent)
                    depth++;
                var text = shown.GetComponent<TextMeshProUGUI>()?.text;
                screen.AppendLine(new string(' ', depth * 2) + shown.name + (string.IsNullOrEmpty(text) ? "" : ": " + text));
            }

            var hero = scene.Hero;
            // Prisoner is checked before Villain; only the Highlight's own activeSelf counts,
            // whatever the state of its parents.
            var target = new[] { scene.Prisoner, scene.Villain }.FirstOrDefault(npc => Walk(npc.transform).Any(o => o.name == "Highlight" && o.activeSelf));
            screen.AppendFormat("Hero at ({0:0.00}, {1:0.00}) facing {2}, {3}; highlighted: {4}", hero.transform.position.x, hero.transform.position.y,
                hero.GetComponent<SpriteRenderer>().flipX ? "right" : "left", hero.GetComponent<Animator>().GetBool("IsWalking") ? "walking" : "idle",
                target?.ID.ToString() ?? "nobody");
            foreach (var speaker in new MonoBehaviour[] { hero, scene.Prisoner, scene.Villain })
            {
                var bubble = Walk(speaker.transform).First(o => o.name == "Bubble");
                // A speaker's line shows only while its bubble's last trigger is Open; the text
                // comes from the last object in the bubble's subtree.
                if (bubble.GetComponent<Animator>().LastTrigger == "Open")
                    screen.AppendLine().Append(speaker.name + " says: " + Walk(bubble.transform).Last().GetComponent<TextMeshProUGUI>().text);
            }
            return screen.ToString();
        }
    }
}
