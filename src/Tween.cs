/*
 * Creates a persistent host object before the splash screen. Go starts a coroutine that calls cb
 * once per frame with a value moving linearly from from to to over over seconds.
 */
using System;
using UnityEngine;

public class Tween : MonoBehaviour {
	static Tween _i;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
	static void Init() {
		var go = new GameObject();
		go.name = "Tween";
		go.AddComponent<Tween>();
		DontDestroyOnLoad(go);
	}

	public static Coroutine Go(float from, float to, float over, Action<float> cb) {
		return _i.StartCoroutine(_i._Go(from, to, over, cb));
	}

	void OnEnable() {
		_i = this;
	}

	System.Collections.IEnumerator _Go(float from, float to, float over, Action<float> cb) {
		var lerp = 0f;
		var change = to - from;
		while(lerp < over) {
			// Clamping makes the last callback receive exactly to: from 0 to 10 over 2 s gives 2.5
			// after 0.5 s. With over at 0 the loop never runs and cb is never called.
			lerp = Mathf.Min(lerp + Time.deltaTime, over);
			var cur = from + change * (lerp / over);
			cb(cur);
			yield return new WaitForEndOfFrame();
		}
	}
}
