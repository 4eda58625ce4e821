/*
 * Builds the game's prefabs and its Menu scene root in code and registers them under the names
 * that the game and Program load, so Register must run before Host.Boot. Each root is made by
 * Host.Prefab, so it stays inactive and only its clones wake. Private serialized fields are filled
 * by reflection through Set, and Instantiate then copies them to every clone. Button and field
 * events use persistent listeners, so each copy calls its own copied controller.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The prefabs, levels and menu scene that the editor would keep as asset files, built in their
/// plainest form and registered by name. Art and sound are blank placeholders.
/// </summary>
public static class Assets
{
    /// <summary>
    /// One material for all tile models, made once; reading a Renderer.material gives a copy that
    /// carries these outline values.
    /// </summary>
    static readonly Material _outline = Outline();

    public static void Register() {
        Resources.Register("SoundController", Sounds());
        Resources.Register("MusicController", Music());
        Resources.Register("GameController", Game());
        SceneManager.Register("Menu", Menu());
    }

    static GameObject Game() {
        var go = Host.Prefab("GameController");
        var game = go.AddComponent<GameController>();
        // One definition per level character; only b and g carry a pair group (0 and 1), and the
        // floor '.' is the only one that handles input only.
        Set(game, "_tileDefs", new[] {
            Def('.', false, Tile(".", false, true)),
            Def('b', true, Tile("b", true, pairGroup: 0)),
            Def('g', true, Tile("g", true, pairGroup: 1)),
            Def('#', false, Tile("#", false)),
            Def('o', true, Tile("o", true)),
        });
        Set(game, "_scenesAndSizes", new[] {
            new SceneAndSize { sceneName = "Small", maxSize = 5 },
            new SceneAndSize { sceneName = "Large", maxSize = 9 },
        });
        // Three levels, with Level 1 first and each linked to the next by Levels.
        Set(game, "_firstPredefinedLevel", Levels("b..b", "g..g\n#...\nb..b", "%b....b\n......\n%o....."));
        var button = NewButton(Host.Prefab("LevelButton"));
        // The caption goes on a child, which is where Program's Label looks for it.
        Child(button.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        Set(game, "_predefinedLevelButton", button.gameObject);
        Set(game, "_gameplayUI", GameplayUI());
        return go;
    }

    static TileDef Def(char c, bool needsFloor, GameObject prefab) {
        return new TileDef { levelStrChar = c, tilePrefabs = new[] { prefab }, needsFloor = needsFloor };
    }

    /// <summary>
    /// A piece named by its level character, with a model and one inactive particle for each
    /// entanglement group.
    /// </summary>
    static GameObject Tile(string c, bool canMove, bool inputHandlingOnly = false, int pairGroup = -1) {
        var go = Host.Prefab(c);
        var model = Child(go, "Model");
        model.AddComponent<Animator>();
        model.AddComponent<AnimationTimeRandomiser>();
        model.AddComponent<Renderer>().sharedMaterial = _outline;
        var particles = Child(go, "Entanglement");
        // Starts inactive; Program's grid shows % for a piece only once a child of its
        // Entanglement holder is active.
        Child(particles, "%").SetActive(false);
        var tile = go.AddComponent<TileController>();
        tile.canMove = canMove;
        Set(tile, "_inputHandlingOnly", inputHandlingOnly);
        Set(tile, "_entanglementParticleContainer", particles.transform);
        if (pairGroup != -1) { go.AddComponent<ToBePaired>().pairGroup = pairGroup; }
        return go;
    }

    static Material Outline() {
        var mat = new Material();
        mat.SetFloat("_Outline", 1);
        mat.SetColor("_OutlineColor", new Color(0, 0, 0, 1));
        return mat;
    }

    /// <summary>
    /// Built from the last string backwards so each level can link to the next. For two strings,
    /// Level 2 is made with no next, then Level 1 pointing at it; no strings give null.
    /// </summary>
    static PredefinedLevel Levels(params string[] levelStrs) {
        PredefinedLevel next = null;
        for (var i = levelStrs.Length - 1; i != -1; --i) {
            next = new PredefinedLevel { name = "Level " + (i + 1), levelStr = levelStrs[i], nextLevel = next };
        }
        return next;
    }

    static GameObject GameplayUI() {
        var go = Host.Prefab("GameplayUI");
        go.AddComponent<Animator>();
        var ui = go.AddComponent<GameplayUIController>();
        Set(ui, "_levelText", Child(go, "LevelText").AddComponent<TextMeshProUGUI>());
        // Persistent listeners are remapped on copy, so the scene's Restart button calls the
        // cloned GameplayUIController, not the prefab's.
        NewButton(Child(go, "Restart")).onClick.AddPersistentListener(ui, u => u.Restart());
        var next = NewButton(Child(go, "Next"));
        next.onClick.AddPersistentListener(ui, u => u.NextLevel());
        Set(ui, "_nextButton", next.gameObject);
        NewButton(Child(go, "Menu")).onClick.AddPersistentListener(ui, u => u.ReturnToMenu());
        return go;
    }

    static GameObject Menu() {
        var go = Host.Prefab("Menu");
        var menu = go.AddComponent<MenuController>();
        Set(menu, "_predefinedLevelGrid", Child(go, "Levels").transform);
        var field = Child(go, "Level").AddComponent<TMP_InputField>();
        // Setting the field's text calls OnLevelTextChanged on the menu clone, but only when the
        // text actually changes.
        field.onValueChanged.AddPersistentListener(menu, m => m.OnLevelTextChanged());
        Set(menu, "_level", field);
        NewButton(Child(go, "Play")).onClick.AddPersistentListener(menu, m => m.PasteAndPlay());
        return go;
    }

    static GameObject Sounds() {
        var go = Host.Prefab("SoundController");
        foreach (var name in new[] { "ui-hover", "ui-click", "ui-error", "victory", "bird-tweet-1", "bird-tweet-2" }) {
            // No clip is set; Program records these object names when they play.
            Child(go, name).AddComponent<AudioSource>();
        }
        go.AddComponent<SoundController>();
        return go;
    }

    static GameObject Music() {
        var go = Host.Prefab("MusicController");
        foreach (var (name, seconds) in new[] { ("song-1", 40), ("song-2", 30) }) {
            // Seconds × 44100 samples at 44100 a second, so song-1 lasts 40 s and song-2 lasts 30
            // s.
            Child(go, name).AddComponent<AudioSource>().clip = AudioClip.Create(name, seconds * 44100, 2, 44100, false);
        }
        go.AddComponent<MusicController>();
        return go;
    }

    static Button NewButton(GameObject go) {
        go.AddComponent<ButtonSounds>();
        return go.AddComponent<Button>();
    }

    static GameObject Child(GameObject parent, string name) {
        var go = new GameObject(name);
        // Under a prefab root the child also stays asleep, since its holder is inactive.
        go.transform.parent = parent.transform;
        return go;
    }

    // Fills a private [SerializeField] field by its name, as the engine's loader does.
    static void Set(object target, string field, object value) {
        // A misspelt name, or a private field declared on a base class, gives null from GetField
        // and throws here.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
