/*
 * Shows a thin yellow outline while this component is enabled and restores the material's original
 * outline when it is disabled.
 */
using UnityEngine;

public class InteractionHovered : MonoBehaviour
{
    Material mat;
    float outlineWidth;
    Color outlineColor;

    void Awake() {
        // Renderer.material gives this renderer its own material instance, so only this object's
        // outline changes.
        mat = GetComponentInChildren<Renderer>().material;
        outlineWidth = mat.GetFloat("_Outline");
        outlineColor = mat.GetColor("_OutlineColor");
    }

    void OnEnable() {
        mat.SetFloat("_Outline", 3);
        mat.SetColor("_OutlineColor", Color.yellow);
    }

    void OnDisable() {
        mat.SetFloat("_Outline", outlineWidth);
        mat.SetColor("_OutlineColor", outlineColor);
    }
}
