/*
 * Plays the "ui-hover" sound when the pointer enters this UI object and "ui-click" when it is
 * clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonSounds : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    public void OnPointerEnter(PointerEventData eventData) {
        SoundController.Get("ui-hover").Play();
    }
    public void OnPointerClick(PointerEventData eventData) {
        SoundController.Get("ui-click").Play();
    }
}
