/*
 * Keeps a singleton registry of tiles keyed by grid position and handles hover and click selection
 * of movable tiles. A second click launches both tiles toward meeting points. It also counts
 * ToBePaired tiles that are still unpaired, and victory is reached when that count hits zero.
 * Tiles report themselves through RegisterTile, DeregisterTile and MoveTile, and CheckForPair
 * links adjacent tiles that share a pair group. Count changes only set a dirty flag, so Update
 * raises onMatchStateChanged on a later frame; Update also fires onTick every
 * GameController.TickTime. The static accessors read through I, so an enabled instance must exist
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random=UnityEngine.Random;

public class MatchController : MonoBehaviour {
	/// <summary>
	/// Holds a tile's GameObject, controller, child Animator and ToBePaired component, all gathered
	/// in the constructor; tbp is null when the tile has no ToBePaired.
	/// </summary>
	[SerializeField] public struct Tile {
		public GameObject obj;
		public TileController tileCtrl;
		public Animator anim;
		public ToBePaired tbp;

		public Tile(TileController tile) {
			obj = tile.gameObject;
			tileCtrl = tile;
			anim = obj.GetComponentInChildren<Animator>();
			tbp = tile.GetComponent<ToBePaired>();
		}
	}

	public static event Action onMatchStateChanged;
	/// <summary>
	/// Static flag set by the NumToBePaired setter and cleared by Update, so listeners are told at
	/// most once per frame however many changes happen.
	/// </summary>
	static bool _matchStateDirty = false;

	public static event Action onTileSelected;
	public static event Action onTileSelectionCleared;

	/// <summary>
	/// Payload is ((selected tile, its meeting point), (hovered tile, its meeting point)), in the
	/// order FindMeetingPoints returns them.
	/// </summary>
	public static event Action<Tuple<Tuple<TileController, Vector2Int>, Tuple<TileController, Vector2Int>>> onTileHoverCanMeet;
	public static event Action onTileHoverExit;

	public static event Action onTick;

	public static bool AcceptInput { get { return !IsVictory; } }
	/// <summary>
	/// Also true when no ToBePaired tiles are registered, since the count then stays 0.
	/// </summary>
	public static bool IsVictory { get { return I._numToBePaired == 0; } }
	public static IReadOnlyDictionary<Vector2Int, Tile> Tiles { get { return I._tiles; } }
	public static TileController SelectedTile { get { return I._movingFrom?.tileCtrl; } }
	
	[HideInInspector] public string level = null;
	[HideInInspector] public PredefinedLevel predefinedLevel = null;
	[HideInInspector] public Vector2 tileOffset;

	public static MatchController I { get; private set; }

	static int NumToBePaired {
		get {
			return I._numToBePaired;
		}
		set {
			I._numToBePaired = value;
			_matchStateDirty = true;
		}
	}

	/// <summary>
	/// Survives OnEnable, which clears _tiles and re-registers every tile from this list.
	/// </summary>
	List<TileController> _tilesSetRaw = new List<TileController>();
	Dictionary<Vector2Int, Tile> _tiles = new Dictionary<Vector2Int, Tile>();
	int _numToBePaired;

	/// <summary>
	/// Group id to member tiles; -1 means no group, and a group is removed once its last tile
	/// deregisters.
	/// </summary>
	Dictionary<int, List<TileController>> _entanglementGroups = new Dictionary<int, List<TileController>>();

	TileController _hoveredCtrl;

	/// <summary>
	/// Currently selected tile, or null when nothing is selected.
	/// </summary>
	Tile? _movingFrom;

	float _nextTickAfter;

	/// <summary>
	/// A second tile at an occupied Pos is logged and ignored before any collection is touched.
	/// </summary>
	public static void RegisterTile(TileController tileCtrl) {
		var tile = new Tile(tileCtrl);

		if(I._tiles.ContainsKey(tileCtrl.Pos)) {
			Debug.LogError("RegisterTile called on top of another tile: " + tileCtrl.Pos);
			return;
		}

		I._tilesSetRaw.Add(tileCtrl);
		I._tiles.Add(tileCtrl.Pos, tile);

		if(tileCtrl.entanglementGroup != -1) {
			if(!I._entanglementGroups.ContainsKey(tileCtrl.entanglementGroup)) {
				I._entanglementGroups[tileCtrl.entanglementGroup] = new List<TileController>();
			}
			I._entanglementGroups[tileCtrl.entanglementGroup].Add(tileCtrl);
		}

		// The count rises by one before pairing is tried: with one unpaired neighbour of the same
		// group, a count of 1 becomes 2 and then CheckForPair takes it to 0.
		if(tile.tbp) {
			NumToBePaired++;
			CheckForPair(tile);
		}
	}

	public static void DeregisterTile(TileController tileCtrl) {
		if(I == null) {
			return;
		}

		var tile = new Tile(tileCtrl);

		if(!I._tiles.ContainsKey(tileCtrl.Pos)) {
			Debug.LogError("DeregisterTile didn't find registered tile: " + tileCtrl.Pos);
			return;
		}

		I._tilesSetRaw.Remove(tileCtrl);
		I._tiles.Remove(tileCtrl.Pos);

		if(tileCtrl.entanglementGroup != -1) {
			var group = I._entanglementGroups[tileCtrl.entanglementGroup];
			group.Remove(tileCtrl);
			if(group.Count == 0) {
				I._entanglementGroups.Remove(tileCtrl.entanglementGroup);
			}
		}

		// ClearPair is given the partner and breaks both links, adding 2; removing this tile then
		// subtracts 1. A count of 0 with this tile paired thus ends at 1, the partner now
		// unpaired.
		if(tile.tbp != null) {
			ClearPair(tile.tbp.pairedWith);
			NumToBePaired--;
		}
	}

	public static void MoveTile(Vector2Int from, Vector2Int to) {
		if(!I._tiles.ContainsKey(from)) {
			Debug.LogError("MoveTile didn't find requested tile from: " + from);
			return;
		}
		if(I._tiles.ContainsKey(to)) {
			Debug.LogError("MoveTile tried to move ontop of another tile at: " + to);
			return;
		}

		var tile = I._tiles[from];

		// Stop hover animation
		tile.anim.SetBool("Hover", false);

		// The old pair is broken before the tile is rekeyed; CheckForPair then does nothing while
		// the tile is still Moving.
		ClearPair(tile.tbp);
		I._tiles.Remove(from);
		I._tiles.Add(to, tile);
		CheckForPair(tile);
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for an id with no registered tiles.
	/// </summary>
	public static IReadOnlyList<TileController> EntanglementGroup(int i) {
		return I._entanglementGroups[i];
	}

	/// <summary>
	/// Records the hover and sets the Hover and Valid animator flags. If a different selected tile
	/// has a clear line to this one, it raises onTileHoverCanMeet with both meeting points and
	/// plays a hover sound.
	/// </summary>
	public static void HandleMouseEnter(Vector2Int pos) {
		if(!AcceptInput) {
			return;
		}

		var tileOrNull = I._tiles.ContainsKey(pos) ? (Tile?) I._tiles[pos] : null;

		if(tileOrNull==null) {
			return;
		}
		I._hoveredCtrl = tileOrNull?.tileCtrl;

		var tile = tileOrNull?.tileCtrl;
		
		if(!tile.canMove) {
			return;
		}

		var selected = I._movingFrom?.tileCtrl;
		tileOrNull?.anim.SetBool("Hover", true);
		// Valid holds with no selection, or with a different selected tile that has a clear line
		// to this one.
		tileOrNull?.anim.SetBool("Valid", tile.canMove && tile != selected && (selected==null || PathIsClearBetween(selected, tile)));

		if(selected == null || selected == tile || !PathIsClearBetween(tile, selected)) {
			return;
		}

		var points = FindMeetingPoints(selected, tile);

		onTileHoverCanMeet?.Invoke(Tuple.Create(
			Tuple.Create(selected, points.Item1),
			Tuple.Create(tile, points.Item2)
		));

		SoundController.Get("ui-hover").Play();
	}

	/// <summary>
	/// With a selection, the click tries a move and always clears the selection. Without one, a
	/// click on a movable tile selects it. Hover-exit listeners are notified whenever input is
	/// accepted.
	/// </summary>
	public static void HandleMouseDown(Vector2Int pos) {
		if(!AcceptInput) {
			return;
		}

		var tileOrNull = I._tiles.ContainsKey(pos) ? (Tile?) I._tiles[pos] : null;
		tileOrNull?.anim.SetTrigger("Click");

		if(I._movingFrom != null) {
			// Short-circuiting means TryMoveWith, which starts both moves, runs only after the
			// target is shown to be another movable tile that is not already the selected tile's
			// MoveTarget.
			if(tileOrNull?.tileCtrl != I._movingFrom?.tileCtrl && I._movingFrom?.tileCtrl.MoveTarget != tileOrNull?.tileCtrl && (tileOrNull?.tileCtrl.canMove ?? false) && TryMoveWith(tileOrNull.Value.tileCtrl)) {
				tileOrNull?.anim.SetTrigger("SelectedInstant");
				onTileSelected?.Invoke();

				SoundController.Get("ui-click").Play();
			} else {
				SoundController.Get("ui-error").Play();
			}

			I._movingFrom?.anim.SetBool("Selected", false);
			I._movingFrom = null;
			onTileSelectionCleared?.Invoke();

		} else if(tileOrNull?.tileCtrl.canMove ?? false) {
			I._movingFrom = tileOrNull;
			tileOrNull?.anim.SetTrigger("SelectedInstant");
			tileOrNull?.anim.SetBool("Selected", true);

			onTileSelected?.Invoke();
		}

		onTileHoverExit?.Invoke();
	}

	/// <summary>
	/// Does not check AcceptInput, so hover flags are still cleared after victory.
	/// </summary>
	public static void HandleMouseExit(Vector2Int pos) {
		var tileOrNull = I._tiles.ContainsKey(pos) ? (Tile?) I._tiles[pos] : null;
		if(tileOrNull==null) {
			return;
		}

		I._hoveredCtrl = null;

		tileOrNull?.anim.SetBool("Hover", false);
		tileOrNull?.anim.SetBool("Valid", false);

		onTileHoverExit?.Invoke();
	}

	/// <summary>
	/// Grid y maps to negative world z: with TileSize 1 and offset (0.5, 0.5), tile (2, 3) becomes
	/// (2.5, 0, -3.5).
	/// </summary>
	public static Vector3 TileToWorldPos(Vector2 tilePos) {
		return new Vector3(
			(tilePos.x + I.tileOffset.x) * GameController.TileSize, 0,
			-(tilePos.y + I.tileOffset.y) * GameController.TileSize
		);
	}

	/// <summary>
	/// Inverse of TileToWorldPos with rounding: (2.5, 0, -3.5) gives (2.5 - 0.5, 3.5 - 0.5) = (2,
	/// 3).
	/// </summary>
	public static Vector2Int WorldToTilePos(Vector3 worldPos) {
		return new Vector2Int(
			Mathf.RoundToInt((worldPos.x / GameController.TileSize) - I.tileOffset.x),
			Mathf.RoundToInt(-(worldPos.z / GameController.TileSize) - I.tileOffset.y)
		);
	}

	/// <summary>
	/// True only when both tiles share a row or column and every cell strictly between them is
	/// empty. Adjacent tiles return false; equal positions return true because the loop never runs.
	/// </summary>
	public static bool PathIsClearBetween(TileController a, TileController b) {
		var vertical = a.Pos.x == b.Pos.x;
		var horizontal = a.Pos.y == b.Pos.y;
		if(!vertical && !horizontal) {
			return false;
		}

		var x0 = vertical ? a.Pos.y : a.Pos.x;
		var x1 = vertical ? b.Pos.y : b.Pos.x;

		var interstitialMin = Mathf.Min(x0, x1) + 1;
		var interstitialMax = Mathf.Max(x0, x1) - 1;

		// Adjacent case: positions 2 and 3 give min 3 and max 2, so min - 1 equals max.
		if(interstitialMin-1 == interstitialMax) {
			return false;
		}

		for(var i=interstitialMin; i<=interstitialMax; ++i) {
			if(I._tiles.ContainsKey(new Vector2Int(
				vertical ? a.Pos.x : i,
				horizontal ? a.Pos.y : i
			))) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Gives each tile the cell where it stops when they approach each other. Positions 0 and 5
	/// give mid 2, so p0 = 2 and p1 = 3. Positions 0 and 4 both give 2, so p1 moves one step past
	/// to 3. A pair that is not vertical is treated as horizontal.
	/// </summary>
	public static Tuple<Vector2Int, Vector2Int> FindMeetingPoints(TileController a, TileController b) {
		var vertical = a.Pos.x == b.Pos.x;

		var x0 = vertical ? a.Pos.y : a.Pos.x;
		var x1 = vertical ? b.Pos.y : b.Pos.x;

		int mid = Mathf.Abs(x1 - x0) / 2;
		int dir = (int) Mathf.Sign(x1 - x0);

		var p0 = x0 + mid*dir;
		var p1 = x1 - mid*dir;

		if(p0 == p1) {
			p1 += dir;
		}

		return Tuple.Create(
			new Vector2Int(vertical ? a.Pos.x : p0, vertical ? p0 : a.Pos.y),
			new Vector2Int(vertical ? b.Pos.x : p1, vertical ? p1 : b.Pos.y)
		);
	}

	/// <summary>
	/// Scans GameController.Directions in order and links the first neighbour that is unpaired, in
	/// the same pair group and not moving. It then lowers the count by two and defers the Paired
	/// animation.
	/// </summary>
	static void CheckForPair(Tile tile) {
		if(tile.tileCtrl.Moving || tile.tbp == null) {
			return;
		}

		Tile? tileToBePairedWith = null;
		foreach(var dir in GameController.Directions) {
			var pos = tile.tileCtrl.Pos + dir.Item1;
			if(!I._tiles.ContainsKey(pos)) {
				continue;
			}

			var maybeToBePaired = I._tiles[pos];
			var tbp = maybeToBePaired.tbp;
			if(tbp != null && tbp.pairedWith == null && tbp.pairGroup == tile.tbp.pairGroup && !maybeToBePaired.tileCtrl.Moving) {
				tileToBePairedWith = maybeToBePaired;

				break;
			}
		}

		if(tileToBePairedWith == null) {
			return;
		}

		tile.tbp.pairedWith = tileToBePairedWith.Value.tbp;
		tileToBePairedWith.Value.tbp.pairedWith = tile.tbp;

		NumToBePaired -= 2;

		I.StartCoroutine(I.PairDeferred(tile.anim, tileToBePairedWith.Value.anim));
	}

	/// <summary>
	/// Does nothing for a null or unpaired tbp. Otherwise it resets both Paired animator flags,
	/// breaks both links and returns the two tiles to the unpaired count.
	/// </summary>
	static void ClearPair(ToBePaired tbp) {
		if(tbp?.pairedWith == null) {
			return;
		}

		tbp.GetComponentInChildren<Animator>().SetBool("Paired", false);
		tbp.pairedWith.GetComponentInChildren<Animator>().SetBool("Paired", false);
		tbp.pairedWith.pairedWith = null;
		tbp.pairedWith = null;

		NumToBePaired += 2;
	}

	/// <summary>
	/// Requires _movingFrom to be set. Resetting the tick time makes onTick fire on the next Update
	/// after the moves begin.
	/// </summary>
	static bool TryMoveWith(TileController b) {
		var a = I._movingFrom.Value.tileCtrl;

		if(!PathIsClearBetween(a, b)) {
			return false;
		}

		var points = FindMeetingPoints(a, b);

		a.MoveTo(b, points.Item1);
		b.MoveTo(a, points.Item2);

		I.SetNextTickTime(true);

		return true;
	}

	/// <summary>
	/// Sets the singleton, then rebuilds _tiles from the raw list.
	/// </summary>
	void OnEnable() {
		I = this;

		_tiles.Clear();

		// second reg pass so we can avoid mutating set of registered tiles mid-register
		var tiles = new List<TileController>(_tilesSetRaw);
		_tilesSetRaw.Clear();
		foreach(var t in tiles) {
			RegisterTile(t);
		}

		SetNextTickTime();
	}

	void Update() {
		if(_matchStateDirty) {
			onMatchStateChanged?.Invoke();
			_matchStateDirty = false;

			if(IsVictory) {
				SoundController.Get("victory").Play();
			}
		}

		// With SetNextTickTime(true) the deadline equals the current time, so the strict
		// comparison fires on a later frame.
		if(Time.time > _nextTickAfter) {
			onTick?.Invoke();
			SetNextTickTime();
		}
	}
	void SetNextTickTime(bool now = false) {
		_nextTickAfter = Time.time + (now ? 0 : GameController.TickTime);
	}

	/// <summary>
	/// Plays two tweets 0.333 s apart and sets Paired on both animators after about 0.666 s.
	/// </summary>
	System.Collections.IEnumerator PairDeferred(Animator a, Animator b) {
		yield return new WaitForSeconds(0.333f);
		SoundController.Get("bird-tweet").Play();
		yield return new WaitForSeconds(0.333f);
		SoundController.Get("bird-tweet").Play();
		a.SetBool("Paired", true);
		b.SetBool("Paired", true);
	}

}
