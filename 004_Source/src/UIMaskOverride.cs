/*
 * At start, makes the stencil test on this object's TextMeshProUGUI rendering material always
 * pass, so UI masks do not clip the text.
 */
using UnityEngine;
using TMPro;


public class UIMaskOverride : MonoBehaviour
{


    // Start is called before the first frame update
    void Start()
    {
        TextMeshProUGUI textComp = GetComponent<TextMeshProUGUI>();
        textComp.materialForRendering.SetFloat("_Stencil", 255f);
        textComp.materialForRendering.SetFloat("_StencilReadMask", 255f);
        textComp.materialForRendering.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Always);
    }
}
