/*
 * Tracks a UI rect that marks where content may render, offering hit tests against it and two
 * preset stencil settings for shaders. It is built with the rect, an optional RectMask2D and a
 * logger. Initialize subscribes to menu changes, and on each change the rect's vertical size and
 * offset are reset by screen, and the mask is switched off for four specific screens. Dispose
 * removes that subscription.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using Source.Game.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

public class ValidRenderArea : IInitialize, IDisposable
{
    /// <summary>
    /// Stencil shader property IDs, resolved once when the type is first used.
    /// </summary>
    public struct ShaderStencilPropertyIDs
    {
        public static readonly int StencilCompID = Shader.PropertyToID("_StencilComp");
        public static readonly int StencilReferenceValueID = Shader.PropertyToID("_StencilID");
        public static readonly int StencilOpID = Shader.PropertyToID("_StencilOp");
        public static readonly int StencilWriteMask = Shader.PropertyToID("_StencilWriteMask");
        public static readonly int StencilReadMask = Shader.PropertyToID("_StencilReadMask");
    }

    public struct StencilInfo
    {
        public int ReferenceValue;
        public int CompareFunction;
        public int StencilOperation;
        public int WriteMask;
        public int ReadMask;
    }

    /// <summary>
    /// The preset is a struct returned by value, so callers get a copy and cannot change the stored
    /// settings.
    /// </summary>
    public ValidRenderArea.StencilInfo RenderStencilInfo => _renderStencilInfo;
    private ValidRenderArea.StencilInfo _renderStencilInfo;
    
    /// <summary>
    /// A second preset with its own reference value and the Keep operation, also returned as a
    /// copy.
    /// </summary>
    public ValidRenderArea.StencilInfo DontRenderStencilInfo => _dontRenderStencilInfo;
    private ValidRenderArea.StencilInfo _dontRenderStencilInfo;

    private SYBEVANCoroutine _transitionRoutine;

    private RectTransform _validRenderRect;
    private RectMask2D _mask2D;
    private ISBMLog _logger;

    public ValidRenderArea(RectTransform validRenderRect, RectMask2D mask2D, ISBMLog logger, MenuChangedSignal menuChangedSignal, ICoroutine coroutineService)
    {
        _logger = logger;
        _validRenderRect = validRenderRect;
        _mask2D = mask2D;
        // A null rect is only logged, not rejected, and every later method uses it without a
        // check.
        if (_validRenderRect == null)
        {
            _logger.LogError("_validRenderRect failed to be injected");
        }
        _renderStencilInfo = new StencilInfo()
        {
            ReferenceValue = 255,
            CompareFunction = (int)UnityEngine.Rendering.CompareFunction.Equal,
            StencilOperation = (int)UnityEngine.Rendering.StencilOp.Replace,
            WriteMask = 4,
            ReadMask = 2,
        };
        _dontRenderStencilInfo = new StencilInfo()
        {
            ReferenceValue = 99,
            CompareFunction = (int)UnityEngine.Rendering.CompareFunction.Equal,
            StencilOperation = (int)UnityEngine.Rendering.StencilOp.Keep,
            WriteMask = 255,
            ReadMask = 255
        };
        // One reused buffer for GetWorldCorners, so each rect test fills the same four-element
        // array instead of allocating a new one.
        _corners = new Vector3[4];
    }

    [Inject] public MenuChangedSignal MenuChangedSignal { get; set; }
    

    private Vector3[] _corners;
    /// <summary>
    /// Returns true if at least one of the rect's four world corners lies inside the valid area, so
    /// a rect that only partly overlaps counts. Each corner is moved into the area's local space
    /// before the Contains test.
    /// </summary>
    public bool IsInValidRenderRect(RectTransform rect)
    {
        bool isInRect = false;

        rect.GetWorldCorners(_corners);
        for (int i = 0; i < _corners.Length; i++)
        {
            Vector3 corner = _corners[i];
            Vector3 localPos = _validRenderRect.InverseTransformPoint(corner);
            
            if (_validRenderRect.rect.Contains(localPos))
            {
                isInRect = true;
                break;
            }
        }
        
        return isInRect;
    }

    public bool IsInValidRenderRect(Vector3 position)
    {
        Vector3 localPos = _validRenderRect.InverseTransformPoint(position);
        // Unlike the rect overload, this test passes allowInverse true, so an area with negative
        // width or height still contains points.
        return _validRenderRect.rect.Contains(localPos, true);
    }

    public void Initialize()
    {
        if (MenuChangedSignal != null) MenuChangedSignal.Register(OnMenuChanged);
    }

    private void OnMenuChanged(MenuChangeData obj)
    {
        // Example: for EndRoundRewards, sizeDelta.y and anchoredPosition.y both become 0. For any
        // other screen they become -100 and -50, which, with stretched vertical anchors and a
        // centered pivot, trims 100 units from the top edge only.
        if (obj.NewScreen == ScreenId.EndRoundRewards)
        {
            Vector2 size = _validRenderRect.sizeDelta;
            size.y = 0;
            _validRenderRect.sizeDelta = size;
            Vector2 pos = _validRenderRect.anchoredPosition;
            pos.y = 0;
            _validRenderRect.anchoredPosition = pos;
        }
        else
        {
            Vector2 size = _validRenderRect.sizeDelta;
            size.y = -100;
            _validRenderRect.sizeDelta = size;
            Vector2 pos = _validRenderRect.anchoredPosition;
            pos.y = size.y * 0.5f;
            _validRenderRect.anchoredPosition = pos;
        }

        // The mask is on for every screen except these four; when no mask was given, only the rect
        // changes.
        if (_mask2D != null) _mask2D.enabled = !(obj.NewScreen == ScreenId.SeasonStart ||
                                                 obj.NewScreen == ScreenId.SeasonResults ||
                                                 obj.NewScreen == ScreenId.BlueprintComplete ||
                                                 obj.NewScreen == ScreenId.EndRoundRewards);
    }
    
    public void Dispose()
    {
        if (MenuChangedSignal != null) MenuChangedSignal.UnRegister(OnMenuChanged);
    }
}
