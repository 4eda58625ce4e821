/*
 * One grid cell's object. It registers with MatchController, forwards mouse events as grid
 * positions, and reacts to selection and hover events. Movable tiles walk toward a destination one
 * cell per tick, paired with a move target: each tick first checks that the whole remaining path
 * is empty, and stops both tiles if it is not. Each step tweens position and facing, drags
 * same-group entangled tiles along by one cell, and reports the new cell to MatchController.
 * Registration waits for ReadyToRegister, because OnEnable runs during Instantiate, before the
 * level loader has set entanglementGroup.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class TileController : MonoBehaviour
{
    private const float _rotationSpeed = 0.333f;

    public bool canMove;
    [SerializeField] private bool _inputHandlingOnly;
    [SerializeField] private Transform _entanglementParticleContainer;

    private Animator _anim;
    private bool _readyToRegister;

    private TileController _moveTarget;
    /// <summary>
    /// True when x stays fixed, so the move runs along y.
    /// </summary>
    private bool _moveXAligned; // yes, this kind of tile only moves in one aligned direction
    private int _moveDir;
    private int _moveDest;
    public int entanglementGroup = -1;

    public TileController MoveTarget { get { return _moveTarget; } }
    public bool Moving { get { return _moveTarget != null; } }
    public Vector2Int Pos { get; private set; }

    void Awake() {
        _anim = GetComponentInChildren<Animator>();
        // Takes Pos from the spawn position without notifying MatchController, since the tile is
        // not registered yet.
        UpdatePos(MatchController.WorldToTilePos(transform.position), true);
    }

    void OnEnable() {
        // Skips the call made during Instantiate; ReadyToRegister calls this method again later.
        if (!_readyToRegister) return;

        if (!_inputHandlingOnly) { MatchController.RegisterTile(this); }

        // Movable tiles listen for selection events, and fixed tiles listen for hover-meeting
        // events; OnDisable removes the same pair.
        if (canMove) {
            // Scales the move animation so one cycle lasts one tick.
            _anim.SetFloat("MoveSpeedMult", 1 / GameController.TickTime);
            MatchController.onTileSelected += HandleTileSelected;
            MatchController.onTileSelectionCleared += HandleTileSelectionCleared;
        } else {
            MatchController.onTileHoverCanMeet += HandleTileHoverCanMeet;
            MatchController.onTileHoverExit += HandleTileHoverExit;
        }
    }

    void OnMouseEnter() { MatchController.HandleMouseEnter(Pos); }
    void OnMouseDown() { MatchController.HandleMouseDown(Pos); }
    void OnMouseExit() { MatchController.HandleMouseExit(Pos); }

    void OnDisable() {
        if (!_inputHandlingOnly) { MatchController.DeregisterTile(this); }

        if (_moveTarget != null) {
            _moveTarget = null;
            MatchController.onTick -= Tick;
        }

        if (canMove) {
            MatchController.onTileSelected -= HandleTileSelected;
            MatchController.onTileSelectionCleared -= HandleTileSelectionCleared;
        } else {
            MatchController.onTileHoverCanMeet -= HandleTileHoverCanMeet;
            MatchController.onTileHoverExit -= HandleTileHoverExit;
        }
    }

    public void ReadyToRegister() {
        _readyToRegister = true;
        OnEnable();

        if (entanglementGroup != -1) {
            // Shows the particle child whose index equals the group number.
            _entanglementParticleContainer.GetChild(entanglementGroup).gameObject.SetActive(true);
        }
    }

    public void MoveTo(TileController target, Vector2Int dest) {
        // Starting a new move stops the previous partner and this tile's own move first.
        if (_moveTarget != null) { _moveTarget.StopMoving(true); StopMoving(true); }

        // Reaching the current cell counts as already arrived, so nothing moves.
        if (dest == Pos) {
            StopMoving(true);
            return;
        }

        _moveTarget = target;

        _moveXAligned = Pos.x == dest.x;
        int axisVal = _moveXAligned ? Pos.y : Pos.x;
        _moveDest = _moveXAligned ? dest.y : dest.x;
        // Example: Pos (2,5) and dest (2,1) give xAligned true, axisVal 5, _moveDest 1 and
        // _moveDir -1.
        _moveDir = (int)Mathf.Sign(_moveDest - axisVal);

        MatchController.onTick += Tick;

        _anim.SetBool("Moving", true);
    }

    void Tick() {
        if (_moveTarget == null) return; // individual TileController could be deactivated

        int axisVal = _moveXAligned ? Pos.y : Pos.x;
        // Checks every cell after the current one up to and including the destination; any
        // occupied cell stops this tile and its partner before a step is taken.
        while (_moveDir == 1 ? axisVal < _moveDest : axisVal > _moveDest) {
            var p = new Vector2Int(_moveXAligned ? Pos.x : (axisVal + _moveDir), _moveXAligned ? (axisVal + _moveDir) : Pos.y);
            if (MatchController.Tiles.ContainsKey(p)) {
                _moveTarget.StopMoving(true);
                StopMoving(true);
                return;
            }

            axisVal += _moveDir;
        }

        // The path is clear, so this tick advances a single cell.
        TakeStepIfClear(_moveDir, _moveXAligned);
    }

    void TakeStepIfClear(int dir, bool xAligned, bool isMovingFromEntanglement = false) {
        Vector2Int dirVec = new Vector2Int(xAligned ? 0 : dir, xAligned ? dir : 0);
        Vector2Int newPos = Pos + dirVec;

        // Entangled followers reach this check too and simply stay put when blocked.
        if (MatchController.Tiles.ContainsKey(newPos)) { return; } // there isn't actually a clear next step

        int axisVal = xAligned ? Pos.y : Pos.x;
        int newAxisVal = axisVal + dir;
        // Pos is copied because UpdatePos changes it before the tween callbacks finish.
        var curPos = Pos;

        Tween.Go(axisVal, newAxisVal, GameController.TickTime, d => {
            transform.position = MatchController.TileToWorldPos(new Vector2(xAligned ? curPos.x : d, xAligned ? d : curPos.y));
        });

        var curRot = transform.rotation;
        // dirVec is always a unit axis step, so one of the four Directions entries matches it.
        var desiredDir = GameController.Directions.Where(a => { return a.Item1 == dirVec; }).First();
        var tarRot = Quaternion.AngleAxis(desiredDir.Item2, Vector3.up);
        // The turn takes _rotationSpeed times one tick, so it finishes well before the step ends.
        Tween.Go(0, 1, _rotationSpeed * GameController.TickTime, p => {
            transform.rotation = Quaternion.Lerp(curRot, tarRot, p);
        });

        // Followers step with the flag set, so they neither drag the group again nor stop this
        // move.
        if (entanglementGroup != -1 && !isMovingFromEntanglement) {
            foreach (var tile in MatchController.EntanglementGroup(entanglementGroup)) {
                if (tile == this || tile == _moveTarget) { continue; }
                tile.TakeStepIfClear(dir, xAligned, true);
            }
        }

        if (!isMovingFromEntanglement && newAxisVal == _moveDest) {
            // No immediate-stop flag here, so the animation flags clear one tick later, once this
            // step's tween has ended.
            StopMoving();
            _anim.SetBool("AboutToStop", true);
        }

        // Done last, so MatchController sees the old cell free and the new one taken only after
        // the move is decided.
        UpdatePos(newPos);
    }

    void UpdatePos(Vector2Int pos, bool skipMatchCtrl = false) {
        if (pos == Pos) return;

        var oldPos = Pos;
        Pos = pos;

        // MatchController's tile map is updated from old to new cell, except for the initial
        // placement in Awake.
        if (!skipMatchCtrl) { MatchController.MoveTile(oldPos, Pos); }

        UpdateSelectable();
    }

    void StopMoving(bool stopAnimationImmediately = false) {
        // Also stops a second call, so a tile that was already stopped does not unsubscribe or
        // restart the animation coroutine.
        if (_moveTarget == null) return; // individual TileController could be deactivated

        _moveTarget = null;
        MatchController.onTick -= Tick;

        StartCoroutine(StopMovingAnimation(stopAnimationImmediately));
    }

    IEnumerator StopMovingAnimation(bool stopAnimationImmediately) {
        if (!stopAnimationImmediately) {
            yield return new WaitForSeconds(GameController.TickTime);
        }

        _anim.SetBool("Moving", false);

        _anim.SetBool("AboutToStop", false);
    }

    void UpdateSelectable() {
        // Only other tiles compare against the selection, and only when something is selected.
        if (MatchController.SelectedTile == null || MatchController.SelectedTile == this) return;

        var clear = MatchController.PathIsClearBetween(MatchController.SelectedTile, this);
        _anim.SetBool("Selectable", clear);
    }

    void HandleTileSelected() {
        UpdateSelectable();
    }

    void HandleTileSelectionCleared() {
        _anim.SetBool("Selectable", false);
    }

    void HandleTileHoverCanMeet(System.Tuple<System.Tuple<TileController, Vector2Int>, System.Tuple<TileController, Vector2Int>> meetingPoints) {
        // Reacts only when no registered tile occupies this cell.
        if (MatchController.Tiles.ContainsKey(Pos)) return;

        bool? isDestinationForBirdParam = default(bool?);
        if (Pos == meetingPoints.Item1.Item2) {
            // IsDestForBird is true when the tile heading for this cell carries a ToBePaired
            // component.
            isDestinationForBirdParam = meetingPoints.Item1.Item1.GetComponent<ToBePaired>() != null;
        } else if (Pos == meetingPoints.Item2.Item2) {
            isDestinationForBirdParam = meetingPoints.Item2.Item1.GetComponent<ToBePaired>() != null;
        }

        if (isDestinationForBirdParam != null) {
            _anim.SetBool("IsDestination", true);
            _anim.SetBool("IsDestForBird", isDestinationForBirdParam.Value);
        }
    }

    void HandleTileHoverExit() {
        _anim.SetBool("IsDestination", false);
    }
}
