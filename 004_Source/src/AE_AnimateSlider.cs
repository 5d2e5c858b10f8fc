/*
 * Drives an XP bar from an externally animated value in 0..1. Populate splits the animation into a
 * phase for startLevel's bar and, when endLevel is higher, a second phase for endLevel's bar, and
 * records the fraction of the animation at which the level boundary is crossed. Each Update maps
 * value to time within the current phase, interpolates the XP shown within that level, and writes
 * the fill, the "n/m" or "MAX" text and a tick sound. On entering the second phase it fires the
 * level-up trigger once, empties the base bar, shows the new level and switches the bar colours.
 * Populate must run before value starts moving.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;

/// <summary>
/// animate a slider with xp bar, it will animate the top bar based on a value up until
/// the max level up, then at level up it will switch to an aninmation for leveling up and set the top bar to 0,
/// and filling the rest at the end of the animation based on the remaining animation. It will also increment the level.
/// </summary>
public class AE_AnimateSlider : SYBEVANBehaviour, IInitialize, IDisposable
{
    /// <summary>
    /// Overall animation time, expected in 0..1; MapAnimationTimeToPhaseTime turns it into time
    /// within the current phase.
    /// </summary>
    public float value;

    [SerializeField]
    private AudioEvent _tickAudio;
    [SerializeField]
    private Slider _baseXPSlider;
    [SerializeField]
    private Slider _xpSlider;
    [SerializeField]
    private Image barImage;
    [SerializeField] 
    private Image barGlowImage;
    [SerializeField]
    private Color defaultColor = Color.green;
    [SerializeField]
    private Color completeColor = Color.white;
    [SerializeField]
    private TMP_Text _levelText;
    [SerializeField]
    private TMP_Text _xpText;
    [SerializeField]
    private string _levelPrefix = "LVL ";
    [SerializeField]
    private Animator _animator;
    
    [Inject]
    private IAudioService AudioService
    {
        set => _audioService = value;
    }
    
    private IAudioService _audioService;

    private bool _isTwoPhase;
    /// <summary>
    /// Fraction of the overall animation at which the level boundary is reached; it is only set
    /// when _isTwoPhase.
    /// </summary>
    private float _secondPhaseT;
    private XPData _phase1;
    private XPData _phase2;
    private string _levelUpParam;
    /// <summary>
    /// Set once per Populate when value reaches _secondPhaseT; it also selects _phase2 over _phase1
    /// from then on.
    /// </summary>
    private bool _hasTriggeredLevelUp;
    /// <summary>
    /// Holds -1 after SetInitialUI, so the first change of numerator does not tick.
    /// </summary>
    private float _previousNumerator;

    protected override void Awake()
    {
        base.Awake();

        if (_animator == null)
        {
            LogError($"{nameof(_animator)} is null!");
        }
    }

    public void Initialize()
    {
        if (_audioService == null)
        {
            LogError($"{nameof(_audioService)} is null!");
        }
    }
    
    public void Dispose()
    {
        _audioService = null;
    }

    void Update()
    {
        // This check runs before the phase is chosen, so the frame that crosses _secondPhaseT
        // already draws from _phase2.
        if (_isTwoPhase && !_hasTriggeredLevelUp && value >= _secondPhaseT)
        {
            _hasTriggeredLevelUp = true;
            if (_animator != null)
            {
                _animator.SetTrigger(_levelUpParam);
            }
            if (_baseXPSlider != null)
            {
                _baseXPSlider.value = 0f;
            }

            if (_levelText != null)
            {
                _levelText.text = _levelPrefix + _phase2.Level;
            }

            if (barImage != null)
            { 
                barImage.color = completeColor;
            }

            if (barGlowImage != null)
            { 
                barGlowImage.color = completeColor;
            }
        }

        XPData xpData = _hasTriggeredLevelUp ? _phase2 : _phase1;
        
        float phaseT = MapAnimationTimeToPhaseTime(value);
        float numerator = Mathf.Lerp(xpData.StartDisplayXP, xpData.EndDisplayXP, phaseT);
        // The text uses the truncated value, while the slider fill below uses the unrounded
        // numerator.
        int intNumerator = (int) numerator;
        int denominator = xpData.LevelDisplayXP;

        if (intNumerator < 0)
        {
            // Both range checks only log; the frame is still drawn with the out-of-range value.
            LogError("Numerator below 0: {0}\n{1}", intNumerator, xpData);
        }

        if (intNumerator > denominator)
        {
            LogError("Numerator out of range: {0}\n{1}", intNumerator, xpData);
        }

        if (_xpSlider != null && _xpText != null)
        {
            // At max level LevelDisplayXP is 0, so any numerator of 0 or more takes this branch.
            if (xpData.IsMax && intNumerator >= denominator)
            {
                _xpText.text = "MAX";
                _xpSlider.value = 1f;
            }
            else
            {
                _xpText.text = intNumerator + "/" + denominator;
                _xpSlider.value = numerator / denominator;
            }
        }
        
        // The comparison uses the float numerator, so a tick plays on every frame the interpolated
        // XP moves, not only when the shown integer changes.
        if (_audioService != null && _tickAudio != null && numerator != _previousNumerator)
        {
            // Don't play the audio on the first update call
            if (_previousNumerator != -1)
            {
                _audioService.Play(_tickAudio);
            }
            
            _previousNumerator = numerator;
        }
    }

    /// <summary>
    /// getXPRequired(n) is used as the cumulative XP at the end of level n, and a result of 0 marks
    /// that there is no further level. Call this before animating value.
    /// </summary>
    public void Populate(string levelUpParam, int startLevel, int endLevel, int totalStartXP, int totalEndXP, XPToCompleteLevelHandler getXPRequired)
    {
        // With this flag the max-level error below is skipped only when the FTUE service instance
        // exists and reports IsActive as true.
        bool isFTUE = true;

        if (startLevel > endLevel)
        {
            LogError("Level has decreased, this is not currenty supported, startLevel: {0}, endLevel: {1}", startLevel, endLevel);
        }

        _hasTriggeredLevelUp = false;
        _levelUpParam = levelUpParam;
        // Only one transition is modelled: the second phase always shows endLevel's bar, whatever
        // the gap between the levels.
        _isTwoPhase = endLevel > startLevel;
        
        _phase1 = CalculatePhase(true, startLevel, totalStartXP, totalEndXP, getXPRequired);
        if (endLevel > startLevel && _phase1.IsMax && !(Source.Core.FTUE.FTUEService.Instance?.IsActive == isFTUE))
        {
            LogError("Level was calculated as max level but we are leveling up? startLevel: {0}, endLevel: {1}\n{2}", startLevel, endLevel, _phase1);
        }
        
        if (_isTwoPhase)
        {
            _phase2 = CalculatePhase(false, endLevel, totalStartXP, totalEndXP, getXPRequired);
            int xpToReachNewLevel = getXPRequired(_phase1.Level);
            // For example, with totalStartXP 100, totalEndXP 300 and getXPRequired(startLevel)
            // 150, the result is 0.25: the first quarter of the animation fills the old level's
            // bar and the rest fills the new one.
            _secondPhaseT = Mathf.InverseLerp(totalStartXP, totalEndXP, xpToReachNewLevel);
        }
        
        // Set to start level
        if (_levelText != null)
        {
            _levelText.text = _levelPrefix + startLevel;
        }

        // Runs after the phases are computed, because it reads _phase1.
        SetInitialUI();
    }

    private void SetInitialUI()
    {
        if (_baseXPSlider != null)
        {
            // Set the base bar to show the progress to the new level
            if (_phase1.StartDisplayXP >= _phase1.LevelDisplayXP)
            {
                _baseXPSlider.value = 1f;
            }
            else
            {
                _baseXPSlider.value = (float)_phase1.StartDisplayXP / _phase1.LevelDisplayXP;
            }
        }

        if (barImage != null)
        { 
            barImage.color = defaultColor;
        }

        if (_xpSlider != null)
        {
            _xpSlider.value = 0f;
        }

        // The -1 marks that no tick has played yet since the last Populate.
        _previousNumerator = -1;
    }

    /// <summary>
    /// Example: level 3 with getXPRequired(2) 200, (3) 350 and (4) 500, totalStartXP 250 and
    /// totalEndXP 400. The XP is clamped to 250..350, which gives LevelDisplayXP 150,
    /// StartDisplayXP 50 and EndDisplayXP 150, so the bar fills from 50/150 to 150/150.
    /// </summary>
    private XPData CalculatePhase(bool firstPhase, int level, int totalStartXP, int totalEndXP, XPToCompleteLevelHandler getXPRequired)
    {
        XPData data = new XPData();
        
        // Get XP for current start level
        int xpForLevelStart = getXPRequired(level - 1);
        
        int xpForLevelEnd = getXPRequired(level);
        
        // Get XP for next level to track max level
        int nextLevelXP = getXPRequired(level + 1);

        // Normalize xp values
        int startXP = Mathf.Clamp(totalStartXP, xpForLevelStart, xpForLevelEnd);
        int endXP = Mathf.Clamp(totalEndXP, xpForLevelStart, xpForLevelEnd);
        
        data.Level = level;
        // The level counts as max when it, or the one after it, has no XP requirement.
        data.IsMax = xpForLevelEnd == 0 || nextLevelXP == 0;
        int levelXPStart = xpForLevelStart;
        // At max level the span collapses to zero, which sends Update and SetInitialUI to their
        // full-bar branches.
        int levelXPEnd = data.IsMax ? xpForLevelStart : xpForLevelEnd;
        data.LevelDisplayXP = levelXPEnd - levelXPStart;
        data.StartDisplayXP = startXP - xpForLevelStart;
        data.EndDisplayXP = endXP - xpForLevelStart;
        
        // These checks only log. Phase 1 checks the start XP and phase 2 the end XP, and the
        // values were already clamped above.
        if (!data.IsMax)
        {
            if (firstPhase && (totalStartXP < xpForLevelStart || totalStartXP > xpForLevelEnd))
            {
                LogError("Start xp was {0}, not in the range of level {1} [{2}, {3}]\n{4}", totalStartXP, level, xpForLevelStart, xpForLevelEnd, data);
            }
            else if (!firstPhase && (totalEndXP < xpForLevelStart || totalEndXP > xpForLevelEnd))
            {
                LogError("End xp was {0}, not in the range of level {1} [{2}, {3}], startXP: {4}\n{5}", totalEndXP, level, xpForLevelStart, xpForLevelEnd, totalStartXP, data);
            }
        }
        else
        {
            if (firstPhase && totalStartXP < xpForLevelStart)
            {
                LogError("MaxXP: Start xp was {0}, not in the range of level {1} [{2}, {3}]\n{4}", totalStartXP, level, xpForLevelStart, xpForLevelEnd, data);
            }
            else if (!firstPhase && totalEndXP < xpForLevelStart)
            {
                LogError("MaxXP: End xp was {0}, not in the range of level {1} [{2}, {3}], startXP: {4}\n{5}", totalEndXP, level, xpForLevelStart, xpForLevelEnd, totalStartXP, data);
            }
        }
        
        return data;
    }

    /// <summary>
    /// Example: with _secondPhaseT 0.25 and value 0.5 after level-up, the result is
    /// InverseLerp(0.25, 1, 0.5) = 0.333. Both InverseLerp calls clamp the result to 0..1.
    /// </summary>
    private float MapAnimationTimeToPhaseTime(float animationT)
    {
        float phaseT;

        if (_isTwoPhase)
        {
            if (!_hasTriggeredLevelUp)
            {
                phaseT = Mathf.InverseLerp(0f, _secondPhaseT, animationT);
            }
            else
            {
                phaseT = Mathf.InverseLerp(_secondPhaseT, 1f, animationT);
            }
        }
        else
        {
            phaseT = animationT;
        }

        return phaseT;
    }

    /// <summary>
    /// Display values are relative to the start of the level, so 0 is an empty bar and
    /// LevelDisplayXP is a full one.
    /// </summary>
    private struct XPData
    {
        public int Level;
        
        public int LevelDisplayXP;
        
        public int StartDisplayXP;
        
        public int EndDisplayXP;
        
        public bool IsMax;

        public override string ToString()
        {
            return
                $"XPData: Level: {Level}, LevelDisplayXP: {LevelDisplayXP}, StartDisplayXP: {StartDisplayXP}, EndDisplayXP: {EndDisplayXP}, IsMax: {IsMax}";
        }
    }

    public delegate int XPToCompleteLevelHandler(int level);
}
