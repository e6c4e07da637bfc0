// Loads the level and plays it on the engine stand-in from typed commands, one a line (see README).
using System;
using System.Globalization;
using System.Linq;
using Ai;
using Furnitures;
using UnityEngine;

// Parsing and printing go through the invariant culture, so "0.5" reads as a half, and printed
// vectors use '.' on any machine locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
if (args.Length > 0)
{
    // An optional first argument seeds Random, so two runs with the same seed and the same input
    // print the same lines.
    UnityEngine.Random.InitState(int.Parse(args[0]));
}
Level.Load();
StartLevel();

string line;
while ((line = Console.ReadLine()) != null)
{
    // An empty line splits into no words, so FirstOrDefault gives null, and case null skips the
    // line without printing a status.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    UiManager ui = UiManager.Get();
    try
    {
        switch (words.FirstOrDefault())
        {
            case null:
                continue;
            case "resume":
                ui.ResumeGame();
                break;
            case "exit":
                ui.ExitGame();
                // ExitGame is followed by StartLevel, which runs one frame and prints the layout
                // again, as it does after the first load.
                StartLevel();
                break;
            case "volume":
                // Setting the slider value fires the listener that Level wired to it, so the
                // volume goes through the same path as the UI.
                ui.audioSliderRef.value = float.Parse(words[1]);
                break;
            case "dpi":
                ui.dpiSliderRef.value = float.Parse(words[1]);
                break;
            default:
                // The last word is always the frame count; every word before it is a KeyCode name.
                // A lone "-" stands for no keys, and words holding '=' carry axes instead. For
                // example, "W LeftShift mouse=30 16" holds W and LeftShift, sets Mouse X to 30,
                // and runs 16 frames. An axis missing from the line is set back to 0. The keys
                // stay held until the next command replaces them.
                Input.SetKeys(words[..^1].Where(w => w != "-" && !w.Contains('=')).Select(Enum.Parse<KeyCode>).ToArray());
                Input.SetAxis("Mouse X", Axis(words, "mouse="));
                Input.SetAxis("Mouse ScrollWheel", Axis(words, "scroll="));
                for (int frames = int.Parse(words[^1]); frames > 0; frames--)
                {
                    PlayerLoop.Frame();
                }
                break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("unknown command: " + line);
        continue;
    }
    PrintStatus();
}

// Takes the first word with the prefix; when there is none, FirstOrDefault yields 0.
static float Axis(string[] words, string prefix) => words.Where(w => w.StartsWith(prefix)).Select(w => float.Parse(w.Substring(prefix.Length))).FirstOrDefault();

// Uses the Unity Object bool conversion, so a null or destroyed item prints as "nothing".
static string Held(Item item) => item ? item.itemType.ToString() : "nothing";

static void StartLevel()
{
    // One frame runs Awake and Start first, so items are already handed out when the furniture is
    // listed.
    PlayerLoop.Frame();
    foreach (Furniture furniture in UnityEngine.Object.FindObjectsOfType<Furniture>())
    {
        string kind = furniture.interactableType == Utils.InteractableType.ItemHolder ? $"ItemHolder for {furniture.itemTypeHolder}" : furniture.interactableType.ToString();
        Console.WriteLine($"{furniture.gameObject.name}: {kind} at {furniture.transform.position}, item {Held(furniture.item)}");
    }
    foreach (Door door in UnityEngine.Object.FindObjectsOfType<Door>())
    {
        Console.WriteLine($"{door.gameObject.name}: {(door.disableDoorInteractions ? "locked door" : "Door")} at {door.transform.position}");
    }
    Console.WriteLine($"Player: at {PlayerController.Get().transform.position}");
    // Indexing [0] throws if no enabled EnemyAi remains.
    Console.WriteLine($"Enemy: at {UnityEngine.Object.FindObjectsOfType<EnemyAi>()[0].transform.position}");
}

static void PrintStatus()
{
    PlayerController player = PlayerController.Get();
    EnemyAi enemy = UnityEngine.Object.FindObjectsOfType<EnemyAi>()[0];
    UiManager ui = UiManager.Get();
    Furniture reach = player.interactable;
    // Lists the names of the panels whose own active flag is set, in the order pause, win, lose.
    string panels = string.Join(",", new[] { ui.pauseMenuPanel, ui.winPanel, ui.losePanel }.Where(p => p.activeSelf).Select(p => p.name));
    Console.WriteLine(
        $"t={Time.time:F2}s | player {player.transform.position} holding {Held(player.itemHolding)} | reach {(reach ? $"{reach.gameObject.name} health {reach.currentHealth:F2}" : "none")}"
        + $" | enemy {enemy.transform.position} holding {Held(enemy.itemHolding)} | visibility {ui.visibilityMeter.value:F1}"
        + $" | board {TaskManager.Get().taskBoardTextMeshPro.text.TrimEnd().Replace("\n", " /")} | panels {(panels == "" ? "none" : panels)} | timeScale {Time.timeScale}");
}
