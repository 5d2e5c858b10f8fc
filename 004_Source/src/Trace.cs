/*
 * Moves a transform in random axis-aligned steps, alternating between horizontal and vertical
 * legs. When it leaves a fixed rectangle, it waits and then jumps to a random spot.
 */
using UnityEngine;

public class Trace : MonoBehaviour
{

    [SerializeField] Transform xform;
    [SerializeField] float _speed;

    Vector3 _target;
    Vector3 _StartPos;
    [SerializeField] TrailRenderer _trail;

    float _startTime;
    float _blendTime;
    [SerializeField] float _scale;
    int _direction;

    bool _waiting;
    float _waitTime = 2f;
    float _waitStart;
    float _startZ;

    // Use this for initialization
    void Start()
    {
        // The starting z is kept so jumps change only x and y.
        _startZ = xform.localPosition.z;
        SetPosition();
        SetDirection();
        _waitTime = 2f;
    }

    // Update is called once per frame
    void Update()
    {
        // Lerp clamps t at 1, so the object holds at the target while SetDirection waits.
        float t = (Time.time - _startTime) / _blendTime;
        xform.localPosition = Vector3.Lerp(_StartPos, _target, t);

        // While waiting, SetDirection returns early, so it is called again every frame until the
        // wait ends.
        if (t >= 1)
        {
            SetDirection();
        }
    }

    void SetDirection()
    {
        if (!_waiting)
        {

            // Bounds are local units, ±32 on x and ±18 on y, not multiplied by _scale.
            if (xform.localPosition.x > 32 ||
                xform.localPosition.x < -32 ||
                xform.localPosition.y > 18 ||
                xform.localPosition.y < -18 ||
                _waiting)
            {
                _waiting = true;
                _waitStart = Time.time;
            }
        }

        if (_waiting)
        {
            // It waits _waitTime seconds (2) after leaving the bounds before jumping.
            if (Time.time < _waitTime + _waitStart) { return; }
            else
            {
                SetPosition();
                _waiting = false;
            }
        }

        // Directions 0 and 1 are horizontal and 2 and 3 are vertical; the integer Random.Range
        // excludes its max, so each leg switches axis.
        if (_direction < 2)
        {
            _direction = Random.Range(2, 4);
        }
        else
        {
            _direction = Random.Range(0, 2);
        }

        _StartPos = xform.localPosition;
        _startTime = Time.time;
        switch (_direction)
        {
            case 0:
                // The integer range gives 1 to 7 steps, each multiplied by _scale.
                _target = xform.localPosition + new Vector3(Random.Range(1, 8), 0, 0) * _scale;
                break;
            case 1:
                _target = xform.localPosition + new Vector3(-Random.Range(1, 8), 0, 0) * _scale;
                break;
            case 2:
                _target = xform.localPosition + new Vector3(0, Random.Range(1, 8), 0) * _scale;
                break;
            case 3:
                _target = xform.localPosition + new Vector3(0, -Random.Range(1, 8), 0) * _scale;
                break;
        }
        // _speed acts as seconds per unit, e.g. 0.5 over 4 units gives a 2-second leg.
        _blendTime = _speed * Vector3.Magnitude(xform.localPosition - _target);
    }

    void SetPosition()
    {
        _trail.enabled = false;
        // Integer ranges give x from -20 to 19 and y from -10 to 9, scaled, with z kept.
        xform.localPosition = new Vector3(Random.Range(-20, 20), Random.Range(-10, 10), _startZ) * _scale;
        _trail.enabled = true;
    }
}
