using System;
using UnityEngine;

/// <summary>
/// Draws a four-point Bezier ribbon behind the emitter and drives its particle systems. Points 1-3
/// chase their targets by lerping each frame, so the ribbon bends as the emitter moves.
/// </summary>
public class Wake : MonoBehaviour {
   

    /// <summary>
    /// The Spacing between the control points of the ribbon, keeping all other things the same this
    /// is a good prop to play with to understand what it does
    /// </summary>
    [SerializeField]
    float _spacing = 1.0f;

    /// <summary>
    /// Whether or not the ribbon should always face down (ie. assume movement from top->bottom) as opposed
    /// to facing away from the emitter 
    /// </summary>
    [SerializeField]
    bool _faceDown = true;

    /// <summary>
    /// The speed in UV space at which the texture across the ribbon scrolls
    /// </summary>
    [SerializeField]
    float _scrollSpeed;

    /// <summary>
    /// Speed of the control point interpolation 
    /// </summary>
    [SerializeField]
    float _lerpSpeed1 = 0.5f;

    /// <summary>
    /// Speed of the control point interpolation 
    /// </summary>
    [SerializeField]
    float _lerpSpeed2 = 0.5f;

    /// <summary>
    /// Speed of the control point interpolation 
    /// </summary>
    [SerializeField]
    float _lerpSpeed3 = 0.5f;

    /// <summary>
    /// The length of time it takes for the ribbon to grow to its full size
    /// </summary>
    [SerializeField]
    float _startDuration = 0.2f;

    private float _startingAlpha = 1.0f;
    public float alpha = 1.0f;

    public float StartingAlpha { get { return _startingAlpha; } set { _startingAlpha = value; } }

    float _fluxStartTime;
    [SerializeField] float _minAlpha;
    [SerializeField] float _maxAlpha;
    [SerializeField] BezierRibbon _ribbon;
    [SerializeField] Transform _plume;
    [SerializeField] ParticleSystem[] _sys;

    Vector3[] _pointsLocs;  

    Vector3 _oldPointsLocs1;
    Vector3 _oldPointsLocs2;
    Vector3 _oldPointsLocs3;

    /// <summary>
    /// Whether or not the ribbon is currently drawing
    /// </summary>
    bool _running;
    bool _rampUp;
    bool _rampDown;

    public Transform aimPoint;

    private bool _invis = false;


    // Use this for initialization
    void Start () {
        var pos = transform.position;
        _pointsLocs = new Vector3[4];

        //initialize off screen so we don't see the starting position of the ribbons 
        _oldPointsLocs1 = pos + new Vector3(0, _spacing, 0);
        _oldPointsLocs2 = pos + new Vector3(0, _spacing*2, 0);
        _oldPointsLocs3 = pos + new Vector3(0, _spacing*3, 0);

        for (int i = 0; i < _sys.Length; i++)
        {
            _sys[i].Stop();
        }
    }

    /// <summary>
    /// Emit(true) restarts the ribbon and grows its spacing from -0.25 to _spacing over
    /// _startDuration. Emit(false) fades it to zero alpha over the same duration, then clears it.
    /// Emit(true) does nothing when _ribbon is null.
    /// </summary>
    public void Emit(bool state)
    {
        if (state)
        {
            if (_ribbon == null) { return; }

            _fluxStartTime = Time.time;
            _running = true;
            _rampUp = true;
            _rampDown = false;
            //initialize off screen so we don't see the starting position of the ribbons 
            var pos = transform.position;
            _pointsLocs = new Vector3[4];
            _oldPointsLocs1 = pos + new Vector3(0, -0.25f, 0);
            _oldPointsLocs2 = pos + new Vector3(0, -0.50f, 0);
            _oldPointsLocs3 = pos + new Vector3(0, -0.75f, 0);

            _ribbon.Init(12);

            // Particles start only when alpha is exactly 1. Update starts or stops them later if
            // alpha changes.
            if (alpha == 1)
            {
                _invis = false;
                for (int i = 0; i < _sys.Length; i++)
                {
                    _sys[i].Play();
                }
            }
        }
        else
        {
            // The fade reuses _fluxStartTime and cancels any ramp-up still in progress.
            _fluxStartTime = Time.time;
            _rampUp = false;
            _rampDown = true;
        }

    }

    // Update is called once per frame
    void Update () {

        if (_running)
        {
            float thisSpacing = _spacing;
            if (_rampUp)
            {
                // Example: with _startDuration 0.2 and 0.1 s elapsed, t = 0.5 and spacing =
                // Lerp(-0.25, 1, 0.5) = 0.375.
                float t = (Time.time - _fluxStartTime) / _startDuration;
                if (t >= 1f)
                {
                    _rampUp = false;
                }
                else
                {
                    thisSpacing = Mathf.Lerp(-0.25f, _spacing, t);
                }
            }

            float alphaStart = _startingAlpha;
            if (_rampDown)
            {
                
                float t = (Time.time - _fluxStartTime) / _startDuration;
                if (t >= 1f)
                {
                    _rampDown = false;
                    _running = false;
                    _ribbon.Clear();
                    for (int i = 0; i < _sys.Length; i++)
                    {
                        _sys[i].Stop();
                    }
                    return;
                }
                else
                {
                    // Alpha falls linearly from _startingAlpha to 0 over _startDuration.
                    alphaStart = Mathf.Lerp(_startingAlpha, 0, t);
                }
            }

            // This forces world-forward facing every frame, whatever the parent's rotation.
            transform.forward = Vector3.forward;
            // The compare is exact, so any alpha other than 1 hides the particles. They return
            // only when alpha is exactly 1 again.
            if(alpha != 1 && !_invis)
            {
                _invis = true;
                for (int i = 0; i < _sys.Length; i++)
                {
                    _sys[i].Stop();
                }
            }
            if(alpha == 1 && _invis)
            {
                _invis = false;
                for (int i = 0; i < _sys.Length; i++)
                {
                    _sys[i].Play();
                }
            }
            Vector3 pos = transform.position;
            var backDirection = new Vector3(0f, 1.0f, 0f);
            transform.TransformPoint(backDirection);
            if (!_faceDown && aimPoint != null)
            {
                // In aim mode, the ribbon trails directly away from aimPoint instead of straight
                // up.
                backDirection = Vector3.Normalize(pos - aimPoint.position);
            }

            _pointsLocs[0] = pos;
            _pointsLocs[1] = pos + backDirection * thisSpacing;   
            _pointsLocs[2] = pos + backDirection * thisSpacing * 2; 
            _pointsLocs[3] = pos + backDirection * thisSpacing * 3;

            //lerp to these new points
            _oldPointsLocs1 = Vector3.Lerp(_oldPointsLocs1, _pointsLocs[1], _lerpSpeed1);
            _oldPointsLocs2 = Vector3.Lerp(_oldPointsLocs2, _pointsLocs[2], _lerpSpeed2);
            _oldPointsLocs3 = Vector3.Lerp(_oldPointsLocs3, _pointsLocs[3], _lerpSpeed3);

            //draw the ribbon for this frame
            _ribbon.Draw(_pointsLocs[0] - pos, _oldPointsLocs1 - pos, _oldPointsLocs2 - pos, _oldPointsLocs3 - pos,
                _minAlpha, _maxAlpha, 1.0f, Time.time * _scrollSpeed, alphaStart * alpha);

            if (_faceDown)
            {
                if (_sys.Length > 0 && _plume != null)
                {
                    // The plume points from the ribbon's tail toward the emitter.
                    _plume.up = _pointsLocs[0] - (_oldPointsLocs3);
                }
            }
        }
	}

    /// <summary>
    /// This stops everything at once, with no fade-out.
    /// </summary>
    internal void Clear()
    {
        var len = _sys.Length; 
		for(int i=0; i<len; i++)
        {
           _sys[i].Stop();
        }

        if(_ribbon != null)
        {
            _ribbon.Clear();
        }

        _running = false;      
    }
}
