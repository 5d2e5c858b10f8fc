/*
 * Holds the settings for one step of the first-time user experience (FTUE): which UI shows, which
 * input is allowed, what the camera does, the tutorial text, its anchors, how the step ends and
 * its transition timing. The constructor only copies its arguments into readonly fields, so a step
 * cannot change after it is built. The only derived value is PostCompletionInputAvailability.
 */
using UnityEngine;


namespace Source.Core.FTUE
{
    /// <summary>
    /// This class defines the way certain aspects of the game will be
    /// configured for a single step in the FTUE. It's a data-class the
    /// holds simple data.
    /// </summary>
    public class FTUEStep 
    {
        /// <summary>
        /// Input allowed while the step runs; it also serves as the fallback for
        /// PostCompletionInputAvailability.
        /// </summary>
        public readonly FTUEUIVisibility UIVisibility;
        public readonly FTUEInputAvailability InputAvailability;
        public readonly FTUEInputAvailability PostCompletionInputAvailability;
        public readonly FTUECameraState CameraOverride;
        /// <summary>
        /// Null by default, and then no lerp target name is set.
        /// </summary>
        public readonly string CameraLerpTargetName;
        public readonly FTUEExitTriggerType ExitTriggerType;
        /// <summary>
        /// Meaning depends on ExitTriggerType; the default is 0.
        /// </summary>
        public readonly float ExitTypeParameter;
        public readonly string HeaderText;
        public readonly string BodyText;
        public readonly string CallToActionText;
        public readonly bool ShowOverlay;
        public readonly float OverlayFadeInDelay;
        public readonly FTUETransitionType TransitionOutType;
        public readonly float TransitionTime;
        public readonly bool TransitionCheckMark;
        /// <summary>
        /// Defaults to the anchor name "TextAnchor1" when the caller gives none.
        /// </summary>
        public readonly string TextBoxAnchorName;
        /// <summary>
        /// Null by default, unlike TextBoxAnchorName, which always has a name.
        /// </summary>
        public readonly string ArrowAnchorName;
        public readonly float ShowArrowDelay;
        public readonly float ShowPopupDelay;
        public readonly float MenuTransitionDelay;
        public readonly bool IsDynamic;

        /// <summary>
        /// Every parameter is optional, so callers can pass only the settings that differ from
        /// these defaults, usually as named arguments.
        /// </summary>
        public FTUEStep( FTUEUIVisibility uiVisibility = FTUEUIVisibility.Nothing,
                         FTUEInputAvailability inputAvailability = FTUEInputAvailability.Everything,
                         FTUEInputAvailability postCompletionInputAvailability = FTUEInputAvailability.Invalid,
                         FTUECameraState cameraOverride = FTUECameraState.DontOverride,
                         string cameraLerpTargetName = null,
                         FTUEExitTriggerType exitTriggerType = FTUEExitTriggerType.External,
                         float exitTypeParameter = 0,
                         string headerText = "",
                         string bodyText = "",
                         string callToActionText = "",
                         bool showOverlay = false,
                         float overlayFadeInDelay = 0,
                         FTUETransitionType transitionOutType = FTUETransitionType.None,
                         float transitionTime = 1,
                         bool transitionCheckMark = true,
                         string textBoxAnchorName = "TextAnchor1",
                         string arrowAnchorName = null,
                         float showArrowDelay = 0,
                         float showPopupDelay = 0,
                         float menuTransitionDelay = 0,
                         bool isDynamic = false)
        {
            UIVisibility = uiVisibility;
            InputAvailability = inputAvailability;
            // Invalid stands for "not given", and the step then keeps its own input rules after
            // completion. For example, inputAvailability = Nothing with the post value left as
            // Invalid gives PostCompletionInputAvailability = Nothing.
            PostCompletionInputAvailability = postCompletionInputAvailability == FTUEInputAvailability.Invalid ? inputAvailability : postCompletionInputAvailability;
            CameraOverride = cameraOverride;
            CameraLerpTargetName = cameraLerpTargetName;
            ExitTriggerType = exitTriggerType;
            ExitTypeParameter = exitTypeParameter;
            HeaderText = headerText;
            BodyText = bodyText;
            CallToActionText = callToActionText;
            ShowOverlay = showOverlay;
            OverlayFadeInDelay = overlayFadeInDelay;
            TransitionOutType = transitionOutType;
            TransitionTime = transitionTime;
            TransitionCheckMark = transitionCheckMark;
            TextBoxAnchorName = textBoxAnchorName;
            ArrowAnchorName = arrowAnchorName;
            ShowArrowDelay = showArrowDelay;
            ShowPopupDelay = showPopupDelay;
            MenuTransitionDelay = menuTransitionDelay;
            IsDynamic = isDynamic;
        }
    }
}
