/*
 * Builds one numbered button per predefined level by following nextLevel links from
 * GameController.FirstPredefinedLevel. It mirrors the level text field into GameController's
 * userInputLevel and userInputPredefinedLevel. Start reads the predefined level before setting the
 * text and writes it back afterwards, so a text-change handler that clears it does not lose it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuController : MonoBehaviour {
	[SerializeField] Transform _predefinedLevelGrid;
	[SerializeField] TMP_InputField _level;

	void Awake() {
		var i = 1;
		for(
			var predefinedLevel = GameController.FirstPredefinedLevel;
			predefinedLevel != null;
			predefinedLevel = predefinedLevel.nextLevel
		) {
			var button = GameObject.Instantiate(GameController.PredefinedLevelButton, _predefinedLevelGrid);
			// A per-iteration copy; a C# for-loop variable is shared across iterations, so
			// capturing it directly would give every button the final value, null.
			var thisLevel = predefinedLevel;
			button.GetComponent<Button>().onClick.AddListener(() => { OnPredefinedLevelButtonPressed(thisLevel); });
			button.GetComponentInChildren<TextMeshProUGUI>().text = i.ToString();

			i++;
		}
	}

	System.Collections.IEnumerator Start() {
		yield return new WaitForEndOfFrame();

		var predef = GameController.I.userInputPredefinedLevel;
		_level.text = GameController.I.userInputLevel;
		GameController.I.userInputPredefinedLevel = predef;
	}


	public void OnLevelTextChanged() {
		GameController.I.userInputLevel = _level.text;
		GameController.I.userInputPredefinedLevel = null;
	}

	public void PasteAndPlay() {
		GameController.LoadUserInputLevel();
	}

	/// <summary>
	/// Sets the field text first, then overwrites both GameController fields, so the predefined
	/// level set here is the one kept.
	/// </summary>
	void OnPredefinedLevelButtonPressed(PredefinedLevel level) {
		_level.text = level.levelStr;
		GameController.I.userInputLevel = level.levelStr;
		GameController.I.userInputPredefinedLevel = level;
	}

}
