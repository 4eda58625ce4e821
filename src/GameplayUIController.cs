/*
 * Drives the in-match HUD. It shows either "Custom Level" or the level's position in the
 * predefined chain, and removes the Next button when there is no next level. It also switches the
 * animator between the HUD and victory states whenever MatchController reports a state change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameplayUIController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _levelText;
    [SerializeField] private GameObject _nextButton;
    Animator _anim;

    void Awake() {
        _anim = GetComponent<Animator>();

        if (MatchController.I.predefinedLevel == null) {
            _levelText.text = "Custom Level";
        } else {
            // The level number is found by following nextLevel links from the first predefined
            // level until the current one is reached.
            int level = 1;
            var checkLevel = GameController.FirstPredefinedLevel;
            while (checkLevel != MatchController.I.predefinedLevel) {
                level++;
                checkLevel = checkLevel.nextLevel;
            }
            _levelText.text = "Level: " + level;
        }

        // Covers both a custom level (null) and the last level in the chain.
        if (MatchController.I.predefinedLevel?.nextLevel == null) {
            Destroy(_nextButton);
        }
    }

    void OnEnable() {
        MatchController.onMatchStateChanged += UpdateState;
        // Refreshes at once so the animator matches the current state before any event fires.
        UpdateState();
    }

    void OnDisable() {
        MatchController.onMatchStateChanged -= UpdateState;
    }

    public void Restart() {
        GameController.RestartMatch();
    }

    public void NextLevel() {
        GameController.LoadLevel(MatchController.I.predefinedLevel.nextLevel);
    }

    public void ReturnToMenu() {
        SceneManager.LoadScene("Menu");
    }

    void UpdateState() {
        _anim.SetBool("HUDOn", !MatchController.IsVictory);
        _anim.SetBool("VictoryOn", MatchController.IsVictory);
    }
}
