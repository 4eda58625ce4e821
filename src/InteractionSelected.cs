/*
 * Shows a thicker yellow outline while this component is enabled and restores the material's
 * original outline when it is disabled.
 */
using UnityEngine;

public class InteractionSelected : MonoBehaviour
{
    Material mat;
    float outlineWidth;
    Color outlineColor;

    void Awake() {
        // Reads the values before any highlight is applied, because OnEnable overwrites them.
        mat = GetComponentInChildren<Renderer>().material;
        outlineWidth = mat.GetFloat("_Outline");
        outlineColor = mat.GetColor("_OutlineColor");
    }

    void OnEnable() {
        mat.SetFloat("_Outline", 5);
        mat.SetColor("_OutlineColor", Color.yellow);
    }

    void OnDisable() {
        mat.SetFloat("_Outline", outlineWidth);
        mat.SetColor("_OutlineColor", outlineColor);
    }
}
