/*
 * Shows a green outline while this component is enabled and restores the material's original
 * outline when it is disabled.
 */
using UnityEngine;

public class InteractionSelectable : MonoBehaviour
{
    Material mat;
    float outlineWidth;
    Color outlineColor;

    void Awake() {
        // The original outline values are cached once here, so OnDisable can put them back.
        mat = GetComponentInChildren<Renderer>().material;
        outlineWidth = mat.GetFloat("_Outline");
        outlineColor = mat.GetColor("_OutlineColor");
    }

    void OnEnable() {
        mat.SetFloat("_Outline", 3);
        mat.SetColor("_OutlineColor", Color.green);
    }

    void OnDisable() {
        mat.SetFloat("_Outline", outlineWidth);
        mat.SetColor("_OutlineColor", outlineColor);
    }
}
