/*
 * Loaded from Resources before the splash screen and kept across scenes. On enable it shuffles its
 * child AudioSources once, then plays them in a loop; each coroutine waits the clip's length in
 * real time and starts the next.
 */
using System.Linq;
using UnityEngine;

public class MusicController : MonoBehaviour {
	AudioSource[] _playlist;
	AudioSource _cur;
	int _i = -1;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
	static void Init() {
		GameObject.DontDestroyOnLoad(GameObject.Instantiate(Resources.Load<GameObject>("MusicController")));
	}

	void OnEnable() {
		_playlist = GetComponentsInChildren<AudioSource>().
			OrderBy(_ => Random.value).ToArray();

		StartCoroutine(PlayNextSong());
	}

	System.Collections.IEnumerator PlayNextSong() {
		_cur?.Stop();

		// Wraps round the playlist: with three songs _i runs 0, 1, 2, 0.
		_i = (_i + 1) % _playlist.Length;
		_cur = _playlist[_i];

		_cur.Play();

		yield return new WaitForSecondsRealtime(_cur.clip.length);

		StartCoroutine(PlayNextSong());
	}
}
