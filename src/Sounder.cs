/*
 * Plays the sound named by its argument through SoundController.Get.
 */
using UnityEngine;

public class Sounder : MonoBehaviour
{
    public void Play(string sound) {
        SoundController.Get(sound).Play();
    }
}
