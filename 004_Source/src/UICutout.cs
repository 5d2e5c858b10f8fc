/*
 * Drives the FTUE overlay: a background image fades to a fixed opacity or to transparent in
 * reaction to injected FTUE step, start, end and reload signals, while callers can make chosen
 * images, renderers and TMP texts draw through the cutout by rewriting their stencil settings.
 * Original stencil values are cached per image name or per shader name when masking is enabled and
 * written back when it is disabled. Awake creates the caches and binds both canvases to the main
 * camera, redone on every scene change; Initialize registers the signal handlers, and Dispose and
 * OnDestroy unregister them and restore masked materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Source.Core.Attributes;
using Source.Core.Connectivity;
using Source.Core.FTUE;
using Source.Game.Graphics;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static ValidRenderArea;

public class UICutout : SYBEVAN.SYBEVANBehaviour, IDisposable, SYBEVAN.DependencyInjection.IInitialize
{
    /// <summary>
    /// Overlay alpha reached by a fade-in. LerpSpeed turns frame time into lerp progress, so a
    /// complete fade takes 1 / 2.5 = 0.4 seconds whatever the frame rate.
    /// </summary>
    private const float TargetOpacity = 0.75f;
    private const float LerpSpeed     = 2.5f;
    
    /// <summary>
    /// Original stencil settings in one dictionary, keyed by image name for images and by shader
    /// name for materials; only the first entry for a key is kept, so later images with the same
    /// name, or materials with the same shader, are restored from it.
    /// </summary>
    private Dictionary<string, CutoutInfo> _cachedCutoutInfo;
    /// <summary>
    /// Renderer materials gathered by the most recent MaskCompositeObject call; CleanUp restores
    /// only these.
    /// </summary>
    private List<Material>                 _materialsCache;
    /// <summary>
    /// Text materials created by the most recent MaskTexts call; each call replaces the list.
    /// </summary>
    private List<Material>                 _cachedTextMaterials;

    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Canvas _baseRendererArea;
    [SerializeField]
    private Canvas _cutoutCanvas;
    
    /// <summary>
    /// Raised when a fade-in starts, before its delay.
    /// </summary>
    public event FadeInBeginEvent    OnFadeInBegin;
    /// <summary>
    /// Raised after the overlay reaches full opacity and any popup delay has passed, or after only
    /// the popup delay for text-box-only transitions.
    /// </summary>
    public event FadeInCompleteEvent OnFadeInComplete;

    [SYBEVAN.DependencyInjection.Inject]
    private Source.Core.FTUE.FTUEService FTUEService
    {
        get;
        set;
    }

    [SYBEVAN.DependencyInjection.Inject]
    private FTUEStepChangedSignal FTUEStepChangedSignal
    {
        get;
        set;
    }
    
    [SYBEVAN.DependencyInjection.Inject]
    private FTUEEndedSignal FTUEEndedSignal
    {
        get;
        set;
    }
    
    [SYBEVAN.DependencyInjection.Inject]
    private FTUEStartedSignal FTUEStartedSignal
    {
        get;
        set;
    }
    
    [SYBEVAN.DependencyInjection.Inject]
    private ApplicationReloadSignal ApplicationReloadSignal
    {
        get;
        set;
    }

    protected override void Awake()
    {
        base.Awake();
        _cachedCutoutInfo    = new Dictionary<string, CutoutInfo>();
        _materialsCache      = new List<Material>();
        _cachedTextMaterials = new List<Material>();
        SetUpCameras();
        // The canvases are re-bound to the new scene's main camera on every active scene change.
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        // CleanUp checks each cache for null, so it can run here after Dispose has already cleared
        // them.
        CleanUp();
    }

    public void Initialize()
    {
        // The step-changed signal must be injected before this runs; the other signals are
        // null-checked and may be absent.
        FTUEStepChangedSignal.Register(OnFTUEStepChanged);
        FTUEEndedSignal?.Register(OnFTUEEnded);
        FTUEStartedSignal?.Register(OnFTUEStarted);
        ApplicationReloadSignal?.Register(OnApplicationReload);
    }
    
    public void Dispose()
    {
        FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);
        FTUEEndedSignal?.UnRegister(OnFTUEEnded);
        FTUEStartedSignal?.UnRegister(OnFTUEStarted);
        ApplicationReloadSignal?.UnRegister(OnApplicationReload);
        // Only the step and end signal references are cleared; the started and reload references
        // stay set but are no longer registered.
        FTUEStepChangedSignal = null;
        FTUEEndedSignal       = null;
        CleanUp();
    }

    public void MaskGraphicObjects(IList<Image> images, bool enableCutout)
    {
        if (enableCutout)
        {
            for (int i = 0; i < images.Count; i++)
            {
                Material originalMaterial = images[i].material;
                Image    current          = images[i];
                // Images without a material, or whose material lacks any of the four stencil
                // properties, are left untouched.
                if (originalMaterial == null ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilReferenceValueID) ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilWriteMask)        ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilOpID)             ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilCompID))
                    continue;
                int referenceID = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilReferenceValueID);
                int writeMask   = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilWriteMask);
                int stencilOp   = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilOpID);
                int compareOp   = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilCompID);

                Material material = Instantiate(current.material);
                // Caching only once per name keeps the values read before the first masking, even
                // if the image is masked again while already masked.
                if (!_cachedCutoutInfo.ContainsKey(current.name))
                {
                    CutoutInfo cachedCutoutInfo = new CutoutInfo
                                                  {
                                                      OriginalMaterial    = current.material,
                                                      StencilReferenceId  = referenceID,
                                                      StencilReadMask     = originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilReadMask),
                                                      StencilWriteMask    = writeMask,
                                                      StencilOp           = stencilOp,
                                                      StencilCompare      = compareOp,
                                                  };
                    _cachedCutoutInfo.Add(current.name, cachedCutoutInfo);
                }

                // The copy gets the cutout values: compare GreaterEqual, operation Zero, and
                // reference, write and read masks all set to CutoutBit, so the original material
                // keeps its own settings.
                current.material = material;
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilCompID, (float)CompareFunction.GreaterEqual);
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilOpID, (float)StencilOp.Zero);
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilReferenceValueID, (float)GlobalStencilIDs.CutoutBit);
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilWriteMask, (float)GlobalStencilIDs.CutoutBit);
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilReadMask, (float)GlobalStencilIDs.CutoutBit);
            }
        }
        else
        {
            for (int i = 0; i < images.Count; i++)
            {
                Image current = images[i];
                // Images never masked, or already back on their original material, are skipped, so
                // disabling twice leaves them unchanged.
                if (current.material == null || !_cachedCutoutInfo.TryGetValue(current.name, out CutoutInfo cutoutInfo) ||
                    current.material == cutoutInfo.OriginalMaterial)
                    continue;

                // The per-image copy made when enabling is destroyed before the original is
                // reassigned.
                Destroy(current.material);
                current.material = cutoutInfo.OriginalMaterial;
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilCompID, cutoutInfo.StencilCompare);
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilOpID, cutoutInfo.StencilOp);
                // The restored reference is the cached reference with the CutoutMask bits OR-ed
                // in, so it can differ from the value read when masking was enabled; all values
                // are written onto the original material itself.
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilReferenceValueID, (float)((int)cutoutInfo.StencilReferenceId | GlobalStencilIDs.CutoutMask));
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilWriteMask, (float)(int)cutoutInfo.StencilWriteMask);
                current.material.SetFloat(ShaderStencilPropertyIDs.StencilReadMask, (float)cutoutInfo.StencilReadMask);
            }
        }
    }
    
    /// <summary>
    /// Unlike images, materials are edited in place with no copy, and their original values are
    /// cached per shader name, so every material sharing a shader is restored to the values of the
    /// first one seen.
    /// </summary>
    public void MaskObjects(IList<Material> materials, bool enableCutout)
    {
        if (enableCutout)
        {
            for (int i = 0; i < materials.Count; i++)
            {
                Material originalMaterial = materials[i];
                // Same qualifying check as for images: a null material or one missing any of the
                // four stencil properties is skipped.
                if (originalMaterial == null || !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilReferenceValueID) ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilWriteMask)                                      ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilOpID)                                           ||
                    !originalMaterial.HasProperty(ShaderStencilPropertyIDs.StencilCompID))
                    continue;
                
                int referenceID = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilReferenceValueID);
                int writeMask   = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilWriteMask);
                int stencilOp   = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilOpID);
                int compareOp   = (int)originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilCompID);
                
                string shaderName = originalMaterial.shader.name;
                if (!_cachedCutoutInfo.ContainsKey(shaderName))
                {
                    CutoutInfo cachedCutoutInfo = new CutoutInfo
                                                  {
                                                      StencilReferenceId = referenceID,
                                                      StencilReadMask    = originalMaterial.GetFloat(ShaderStencilPropertyIDs.StencilReadMask),
                                                      StencilWriteMask   = writeMask,
                                                      StencilOp          = stencilOp,
                                                      StencilCompare     = compareOp,
                                                  };
                    _cachedCutoutInfo.Add(shaderName, cachedCutoutInfo);
                }

                originalMaterial.SetFloat(ShaderStencilPropertyIDs.StencilCompID, (float)CompareFunction.GreaterEqual);
                originalMaterial.SetFloat(ShaderStencilPropertyIDs.StencilOpID, (float)StencilOp.Zero);
                originalMaterial.SetFloat(ShaderStencilPropertyIDs.StencilReferenceValueID, (float)GlobalStencilIDs.CutoutBit);
                originalMaterial.SetFloat(ShaderStencilPropertyIDs.StencilWriteMask, (float)GlobalStencilIDs.CutoutBit);
                originalMaterial.SetFloat(ShaderStencilPropertyIDs.StencilReadMask, (float)GlobalStencilIDs.CutoutBit);
            }
        }
        else
        {
            for (int i = 0; i < materials.Count; i++)
            {
                Material current = materials[i];
                if (current == null)
                    continue;
                
                // Disabling restores any material whose shader name is cached, whether or not that
                // particular material was masked.
                if (!_cachedCutoutInfo.ContainsKey(current.shader.name))
                    continue;

                CutoutInfo cutoutInfo = _cachedCutoutInfo[current.shader.name];
                current.SetFloat(ShaderStencilPropertyIDs.StencilCompID, cutoutInfo.StencilCompare);
                current.SetFloat(ShaderStencilPropertyIDs.StencilOpID, cutoutInfo.StencilOp);
                current.SetFloat(ShaderStencilPropertyIDs.StencilReferenceValueID, (float)((int)cutoutInfo.StencilReferenceId | GlobalStencilIDs.CutoutMask));
                current.SetFloat(ShaderStencilPropertyIDs.StencilWriteMask, (float)(int)cutoutInfo.StencilWriteMask);
                current.SetFloat(ShaderStencilPropertyIDs.StencilReadMask, (float)cutoutInfo.StencilReadMask);
            }
        }
    }

    public void MaskCompositeObject(GameObject root, bool enableCutout)
    {
        _materialsCache.Clear();
        // Inactive children are included, so hidden parts of the object are masked as well.
        Image[]    images         = root.GetComponentsInChildren<Image>(true);
        Renderer[] renderers      = root.GetComponentsInChildren<Renderer>(true);
        TMP_Text[] textComponents = root.GetComponentsInChildren<TMP_Text>(true);
        for (int j = 0; j < renderers.Length; j++)
        {
            Renderer renderer = renderers[j];
            // Renderer.material gives each renderer its own material instance, so the in-place
            // edits in MaskObjects do not reach shared material assets.
            _materialsCache.Add(renderer.material);
        }
        
        // Renderer materials are handled first, then images, then texts; because the cache was
        // cleared at the top, only this object's renderer materials are kept for CleanUp.
        MaskObjects(_materialsCache, enableCutout);
        MaskGraphics(images, enableCutout);
        MaskTexts(textComponents, enableCutout);
    }

    public void MaskCompositeObjects(IList<GameObject> gameObjects, bool cutoutEnabled)
    {
        // Each call clears the material cache, so after the loop only the last object's renderer
        // materials are held for CleanUp to restore.
        for (int i = 0; i < gameObjects.Count; i++)
        {
            MaskCompositeObject(gameObjects[i], cutoutEnabled);
        }
    }

    public void MaskGraphics(IList<Image> imageObjects, bool enableCutout)
    {
        MaskGraphicObjects(imageObjects, enableCutout);
    }

    public void MaskTexts(IList<TMP_Text> textObjects, bool enableCutout)
    {
        // Clearing first means only this call's text materials are tracked.
        CleanUpTextMaterials();
        for (int i = 0; i < textObjects.Count; i++)
        {
            TMP_Text current = textObjects[i];
            // A new material is built from the one the text currently renders with, _AlphaClip is
            // set to 1 when masking and 0 otherwise, and it becomes the font's shared material
            // before the stencil pass in MaskObjects.
            Material material = new Material(current.materialForRendering);
            material.SetFloat("_AlphaClip", enableCutout ? 1 : 0);
            current.fontSharedMaterial = material;
            _cachedTextMaterials.Add(material);
        }
        MaskObjects(_cachedTextMaterials, enableCutout);
    }

    public void ToggleBackground(bool enableBackground)
    {
        if (_backgroundImage != null)
        {
            _backgroundImage.enabled = enableBackground;
        }
        else
        {
            _logger.LogError("Cutout background image Is not Linked In the inspector");
        }
    }

    public void ToggleBaseValidRenderArea(bool enableValidRenderArea)
    {
        if (_baseRendererArea != null)
        {
             _baseRendererArea.gameObject.SetActive(enableValidRenderArea);
        }
        else
        {
            _logger.LogError("Base Valid Render Area is not linked In the inspector");
        }
    }

    private void SetUpCameras()
    {
        // Both canvases render in screen-space-camera mode against Camera.main; the base area
        // sorts at order 0 and the cutout canvas on the UI sorting layer.
        Camera camera = Camera.main;
        if (_baseRendererArea != null)
        {
            _baseRendererArea.renderMode = RenderMode.ScreenSpaceCamera;
            _baseRendererArea.worldCamera = camera;
            _baseRendererArea.sortingOrder = 0;
        }
        
        if (_cutoutCanvas != null)
        {
            _cutoutCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            _cutoutCanvas.worldCamera = camera;
            _cutoutCanvas.sortingLayerID= UnityEngine.SortingLayer.NameToID("UI");
        }
    }

    private void CleanUpTextMaterials() => _cachedTextMaterials.Clear();

    private void CleanUp()
    {
        // Masked renderer materials are restored before the stencil cache is cleared, because the
        // restore looks its values up in that cache; in the other order they would keep their
        // cutout settings.
        if (_materialsCache != null)
        {
            MaskObjects(_materialsCache, false);
            _materialsCache.Clear();
        }
        _materialsCache = null;
        
        if (_cachedCutoutInfo != null)
            _cachedCutoutInfo.Clear();
        _cachedCutoutInfo = null;
        
        if (_cachedTextMaterials != null)
        {
            CleanUpTextMaterials();
        }
        _cachedTextMaterials = null;
    }

    /// <summary>
    /// Raises OnFadeInBegin, waits the step's fade-in delay, lerps the background alpha from its
    /// current value to TargetOpacity, then waits any popup delay and raises OnFadeInComplete.
    /// </summary>
    private IEnumerator FadeInRoutine(FTUEStep step, bool isStepComplete)
    {
        OnFadeInBegin?.Invoke(step, isStepComplete);
        yield return new WaitForSeconds(step.OverlayFadeInDelay);
        
        Color currentColor = _backgroundImage.color;
        float oldAlpha = currentColor.a;
        float currentAlpha = 0f;
        float timer = 0f;
        // Mathf.Lerp clamps its factor to 1, so the loop ends once timer reaches 1 and the alpha
        // equals TargetOpacity exactly; at 60 fps timer grows by about 0.0417 per frame and
        // finishes in 24 frames. Starting currentAlpha at 0 makes the loop run at least one frame
        // even when the alpha is already at target.
        while (currentAlpha != TargetOpacity)
        {
            currentAlpha = Mathf.Lerp(oldAlpha, TargetOpacity, timer);
            currentColor.a = currentAlpha;
            _backgroundImage.color = currentColor;
            timer += Time.deltaTime * LerpSpeed;
            yield return null;
        }

        if (step.ShowPopupDelay > 0f)
        {
            yield return new WaitForSeconds(step.ShowPopupDelay);
        }
        OnFadeInComplete?.Invoke(step, isStepComplete);
    }
    
    private IEnumerator FadeOutRoutine(bool ftueEnded = false)
    {
        Color currentColor = _backgroundImage.color;
        float oldAlpha = currentColor.a;
        // Starting from the current alpha means an already transparent background skips the loop
        // and the routine finishes at once.
        float currentAlpha = oldAlpha;
        float timer = 0f;
        while (currentAlpha != 0f)
        {
            currentAlpha = Mathf.Lerp(oldAlpha, 0f, timer);
            currentColor.a = currentAlpha;
            _backgroundImage.color = currentColor;
            timer += Time.deltaTime * LerpSpeed;
            yield return null;
        }

        // Only the FTUE-end path disables the cutout canvas, and only after the fade has finished.
        if (ftueEnded)
        {
            _cutoutCanvas.enabled = false;
        }
    }
    
    /// <summary>
    /// Used when the previous step left with a text-box-only transition: the overlay alpha is left
    /// as it is and only the popup delay and completion event run.
    /// </summary>
    private IEnumerator TextBoxOnlyFadeInRoutine(FTUEStep step, bool isStepComplete)
    {
        if (step.ShowPopupDelay > 0f)
        {
            yield return new WaitForSeconds(step.ShowPopupDelay);
        }
        OnFadeInComplete?.Invoke(step, isStepComplete);
    }
    
    /// <summary>
    /// Picks one transition per step event: a new step without overlay after one with overlay fades
    /// out; a new step with overlay fades in, or skips the fade when the previous step left
    /// text-box-only; a completed step with a Full exit fades out. Any other combination does
    /// nothing.
    /// </summary>
    private void OnFTUEStepChanged(FTUEStep step, bool isStepComplete)
    {
        // A missing previous step counts as having no overlay, so no fade-out starts.
        if (!isStepComplete && !step.ShowOverlay && FTUEService.PreviousStep?.ShowOverlay == true)
        {
            StartCoroutine(FadeOutRoutine());
        }
        else if (!isStepComplete && step.ShowOverlay)
        {
            // A missing previous step takes the full fade-in.
            if (FTUEService.PreviousStep?.TransitionOutType == FTUETransitionType.TextBoxOnly)
            {
                StartCoroutine(TextBoxOnlyFadeInRoutine(step, isStepComplete));
            }
            else
            {
                StartCoroutine(FadeInRoutine(step, isStepComplete));
            }
        }
        else if (isStepComplete && step.TransitionOutType == FTUETransitionType.Full)
        {
            StartCoroutine(FadeOutRoutine());
        }
    }
    
    private void OnFTUEEnded()
    {
        StartCoroutine(FadeOutRoutine(true));
    }
    
    private void OnFTUEStarted()
    {
        // Re-enables the cutout canvas that an FTUE end or an application reload disabled.
        _cutoutCanvas.enabled = true;
    }

    private void OnActiveSceneChanged(Scene oldScene, Scene newScene)
    {
        SetUpCameras();
    }

    private void OnApplicationReload(SceneLocation sceneLocation)
    {
        // A reload clears the overlay at once, without fading, and hides the cutout canvas; each
        // step is skipped if its reference is not linked.
        if(_backgroundImage != null)
            _backgroundImage.color = _backgroundImage.color.WithA(0);

        if (_cutoutCanvas != null)
            _cutoutCanvas.enabled = false;
    }
    
    /// <summary>
    /// Saved stencil state used for restoring, stored as floats; OriginalMaterial is only filled
    /// for images and stays null for entries cached from materials.
    /// </summary>
    private struct CutoutInfo
    {
        public Material OriginalMaterial;
        public float StencilReferenceId;
        public float StencilReadMask;
        public float StencilWriteMask;
        public float StencilOp;
        public float StencilCompare;
    }
}
