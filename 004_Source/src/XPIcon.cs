/*
 * Flashes the image from its starting colour toward yellow and then snaps it back.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class XPIcon : SYBEVANBehaviour
{
    private const float AnimationDuration = 0.1f;

    [SerializeField]
    private Image _image;
    private bool _playAnimation;
    private float _elapsedTime;
    private Color _startColor;
    private Color _endColor;

    private void Start()
    {
        _startColor = _image.color;
        // The flash target; the colour captured in Start is the one each flash returns to.
        _endColor = new Color(1.0f, 0.96f, 0.16f);
    }

    public void PlayAnimation()
    {
        // Calls made during a flash are ignored, and a new flash starts from the start colour.
        if (!_playAnimation)
        {
            _playAnimation = true;
            _elapsedTime = 0f;
            _image.color = _startColor;
        }
    }

    private void Update()
    {
        if (_playAnimation)
        {
            if (_elapsedTime < AnimationDuration)
            {
                _image.color = Color.Lerp(_startColor, _endColor, _elapsedTime / AnimationDuration);
                // Time runs 1.5 times faster, so the 0.1 s flash lasts about 0.067 s. The colour
                // never fully reaches the target, because it resets on the frame after the time
                // passes 0.1.
                _elapsedTime += Time.deltaTime * 1.5f;
            }
            else
            {
                _playAnimation = false;
                _elapsedTime = 0f;
                _image.color = _startColor;
            }
        }
    }
}
