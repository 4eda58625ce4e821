/*
 * On each enable, waits until the end of the frame, then replays every Animator layer's current
 * state from one shared random normalized time.
 */
using System.Collections;
using UnityEngine;

public class AnimationTimeRandomiser : MonoBehaviour
{
	private Animator _anim;

	private void Awake()
	{
		_anim = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		StartCoroutine(UpdateAnim());
	}

	private IEnumerator UpdateAnim()
	{
		yield return new WaitForEndOfFrame();

		float time = Random.value;
		for (int index = _anim.layerCount - 1; index != -1; index--)
		{
			_anim.Play(_anim.GetCurrentAnimatorStateInfo(index).fullPathHash, index, time);
		}
	}
}
