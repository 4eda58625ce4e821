/*
 * Loaded from Resources before the splash screen and kept across scenes. On enable it groups child
 * AudioSources by name with any trailing hyphen-and-digits suffix removed, so numbered variants
 * share one key. Get returns a random member of the group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

using Random=UnityEngine.Random;

public class SoundController : MonoBehaviour {

	/// <summary>
	/// The lazy first group lets the optional suffix take the digits: "ui-click-2" gives
	/// "ui-click", while "bird-tweet" stays whole because "-tweet" is not digits.
	/// </summary>
	static Regex _srcNameRx = new Regex(@"^(.*?)(-\d+)?$", RegexOptions.Compiled);

	static Dictionary<string, List<AudioSource>> _sounds;
	static SoundController _i;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
	static void Init() {
		GameObject.DontDestroyOnLoad(GameObject.Instantiate(Resources.Load<GameObject>("SoundController")));
	}

	/// <summary>
	/// Throws for unknown names; _sounds stays null until OnEnable has run.
	/// </summary>
	public static AudioSource Get(string sound) {
		if(!_sounds.ContainsKey(sound)) {
			Debug.LogError("Failed to get non-existent sound: " + sound);
			throw new System.NotSupportedException();
		}

		var all = _sounds[sound];
		return all[Random.Range(0, all.Count)];
	}

	void OnEnable() {
		_i = this;
		_sounds = new Dictionary<string, List<AudioSource>>();
		foreach(var audioSrc in GetComponentsInChildren<AudioSource>()) {
			var name = _srcNameRx.Matches(audioSrc.name)[0].Groups[1].Value;
			if(!_sounds.ContainsKey(name)) {
				_sounds[name] = new List<AudioSource>();
			}
			_sounds[name].Add(audioSrc);
		}
	}
}
