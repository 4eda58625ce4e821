/*
 * Checks the board rules on custom levels started through JobTests.Custom, and reads tiles
 * straight from MatchController.Tiles by grid position.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static JobTests;

/// <summary>
/// The rules that the jobs rest on, grouped.
/// </summary>
public class RuleTests
{
    static TileController At(int x, int y) => MatchController.Tiles[new Vector2Int(x, y)].tileCtrl;

    [Fact]
    public void PathsAreClearOnlyInLineWithAnEmptyCellBetween() {
        Custom("bg.o..b|.......|.......|.......|o......");
        // The four false and true cases: (0,0) and (1,0) are adjacent, (1,0) and (0,4) are not in
        // line, and the g at (1,0) blocks (0,0) from (3,0). Only (3,0) and (6,0) have empty cells
        // between them.
        Assert.False(MatchController.PathIsClearBetween(At(0, 0), At(1, 0)));
        Assert.False(MatchController.PathIsClearBetween(At(1, 0), At(0, 4)));
        Assert.False(MatchController.PathIsClearBetween(At(0, 0), At(3, 0)));
        Assert.True(MatchController.PathIsClearBetween(At(3, 0), At(6, 0)));
    }

    [Fact]
    public void MeetingPointsSplitTheGap() {
        Custom("bg.o..b|.......|.......|.......|o......");
        var cases = new[] {
            (At(3, 0), At(6, 0), new Vector2Int(4, 0), new Vector2Int(5, 0)),
            (At(0, 0), At(0, 4), new Vector2Int(0, 2), new Vector2Int(0, 3)),
            (At(1, 0), At(3, 0), new Vector2Int(2, 0), new Vector2Int(3, 0)),
        };
        // The gap is split between the two pieces. From (0,0) to (0,4) the three empty rows give
        // (0,2) and (0,3). The single gap cell between (1,0) and (3,0) gives (2,0) and leaves
        // (3,0) in place.
        foreach (var (a, b, pa, pb) in cases) { Assert.Equal(Tuple.Create(pa, pb), MatchController.FindMeetingPoints(a, b)); }
    }

    [Fact]
    public void OnlyBirdsOfOneGroupPairAndPartedPairsCountAgain() {
        Assert.Contains("HUD", Custom("bg"));
        Assert.Contains("victory", Custom("o..#"));
        // Sending the b at (1,0) toward the o at (4,0) parts it from the b at (0,0), whose
        // pairedWith is then null. The level stays unwon after the g birds meet, because that b is
        // alone again.
        Custom("bb..o|g..g.", "wait 1", "click 1 0", "click 4 0", "wait 1");
        Assert.Null(At(0, 0).GetComponent<ToBePaired>().pairedWith);
        Assert.Contains("HUD", Program.Do("click 0 1"));
        Program.Do("click 3 1");
        Assert.Contains(".  g= g= .  .\nCustom Level, HUD", Program.Do("wait 1"));
    }

    [Fact]
    public void APieceInTheWayStopsBothMovers() {
        var screen = Custom("..o..b|......|o...o.|......|..o..b", "click 0 2", "click 4 2", "click 2 0", "click 2 4", "wait 2");
        // The first pair ends on (2,2) and (3,2). The second pair's path runs through (2,2), so
        // its pieces stay in rows 0 and 4 and neither is left moving.
        Assert.Contains(".  .  o  .  .  b\n.  .  .  .  .  .\n.  .  o  o  .  .\n.  .  .  .  .  .\n.  .  o  .  .  b\n", screen);
        Assert.False(At(2, 0).Moving || At(2, 4).Moving);
    }

    [Fact]
    public void AnEntangledCopyIsSkippedWhereItsNextCellIsTaken() {
        // The b at (0,0) walks right, but the o at (0,1) stays put because (1,1) next to it is
        // taken.
        Assert.Contains("b= b= .\no% o  .  .  .\n", Custom("%b...b|%oo...", "click 0 0", "click 4 0", "wait 2"));
    }

    [Fact]
    public void LevelStringsAreParsedCellByCell() {
        // CRLF separates rows like '|'. The z cell at (0,2) gets a tile object but no entry in
        // Tiles.
        var screen = Custom("%b..b\r\n%.o..\r\nz...");
        Assert.Contains("b% .  .  b\n.  o  .  .\n.  .  .  .\n", screen);
        Assert.Equal(new Vector3(0.5f, 0, -1), At(0, 0).transform.position);
        Assert.Equal(1, Object.FindObjectsOfType<TileController>().Count(t => t.Pos == new Vector2Int(0, 2)));
        Assert.False(MatchController.Tiles.ContainsKey(new Vector2Int(0, 2)));
        // A row of ten cells loads no level, so the screen stays on the menu.
        Assert.StartsWith("scene: Menu\n", Custom(".........."));
    }

    [Fact]
    public void TweenEndsExactlyOnItsEndValue() {
        Play();
        var last = 0f;
        // A 0.05 second tween run for 0.1 seconds must leave its last reported value at exactly 1.
        Tween.Go(0, 1, 0.05f, v => last = v);
        Host.Run(0.1f);
        Assert.Equal(1f, last);
    }
}
