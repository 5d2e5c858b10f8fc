/*
 * On Start, sets every TextMeshProUGUI and Image under this object to draw only where the stencil
 * value's low bit is not 1. It uses reference 1, read mask 1 and a NotEqual comparison.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMasking : MonoBehaviour
{
    void Start()
    {
        TextMeshProUGUI[] textMeshProUGUIs = GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI textMeshProUGUI in textMeshProUGUIs)
        {
            // The change goes into the material each graphic is rendering with at that moment, so
            // children added after Start keep their own settings.
            Material mat = textMeshProUGUI.materialForRendering;
            mat.SetFloat("_Stencil", 1);
            mat.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.NotEqual);
            mat.SetFloat("_StencilReadMask", 1);
        }
        
        Image[] images = GetComponentsInChildren<Image>();
        foreach (Image image in images)
        {
            image.materialForRendering.SetFloat("_Stencil", 1);
            image.materialForRendering.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.NotEqual);
            image.materialForRendering.SetFloat("_StencilReadMask", 1);
        }
    }
}
