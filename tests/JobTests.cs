/*
 * Drives the game end to end through typed commands and checks the text screen it returns. It also
 * puts a few components on bare game objects and tests them directly. Play boots the game, feeds
 * each command to Program.Do and returns the last screen. Custom builds on Play by typing a level
 * string and pressing Play first. Many tests keep calling Program.Do after Play, so later
 * assertions depend on the state left by earlier commands. Parallel test runs are turned off
 * because every test drives the static Program and uses scene-wide lookups.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the game, booted and driven by typed commands as the start does.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Boots the game and plays the commands, giving the screen after the last.
    /// </summary>
    internal static string Play(params string[] commands) {
        var screen = Program.Boot();
        // Each command's screen replaces the one before, so only the screen after the last command
        // is returned.
        foreach (var c in commands) { screen = Program.Do(c); }
        return screen;
    }

    internal static string Custom(string level, params string[] commands) {
        return Play(new[] { "type " + level, "press Play" }.Concat(commands).ToArray());
    }

    [Fact]
    public void StartMakesThePersistentControllersThenOpensTheMenu() {
        Assert.StartsWith("scene: Menu\n", Play());
        Play("press Play");
        // Assert.Single fails on both zero and duplicate instances, so each controller must exist
        // exactly once once play starts.
        Assert.Single(Object.FindObjectsOfType<Tween>());
        Assert.Single(Object.FindObjectsOfType<SoundController>());
        Assert.Single(Object.FindObjectsOfType<MusicController>());
        Assert.Single(Object.FindObjectsOfType<GameController>());
    }

    [Fact]
    public void MenuNumbersTheLevelsAndPlaysTheFieldsLevel() {
        Assert.Contains("buttons: Play 1 2 3\n", Play());
        Assert.Contains("level: g..g|#...|b..b\n", Play("press 2"));
        Assert.Contains("Level: 2, HUD", Play("press 2", "press Play"));
        // Back in the menu, the field shows the last level chosen, and it is still level 2.
        Assert.Contains("level: g..g|#...|b..b\n", Program.Do("press Menu"));
        Assert.Contains("Level: 2, HUD", Program.Do("press Play"));
        // The typed level wins over the level 2 chosen just before, so the HUD names a custom
        // level.
        Assert.Contains("Custom Level, HUD", Play("press 2", "type b..b", "press Play"));
    }

    [Fact]
    public void LevelLoadPutsPiecesOnAGridOfTheFirstSceneThatFits() {
        var screen = Play("press 3", "press Play");
        // Each cell prints as two characters plus a space, and rows end in a newline.
        Assert.Contains("scene: Large\nb% .  .  .  .  b\n.  .  .  .  .  .\no% .  .  .  .  .\n", screen);
        var floors = Object.FindObjectsOfType<TileController>().Where(t => t.Pos == new Vector2Int(5, 0));
        // Cell (5,0) holds a piece, and two TileControllers report that position.
        Assert.Equal(2, floors.Count());
        var look = Object.FindObjectsOfType<TileController>().Select(t => t.transform.rotation).ToArray();
        Program.Do("press Restart");
        // Rotations are compared in find order, so Restart must rebuild every tile with the same
        // orientation.
        Assert.Equal(look, Object.FindObjectsOfType<TileController>().Select(t => t.transform.rotation));
    }

    [Fact]
    public void ClickingAPieceSelectsItAndAWrongClickClearsIt() {
        // On level 1, clicking (0,0) marks it with * and marks the piece it can reach with +.
        Assert.Contains("b* .  .  b+\n", Play("press Play", "click 0 0"));
        // The wrong clicks are an empty cell, the selected piece itself, and the b at (0,2), which
        // has the # at (0,1) in its way.
        foreach (var wrong in new[] { "click 1 0", "click 0 0", "click 0 2" }) {
            var screen = Custom("b..b|#...|b...", "click 0 0", wrong);
            Assert.Contains("b  .  .  b\n#  .  .  .\nb  .  .  .\n", screen);
            Assert.Contains("sounds: ui-error\n", screen);
        }
    }

    [Fact]
    public void HoveringAPieceItCanMeetMarksTheMeetingCells() {
        var screen = Play("press Play", "click 0 0", "hover 3 0");
        Assert.Contains("b* .@ .@ b+\n", screen);
        Assert.Contains("sounds: ui-hover\n", screen);
        // Moving the hover to an empty cell removes the @ marks again.
        Assert.Contains("b* .  .  b+\n", Program.Do("hover 1 0"));
    }

    [Fact]
    public void PiecesWalkToTheirMeetingCellsOneStepATick() {
        Assert.Contains(".  b  .  .  b  .\n", Custom("b....b", "click 0 0", "click 5 0"));
        // After the second click each piece has already stepped once, from columns 0 and 5 to 1
        // and 4. After 0.666 seconds they stand side by side at columns 2 and 3.
        Assert.Contains(".  .  b  b  .  .\n", Program.Do("wait 0.666"));
        // A piece sent off again while it walks leaves its old move and still takes one step a tick.
        var screen = Custom("o...o|.....|.....|.....|.o..b", "click 0 0", "click 4 0", "click 1 0", "click 1 4");
        // The o pieces from (0,0) and (4,0) step to (1,0) and (3,0). The one at (1,0) is then
        // paired with (1,4), so it steps down to (1,1) while its new partner steps up to (1,3).
        Assert.Contains(".  .  .  o  .\n.  o  .  .  .\n.  .  .  .  .\n.  o  .  .  .\n", screen);
    }

    [Fact]
    public void BirdsSideBySidePairAndTheLastPairWins() {
        var screen = Play("press 2", "press Play", "click 0 0", "click 3 0", "wait 1");
        // The g birds meet at columns 1 and 2 and show =, but the HUD stays up because the b pair
        // is still apart.
        Assert.Contains(".  g= g= .\n", screen);
        Assert.Contains("HUD", screen);
        Program.Do("click 0 2");
        // The b birds at (0,2) and (3,2) have two cells between them, so one step each puts them
        // side by side and the level is won without a wait.
        screen = Program.Do("click 3 2");
        Assert.Contains("Level: 2, victory", screen);
        Assert.Contains("sounds: ui-hover ui-click victory\n", screen);
    }

    [Fact]
    public void AnEntangledPieceCopiesTheSteps() {
        var screen = Play("press 3", "press Play", "click 0 0", "click 5 0", "wait 2");
        // The b at (0,0) walks two cells right to (2,0). The o at (0,2), which also shows %, takes
        // the same two steps to (2,2).
        Assert.Contains(".  .  b= b= .  .\n.  .  .  .  .  .\n.  .  o% .  .  .\n", screen);
    }

    [Fact]
    public void GameplayUIShowsTheLevelAndItsButtons() {
        Assert.Contains("Level: 1, HUD\nbuttons: Restart Next Menu\n", Play("press Play"));
        Assert.Contains("Level: 2, HUD", Program.Do("press Next"));
        Program.Do("click 0 0");
        Program.Do("click 3 0");
        Assert.Contains("g  .  .  g\n", Program.Do("press Restart"));
        Assert.Contains("Level: 3, HUD\nbuttons: Restart Menu\n", Program.Do("press Next"));
        Assert.StartsWith("scene: Menu\n", Program.Do("press Menu"));
        Assert.Contains("Custom Level, HUD\nbuttons: Restart Menu\n", Custom("b...b"));
    }

    [Fact]
    public void SoundsArePickedFromTheirPoolByName() {
        Play();
        // A pool name picks one of its clips, whose name starts with the pool name.
        Assert.StartsWith("bird-tweet-", SoundController.Get("bird-tweet").name);
        var (log, stderr) = (new StringWriter(), Console.Error);
        // Console.Error is swapped for a StringWriter so the test can check that the unknown name
        // is reported there.
        Console.SetError(log);
        Assert.Throws<NotSupportedException>(() => SoundController.Get("nope"));
        Console.SetError(stderr);
        Assert.Contains("nope", log.ToString());
        // Pressing a level button plays the hover sound, then the click sound.
        Assert.Contains("sounds: ui-hover ui-click\n", Program.Do("press 1"));
        new GameObject().AddComponent<Sounder>().Play("ui-error");
        Assert.True(SoundController.Get("ui-error").isPlaying);
    }

    [Fact]
    public void MusicPlaysEachSongForItsLengthAndLoops() {
        var first = Play().Contains("song-1") ? "song-1" : "song-2";
        // Length is the first song's duration: song-1 lasts 40 seconds and song-2 lasts 30. So
        // with song-1 first, the waits are 39, then 1, then 30.
        var (second, length) = first == "song-1" ? ("song-2", 40) : ("song-1", 30);
        Assert.DoesNotContain("song", Program.Do("wait " + (length - 1)));
        Assert.Contains("sounds: " + second + "\n", Program.Do("wait 1"));
        Assert.Contains("sounds: " + first + "\n", Program.Do("wait " + (70 - length)));
    }

    [Fact]
    public void OutlinesShowWhileEnabledAndAreRestoredWhenDisabled() {
        var mat = new Material();
        mat.SetFloat("_Outline", 1);
        foreach (var (type, width, color) in new[] {
            (typeof(InteractionHovered), 3f, Color.yellow), (typeof(InteractionSelectable), 3f, Color.green), (typeof(InteractionSelected), 5f, Color.yellow) }) {
            var go = new GameObject();
            var renderer = go.AddComponent<Renderer>();
            renderer.sharedMaterial = mat;
            // AddComponent is generic, so reflection closes it over each outline type in turn.
            var add = typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type);
            var outline = (Behaviour)add.Invoke(go, null);
            // Each outline writes its width and color to the renderer's own material instance.
            Assert.Equal((width, color), (renderer.material.GetFloat("_Outline"), renderer.material.GetColor("_OutlineColor")));
            outline.enabled = false;
            Assert.Equal((1f, default(Color)), (renderer.material.GetFloat("_Outline"), renderer.material.GetColor("_OutlineColor")));
        }
        // The shared material keeps its width of 1, so only the per-renderer copy was changed.
        Assert.Equal(1f, mat.GetFloat("_Outline"));
    }

    [Fact]
    public void AnimationTimeRandomiserStartsEveryLayerAtOneTime() {
        var go = new GameObject();
        var anim = go.AddComponent<Animator>();
        anim.layerCount = 3;
        go.AddComponent<AnimationTimeRandomiser>();
        Host.Frame();
        // After one frame all three layers share a single normalized time, greater than zero and
        // at most one.
        var times = Enumerable.Range(0, 3).Select(i => anim.GetCurrentAnimatorStateInfo(i).normalizedTime).Distinct().ToArray();
        Assert.Single(times);
        Assert.InRange(times[0], 0.0001f, 1);
    }

    [Fact]
    public void EnablerActivatesTheObjectsOfOneGroup() {
        var objs = new[] { new GameObject(), new GameObject(), new GameObject() };
        foreach (var o in objs) { o.SetActive(false); }
        var enabler = new GameObject().AddComponent<Enabler>();
        // The groups field is private, so it is set by reflection. Enable(1) must activate only
        // the two objects of the second group.
        typeof(Enabler).GetField("_groups", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(enabler,
            new[] { new Enabler.Group { objs = new[] { objs[0] } }, new Enabler.Group { objs = new[] { objs[1], objs[2] } } });
        enabler.Enable(1);
        Assert.Equal(new[] { false, true, true }, objs.Select(o => o.activeSelf));
    }

    /// <summary>
    /// Counts the OnMouseDown calls that reach the parent object.
    /// </summary>
    class MouseCatcher : MonoBehaviour
    {
        public int downs;
        void OnMouseDown() { downs++; }
    }

    [Fact]
    public void EventPropagatorForwardsMouseEventsToItsParents() {
        var parent = new GameObject().AddComponent<MouseCatcher>();
        var child = new GameObject();
        child.transform.parent = parent.transform;
        var propagator = child.AddComponent<EventPropagator>();
        // OnMouseDown is a non-public message method, so the test invokes it by reflection the way
        // the engine would.
        typeof(EventPropagator).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(propagator, null);
        Assert.Equal(1, parent.downs);
    }
}
