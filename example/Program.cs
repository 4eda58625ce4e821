/*
 * Runs the game from standard input. The static constructor registers the built assets and records
 * every AudioSource that plays, and Boot opens the Menu scene. Do turns each later line into a
 * button press, text entry, pointer move or click on a grid cell, or a wait, then runs frames.
 * Screen prints a text snapshot: scene, level text, grid, HUD state, button labels and the sounds
 * heard since the last snapshot. _hovered keeps the pointed-at tile between commands so that enter
 * and exit messages pair up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part: boots the game on the stand-in engine as Unity would, then takes one command a
/// line and prints what the screen shows.
/// </summary>
public static class Program
{
    const string _usage = "usage: press NAME | type TEXT (| for a line break) | hover X Y | click X Y | wait SECONDS";
    /// <summary>
    /// Game time each command is given to take effect, as a player would take between two.
    /// </summary>
    const float _settle = 0.2f;
    /// <summary>
    /// Filled by the AudioSource.played hook and cleared by Boot and after each snapshot, so a
    /// screen lists only the sounds since the previous one.
    /// </summary>
    static readonly List<string> _sounds = new List<string>();
    /// <summary>
    /// The tile under the pointer, or null; the Unity-style bool test treats a tile destroyed since
    /// then as gone, so it gets no OnMouseExit.
    /// </summary>
    static TileController _hovered;

    static Program() {
        Assets.Register();
        AudioSource.played += source => _sounds.Add(source.name);
    }

    static void Main() {
        Console.Write(Boot());
        string line;
        while ((line = Console.ReadLine()) != null) { Console.Write("> " + line + "\n" + Do(line)); }
    }

    public static string Boot() {
        _sounds.Clear();
        Host.Boot(typeof(GameController).Assembly, "Menu");
        Host.Run(_settle);
        return Screen();
    }

    public static string Do(string line) {
        // Splits into at most two parts, so type keeps its spaces; a line with no space gives an
        // empty argument, which makes hover and click fail their two-number check.
        var words = line.Trim().Split(' ', 2);
        var arg = words.Length == 2 ? words[1] : "";
        var xy = arg.Split(' ');
        var ok = words[0] switch {
            "press" => Press(arg),
            "type" => TypeIn(arg.Replace('|', '\n')),
            "hover" or "click" => xy.Length == 2 && int.TryParse(xy[0], out var x) && int.TryParse(xy[1], out var y)
                && Point(new Vector2Int(x, y), words[0] == "click"),
            "wait" => float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && Wait(seconds),
            _ => false,
        };
        if (!ok) { return _usage + "\n"; }
        // Wait runs its own frames and gets no extra settle: wait 1 is round(1 / 0.02) = 50
        // frames.
        if (words[0] != "wait") { Host.Run(_settle); }
        return Screen();
    }

    static bool Press(string name) {
        var button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => Label(b) == name || b.name == name);
        if (button == null) { return false; }
        // Enter is sent before click, as a real pointer arrives first; only handlers on the
        // button's own object receive them.
        foreach (var h in button.GetComponents<IPointerEnterHandler>()) { h.OnPointerEnter(new PointerEventData()); }
        foreach (var h in button.GetComponents<IPointerClickHandler>()) { h.OnPointerClick(new PointerEventData()); }
        return true;
    }

    static bool TypeIn(string text) {
        var field = Field();
        if (field == null) { return false; }
        field.text = text;
        return true;
    }

    /// <summary>
    /// Moves the mouse onto the cell, leaving the one it was on, and presses there for a click.
    /// </summary>
    static bool Point(Vector2Int cell, bool click) {
        if (!MatchController.I) { return false; }
        // An empty cell has no entry in Tiles, so the lookup falls back to the TileController
        // whose Pos is that cell. Outside the grid the tile is null, nothing is entered or
        // clicked, and the command still counts.
        var tile = MatchController.Tiles.TryGetValue(cell, out var t) ? t.tileCtrl : TileAt(cell);
        if (tile != _hovered) {
            if (_hovered) { _hovered.SendMessageUpwards("OnMouseExit"); }
            _hovered = tile;
            tile?.SendMessageUpwards("OnMouseEnter");
        }
        if (click) { tile?.SendMessageUpwards("OnMouseDown"); }
        return true;
    }

    static bool Wait(float seconds) {
        Host.Run(seconds);
        return true;
    }

    static TMP_InputField Field() => Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault();

    static TileController TileAt(Vector2Int cell) => Object.FindObjectsOfType<TileController>().FirstOrDefault(c => c.Pos == cell);

    static string Label(Button button) => button.GetComponentInChildren<TextMeshProUGUI>()?.text ?? button.name;

    static string Screen() {
        var s = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
        var field = Field();
        if (field != null) { s.Append("level: " + field.text.Replace("\n", "|") + "\n"); }
        if (MatchController.I) { Grid(s); }
        var ui = Object.FindObjectsOfType<GameplayUIController>().FirstOrDefault();
        if (ui != null) {
            var anim = ui.GetComponent<Animator>();
            s.Append(ui.GetComponentInChildren<TextMeshProUGUI>().text + ", " + (anim.GetBool("VictoryOn") ? "victory" : anim.GetBool("HUDOn") ? "HUD" : "") + "\n");
        }
        s.Append("buttons: " + string.Join(" ", Object.FindObjectsOfType<Button>().Select(Label)) + "\n");
        if (_sounds.Count != 0) { s.Append("sounds: " + string.Join(" ", _sounds) + "\n"); }
        _sounds.Clear();
        return s.ToString();
    }

    /// <summary>
    /// One cell a level character and a mark: * selected, + selectable, = paired, % entangled;
    /// on an empty cell, @ or ^ where a bird or another piece would meet.
    /// </summary>
    static void Grid(StringBuilder s) {
        var tiles = Object.FindObjectsOfType<TileController>();
        // With no tiles, DefaultIfEmpty(-1) gives w = h = 0 and no rows; tiles reaching (3, 2)
        // give a grid 4 wide and 3 high.
        int w = tiles.Select(t => t.Pos.x).DefaultIfEmpty(-1).Max() + 1, h = tiles.Select(t => t.Pos.y).DefaultIfEmpty(-1).Max() + 1;
        for (var y = 0; y != h; ++y) {
            var row = new List<string>();
            for (var x = 0; x != w; ++x) {
                var cell = new Vector2Int(x, y);
                if (MatchController.Tiles.TryGetValue(cell, out var t)) {
                    // A piece counts as entangled when any direct child of an Entanglement holder
                    // is active; this relies on GetComponentsInChildren reaching inactive
                    // children.
                    var particle = t.obj.GetComponentsInChildren<Transform>().Any(c => c.parent?.name == "Entanglement" && c.gameObject.activeSelf);
                    // The level character is the name's first letter, which survives the appended
                    // (Clone). Marks go by priority, so a piece both selected and paired shows as
                    // b*.
                    row.Add(t.obj.name[0] + (t.anim.GetBool("Selected") ? "*" : t.anim.GetBool("Selectable") ? "+" : t.anim.GetBool("Paired") ? "=" : particle ? "%" : " "));
                } else {
                    var anim = TileAt(cell)?.GetComponentInChildren<Animator>();
                    // Two spaces mean no tile; '. ' is a floor that is not a destination.
                    row.Add(anim == null ? "  " : "." + (!anim.GetBool("IsDestination") ? " " : anim.GetBool("IsDestForBird") ? "@" : "^"));
                }
            }
            s.Append(string.Join(" ", row).TrimEnd() + "\n");
        }
    }
}
