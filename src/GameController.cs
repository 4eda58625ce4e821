/*
 * Starts a persistent singleton from a Resources prefab before the first scene, then turns a text
 * level into a playable scene. LoadLevel starts a coroutine that measures the grid, picks the
 * first configured scene whose maxSize fits it, loads that scene, waits a few frames, creates a
 * MatchController, and instantiates one prefab per character, centred in the scene's square tile
 * area. Tile definitions are found by character in a static dictionary filled in OnEnable. The
 * static accessors all read through I, so OnEnable must have run before any of them is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    public const float TileSize = 1f;
    /// <summary>
    /// Seconds per game tick; TileController uses it for tween lengths, animation speed and stop
    /// delays.
    /// </summary>
    public const float TickTime = 0.666f;
    private const char _floorTile = '.';
    /// <summary>
    /// Each character's index in this string is the entanglement group number it assigns to the
    /// tile written right after it.
    /// </summary>
    private const string _entanglementGroups = "%";

    public static GameController I { get; private set; }
    /// <summary>
    /// Grid step paired with the Y rotation in degrees that faces that way; grid +y maps to world
    /// -z.
    /// </summary>
    public static IReadOnlyList<System.Tuple<Vector2Int, float>> Directions { get; private set; }

    [SerializeField] private SceneAndSize[] _scenesAndSizes;
    public static IReadOnlyList<SceneAndSize> ScenesAndSizes
    {
        get { return I._scenesAndSizes; }
    }

    [SerializeField] private PredefinedLevel _firstPredefinedLevel;
    public static PredefinedLevel FirstPredefinedLevel
    {
        get { return I._firstPredefinedLevel; }
    }

    [SerializeField] private GameObject _predefinedLevelButton;
    public static GameObject PredefinedLevelButton
    {
        get { return I._predefinedLevelButton; }
    }

    [SerializeField] private GameObject _gameplayUI;

    [SerializeField] private TileDef[] _tileDefs;
    static Dictionary<char, TileDef> _tileDefDict;

    public string userInputLevel;
    public PredefinedLevel userInputPredefinedLevel;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init() {
        // Runs before the first scene loads, so the controller exists in every scene without being
        // placed in one.
        DontDestroyOnLoad(Instantiate(Resources.Load<GameObject>("GameController")));
    }

    public static void RestartMatch() {
        LoadLevel(MatchController.I.level, MatchController.I.predefinedLevel);
    }

    public static void LoadUserInputLevel() {
        LoadLevel(I.userInputLevel, I.userInputPredefinedLevel);
    }

    public static void LoadLevel(PredefinedLevel level) {
        LoadLevel(level.levelStr, level);
    }

    public static void LoadLevel(string level, PredefinedLevel fromPredefined = null) {
        I.StartCoroutine(I.ChangeSceneAndPopulate(level, fromPredefined));
    }

    void OnEnable() {
        // The singleton is set here, so the static accessors fail until this object has been
        // enabled.
        I = this;

        if (string.IsNullOrEmpty(userInputLevel)) {
            // With no stored custom level text, the first predefined level becomes the default
            // custom input.
            userInputLevel = FirstPredefinedLevel.levelStr;
            userInputPredefinedLevel = FirstPredefinedLevel;
        }

        Directions = new Tuple<Vector2Int, float>[] {
            Tuple.Create(new Vector2Int(1, 0), -90f),
            Tuple.Create(new Vector2Int(0, 1), 0f),
            Tuple.Create(new Vector2Int(-1, 0), 90f),
            Tuple.Create(new Vector2Int(0, -1), 180f),
        };

        _tileDefDict = new Dictionary<char, TileDef>();
        foreach (var res in _tileDefs) {
            // When several definitions share a character, the later one in the array wins.
            _tileDefDict[res.levelStrChar] = res;
        }
    }

    IEnumerator ChangeSceneAndPopulate(string level, PredefinedLevel fromPredefined) {
        level = level.Trim();
        var levelByLine = level.Split('\n');
        // Width is the longest trimmed row, not counting entanglement prefixes; for "%ab" the
        // width is 2.
        var levelWidth = levelByLine.Max(a => { return a.Trim().Where(c => { return _entanglementGroups.IndexOf(c) == -1; }).Count(); });
        int iMax = Mathf.Max(levelByLine.Length, levelWidth);

        string sceneName = "";
        int tileLength = 0;
        // Takes the first entry whose maxSize is at least the larger grid dimension, so array
        // order decides between sizes that both fit.
        for (var i = 0; i != ScenesAndSizes.Count; ++i) {
            var sizeData = ScenesAndSizes[i];
            if (iMax <= sizeData.maxSize) {
                sceneName = sizeData.sceneName;
                tileLength = sizeData.maxSize;
                break;
            }
        }
        // No scene is big enough, so the level is quietly not loaded.
        if (sceneName == "") {
            yield break;
        }

        SceneManager.LoadScene(sceneName);

        // LoadScene finishes on a later frame, so these waits keep the objects below from being
        // created in the outgoing scene.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Centres the grid in the scene's area: with tileLength 8 and width 5, xOffset is 1.5.
        var xOffset = (tileLength - levelWidth) / 2f;
        var yOffset = (tileLength - levelByLine.Length) / 2f;
        var matchCtrl = new GameObject() { name = "MatchController" }.AddComponent<MatchController>();
        matchCtrl.level = level;
        matchCtrl.predefinedLevel = fromPredefined;
        matchCtrl.tileOffset = new Vector2(xOffset, yOffset);

        Instantiate(_gameplayUI);

        // A fixed seed makes prefab variants and rotations come out the same on every load of the
        // same level.
        UnityEngine.Random.InitState(1);
        int entGroup = -1;

        for (var y = 0; y != levelByLine.Length; ++y) {
            int entanglementGroupCharCountSoFar = 0;
            // The bound shrinks as prefix characters are consumed, so x stays a grid column. For
            // "%ab": x=0 reads '%', sets group 0, steps x back to -1 and the count to 1; x=0 then
            // reads 'a' at string index 1, and x=1 reads 'b'.
            for (var x = 0; x != levelByLine[y].Length - entanglementGroupCharCountSoFar; ++x) {
                var c = char.ToLower(levelByLine[y][x + entanglementGroupCharCountSoFar]);
                // A stray carriage return from Windows line endings is skipped.
                if (c == '\r') continue;

                // Only one prefix is taken per tile; a second prefix character while a group is
                // pending is read as a tile.
                if (entGroup == -1) {
                    entGroup = _entanglementGroups.IndexOf(c);
                    if (entGroup != -1) {
                        x--;
                        entanglementGroupCharCountSoFar++;
                        continue;
                    }
                }

                var xP = xOffset + x;
                var yP = yOffset + y;

                // Characters without a definition fall back to the floor definition.
                var def = _tileDefDict[_tileDefDict.ContainsKey(c) ? c : _floorTile];
                var tilePrefabs = def.tilePrefabs;

                if (c != _floorTile) {
                    var tileCtrl = Instantiate(tilePrefabs[UnityEngine.Random.Range(0, tilePrefabs.Length)],
                        new Vector3(xP * TileSize, 0 * TileSize, -yP * TileSize),
                        Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0))
                        .GetComponent<TileController>();

                    if (entGroup != -1) {
                        tileCtrl.entanglementGroup = entGroup;
                        // The pending group goes to this one tile only.
                        entGroup = -1;
                    }

                    tileCtrl.ReadyToRegister();
                } else {
                    // A group prefix in front of a floor cell is dropped.
                    entGroup = -1;
                }

                // A floor piece goes under floor cells and under tiles whose definition asks for
                // one.
                if (c == _floorTile || def.needsFloor) {
                    var floorPrefabs = _tileDefDict[_floorTile].tilePrefabs;
                    Instantiate(floorPrefabs[UnityEngine.Random.Range(0, floorPrefabs.Length)],
                        new Vector3(xP * TileSize, 0 * TileSize, -yP * TileSize),
                        Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0))
                        .GetComponent<TileController>().ReadyToRegister();
                }
            }
        }
    }
}
