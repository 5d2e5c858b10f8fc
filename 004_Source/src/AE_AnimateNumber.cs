/*
 * Shows an integer between startValue and endValue, picked by the fraction value that something
 * else drives each frame, and plays a tick sound whenever value changes. Dispose clears the
 * injected audio service, so no ticks play after that.
 */
using TMPro;
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;

/// <summary>
/// animate between 2 numbers based on a value
/// </summary>
public class AE_AnimateNumber : SYBEVANBehaviour, System.IDisposable
{
    public string prefix = string.Empty;
    public int startValue;
    public int endValue;
    public float value;
    public TextMeshProUGUI text;
    
    public AudioEvent _tickAudio;
    
    [Inject]
    private IAudioService AudioService
    {
        set => _audioService = value;
    }
    
    private IAudioService _audioService;

    private float _oldValue;

    protected override void Awake()
    {
        base.Awake();
        _oldValue = value;
    }

    public void Dispose()
    {
        _audioService = null;
    }

    void Update()
    {
        // Lerp clamps value to 0..1 and the cast truncates, so startValue 0, endValue 10 and value
        // 0.55 give 5.5, shown as prefix + "5".
        text.text = prefix + (int)Mathf.Lerp(startValue, endValue, value);
        if (value != _oldValue)
        {
            _oldValue = value;
            if (_audioService != null && _tickAudio != null)
            {
                _audioService.Play(_tickAudio);
            }
        }
			
    }
}
