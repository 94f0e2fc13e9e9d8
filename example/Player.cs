// The Unity player's part: starts a chapter scene at a map node, turns each line that the player types into
// keys, clicks, hovers or slider moves, runs the frames, and draws the screen as text.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One play session: Start sets it up, Do applies one typed action and returns the redrawn screen,
/// and Over tells the caller when to stop.
/// </summary>
public class Player
{
    /// <summary>
    /// The EventTrigger last entered by hover, kept so the next hover can send it a pointer exit
    /// first.
    /// </summary>
    EventTrigger hovered;

    // Opens the chapter scene at the map node, as the map scene would; without one, at the saved current node
    public static Player Start(string mapNodeId)
    {
        // Engine state is reset and the scenes registered before anything loads, so LoadScene
        // below finds "ChapterN".
        Engine.Reset();
        ChapterScene.Register();
        // Its Awake sets ProgressionManager.I and reads progress.json, so the save is ready on the
        // next line.
        new GameObject("ProgressionManager", typeof(ProgressionManager));
        if (mapNodeId != null) ProgressionManager.I.save.currentMapNodeId = mapNodeId;

        // Only Chapter1 to Chapter5 with a numeric level match: "Chapter3_Level2" loads Chapter3,
        // while "Chapter6_Level1" returns null.
        Match chapter = Regex.Match(ProgressionManager.I.save.currentMapNodeId, @"^Chapter([1-5])_Level\d+$");
        if (!chapter.Success) return null;
        SceneManager.LoadScene("Chapter" + chapter.Groups[1].Value);
        // One frame lets the loaded scene start before the first second of play.
        Engine.RunFrame();
        var player = new Player();
        player.Run(1f);
        return player;
    }

    // The run is over once the game quits or leaves the chapter scenes (for the map or the menu)
    public bool Over => Engine.quitRequested || !SceneManager.GetActiveScene().name.StartsWith("Chapter");

    public string Do(string line)
    {
        // At most two pieces, the verb and the rest, so "type cat dog" keeps "cat dog" as one
        // argument; Trim removes spaces left between them.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
        string arg = words.Length > 1 ? words[1].Trim() : "";
        // Each action runs one second of frames unless wait sets another length.
        float seconds = 1f;
        string note = null;
        switch (verb)
        {
            case "": break;
            case "type": Engine.TypeCharacters(arg); break;
            case "enter": Engine.PressKey(KeyCode.Return); break;
            case "space": Engine.PressKey(KeyCode.Space); break;
            case "tab": Engine.PressKey(KeyCode.Tab); break;
            case "backspace": Engine.PressKey(KeyCode.Backspace); break;
            case "click": note = Click(arg); break;
            case "hover": note = Hover(arg); break;
            case "set": note = SetSlider(arg); break;
            // A failed parse sets the note, so no frames run.
            case "wait": if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) note = "wait needs seconds"; break;
            default: note = "Unknown action: " + verb; break;
        }
        // Any note means the action failed or was unknown, and game time does not advance.
        if (note == null) Run(seconds);
        return (note != null ? note + "\n" : "") + Screen();
    }

    // Frames run on while game time is stopped (pause, help, defeat)
    void Run(float seconds)
    {
        // At least one frame, even for "wait 0"; other lengths round to the nearest whole number
        // of frames.
        int frames = Math.Max(1, (int)Math.Round(seconds / Engine.frameTime));
        // Stops early once the run is Over, so no frames run after leaving the chapter or
        // quitting.
        for (int i = 0; i < frames && !Over; i++) Engine.RunFrame();
    }

    string Click(string name)
    {
        // Scene buttons are tried first; Engine.gui labels are searched only when no button has
        // that name.
        Button button = Find<Button>(name);
        if (button != null)
        {
            if (!button.interactable) return name + " can't be clicked now";
            button.Click();
            return null;
        }
        // Labels are stored as "[Name]" and matched ignoring case; the brackets are stripped
        // before ClickGUI.
        string label = Engine.gui.FirstOrDefault(g => g.Equals("[" + name + "]", StringComparison.OrdinalIgnoreCase));
        if (label == null) return "No button " + name + " on the screen";
        Engine.ClickGUI(label.Substring(1, label.Length - 2));
        return null;
    }

    string Hover(string name)
    {
        var eventData = new PointerEventData(EventSystem.current);
        // The previous target always gets an exit first, and a hover with no name only clears it.
        if (hovered) hovered.OnPointerExit(eventData);
        hovered = name == "" ? null : Find<EventTrigger>(name);
        if (hovered) hovered.OnPointerEnter(eventData);
        else if (name != "") return "Nothing to hover named " + name;
        return null;
    }

    string SetSlider(string arg)
    {
        // "set MusicVolume 0.5" gives the name and the value; the invariant culture makes the dot
        // the decimal mark on every machine.
        string[] parts = arg.Split(' ');
        Slider slider = Find<Slider>(parts[0]);
        if (slider == null || parts.Length < 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        {
            return "set needs a slider on the screen and a value";
        }
        slider.value = value;
        return null;
    }

    // A component on a visible object with that name
    static T Find<T>(string name) where T : Component =>
        SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<T>())
            .FirstOrDefault(c => c.name.Equals(name, StringComparison.OrdinalIgnoreCase));

    public string Screen()
    {
        var screen = new StringBuilder();
        // After leaving the chapter scenes, prints the scene reached and the saved progress
        // instead of objects.
        if (Over)
        {
            SaveData save = ProgressionManager.I.save;
            return $"Left for {SceneManager.GetActiveScene().name}{(Engine.quitRequested ? " (quit)" : "")}. Progress: at {save.currentMapNodeId}, " +
                $"unlocked {string.Join(", ", save.unlockedLevels)}; completed {string.Join(", ", save.completedLevels)}\n";
        }
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) Draw(root.transform, screen);
        // GUI labels go on one line after the scene objects.
        if (Engine.gui.Count > 0) screen.AppendLine(string.Join(" ", Engine.gui));
        return screen.ToString();
    }

    // Texts, buttons, sliders, pictures and playing sounds of the visible objects; tiles as rows of letters
    static void Draw(Transform t, StringBuilder screen)
    {
        GameObject go = t.gameObject;
        // activeSelf is checked at every level of the recursion, so an inactive object hides its
        // whole subtree.
        if (!go.activeSelf) return;
        var text = go.GetComponent<TextMeshProUGUI>();
        // Near-transparent texts count as hidden, and the extra lines of a multi-line text are
        // indented four spaces.
        if (text && text.text.Trim() != "" && text.alpha > 0.05f)
        {
            screen.AppendLine($"{go.name}: {text.text.Trim().Replace("\n", "\n    ")}{ColorName(text.color)}");
        }
        var button = go.GetComponent<Button>();
        if (button) screen.AppendLine($"[{go.name}]{(button.interactable ? "" : " (can't click)")}");
        var slider = go.GetComponent<Slider>();
        if (slider) screen.AppendLine($"{go.name} = {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}");
        // An Image sprite takes precedence over a SpriteRenderer sprite.
        Sprite picture = go.GetComponent<Image>()?.sprite ?? go.GetComponent<SpriteRenderer>()?.sprite;
        if (picture) screen.AppendLine($"{go.name}: <{picture.name}>");
        var source = go.GetComponent<AudioSource>();
        if (source && source.isPlaying) screen.AppendLine($"{go.name} plays {source.clip.name}");

        // Only direct, active tile children are collected and printed as one row, such as "Grid: C
        // A* T", where the star marks an enabled outline.
        var tiles = t.Cast<Transform>().Select(c => c.GetComponent<TileController>()).Where(tile => tile && tile.gameObject.activeSelf).ToList();
        if (tiles.Count > 0)
        {
            screen.AppendLine($"{go.name}: {string.Join(" ", tiles.Select(tile => tile.MyLetter + (tile.outline.enabled ? "*" : "")))}");
        }
        foreach (Transform child in t)
        {
            // Tiles are skipped here so their letter texts are not printed a second time.
            if (!child.GetComponent<TileController>()) Draw(child, screen);
        }
    }

    static string ColorName(Color c)
    {
        // Compares exactly against the three named colors; any other color adds nothing.
        if (c == Color.red) return " (red)";
        if (c == Color.yellow) return " (yellow)";
        if (c == Color.green) return " (green)";
        return "";
    }
}
