/*
 * Draws a lightning bolt as a LineRenderer path from _startPosition along the trail's right axis,
 * rebuilt every update while firing. A 2D ray decides the shape: any hit gives a straight line,
 * and no hit gives a cubic Bezier whose first control point swings by a random angle, so the bolt
 * flickers. Clearing starts a one-time alpha fade that finally hides the line and clears the
 * firing flag.
 */
using System.Collections;
using System.Collections.Generic;
using Source.Core.Util;
using Source.Game.Data;
using Source.Game.Weapons.Trails;
using UnityEngine;

public class LightningTrail : MultiTexturedTrail
{
    private RaycastHit2D[] _hits;
    private const float ControlPointPositionOffSet = 350f;
    private const float LightningBoltSway = 30f;
    private List<Vector3> _pathPoints;
    private const float LightningBoltDelay = 0.4f;
    private bool _firing;
    private const int ControlPointCount = 3;
    private Vector2 _destinationPoint;

    [SerializeField]
    private List<Texture2D> _trailTextures;

    [SerializeField]
    private LineRenderer _lineRenderer;

    protected override void Awake()
    {
        base.Awake();

        _frameCount = _trailTextures.Count;
        _pathPoints = new List<Vector3>();
        _shaderPropertyBlock = new MaterialPropertyBlock();
        _hits = new RaycastHit2D[ControlPointCount - 1];
    }

    #region Bezier Curves References
    // http://www.siggraph.org/education/materials/HyperGraph/modeling/mod_tran/3drota.htm - 2D Rotations

    private Vector2 GenerateBezierPoint(float t, Vector2 c0, Vector2 c1, Vector2 c2, Vector2 c3)
    {
        Vector2 point = Vector2.zero;
        // Cubic Bernstein form with x = 1 - t. At t = 0.5 the weights are 0.125, 0.375, 0.375 and
        // 0.125, and t = 0 returns c0 exactly.
        float x = (1.0f - t);
        float t2 = t * t;
        float x2 = x * x;
        float x3 = (x2 * x);
        float t3 = (t2 * t);

        point = (x3 * c0);
        point += (3 * x2 * t * c1);
        point += (3 * x * t2 * c2);
        point += (t3 * c3);
        return point;
    }

    private void GenerateBezierCurve(Vector2 c0, Vector2 c1, Vector2 c2, Vector2 c3)
    {
        _lineRenderer.positionCount = 0;
        // One sample per whole unit of distance. A 32.8 unit span gives 32 points at t = 0 up to
        // 31/32, so c3 itself is never reached. A span under one unit leaves the line empty.
        int iterationCount = (int)(c3 - c0).magnitude;

        for (int i = 0; i < iterationCount; i++)
        {
            float t = (((float)i) / iterationCount);

            Vector2 point = GenerateBezierPoint(t, c0, c1, c2, c3);
            _pathPoints.Add(point);
        }

        if (_lineRenderer != null)
        {
            // Set position and initiate
            _lineRenderer.positionCount = iterationCount;
            _lineRenderer.SetPositions(_pathPoints.ToArray());
        }

        // Cleanup and destroy
        _pathPoints.Clear();
    }

    private void GenerateLinearMesh(Vector2 c0, Vector2 c3)
    {
        _lineRenderer.positionCount = 0;
        // Sampled the same way as the curve, stopping one step short of c3.
        int iterationCount = (int)(c3 - c0).magnitude;

        for (int i = 0; i < iterationCount; i++)
        {
            float t = (((float)i) / iterationCount);
            Vector2 dest = Vector2.Lerp(c0, c3, t);
            _pathPoints.Add(dest);
        }

        if (_lineRenderer != null)
        {
            // Set position and initiate
            _lineRenderer.positionCount = iterationCount;
            _lineRenderer.SetPositions(_pathPoints.ToArray());
        }

        // Cleanup and destroy
        _pathPoints.Clear();
    }
    #endregion

    private Vector2 GetRandomControlPointFromVec(Vector2 sourcePoint)
    {
        // Uniform angle within ±30 degrees, in radians for the rotation.
        float randomAngle = Random.Range(-LightningBoltSway, LightningBoltSway) * Mathf.Deg2Rad;
        return GetRotatedControlPoint(sourcePoint, randomAngle);
    }

    private Vector2 GetRotatedControlPoint(Vector2 sourcePoint, float angle)
    {
        Vector2 point = Vector2.zero;
        // This is a standard 2D rotation about the origin, so the caller passes the point relative
        // to the bolt start.
        point.x = (sourcePoint.x * MathUtility.Cos(angle)) - (sourcePoint.y * MathUtility.Sin(angle));
        point.y = (sourcePoint.x * MathUtility.Sin(angle)) + (sourcePoint.y * MathUtility.Cos(angle));
        return point;
    }

    IEnumerator FadeRoutine()
    {
        _fading = true;
        Color startColor = _lineRenderer.startColor;
        Color endColor = _lineRenderer.endColor;
        Color currentColor = Color.white;
        float fadeTime = 0f;
        // Mathf.Lerp clamps its fraction, so after LightningBoltDelay (0.4 s) alpha is exactly 0
        // and the loop ends.
        while (currentColor.a != 0)
        {
            currentColor.a = Mathf.Lerp(1f, 0f, fadeTime / LightningBoltDelay);
            _lineRenderer.startColor = currentColor;
            _lineRenderer.endColor = currentColor;
            fadeTime += Time.deltaTime;
            yield return null;
        }
        // Restores white, hides and empties the line, then clears both flags so a later enable can
        // fire again.
        _lineRenderer.startColor = Color.white;
        _lineRenderer.endColor = Color.white;
        _lineRenderer.enabled = false;

        if (_lineRenderer != null)
        {
            _lineRenderer.positionCount = 0;
        }
        _fading = false;
        _firing = false;
    }

    protected override void ClearTrailImplementation()
    {
        // Only a firing bolt that is not already fading starts a fade, so repeated clears do not
        // stack coroutines.
        if (!_fading && _firing)
        {
            StartCoroutine(FadeRoutine());
        }
    }

    protected override void UpdateTrailImplementation()
    {
        base.UpdateTrailImplementation();

        if (_lineRenderer != null &&
            _trailTextures != null &&
            _trailTextures.Count > 0)
        {
            _shaderPropertyBlock.SetTexture("_MainTex", _trailTextures[_currentFrame]);
            _lineRenderer.SetPropertyBlock(_shaderPropertyBlock);
        }

        if (_firing && _transform != null && _lineRenderer != null)
        {
            // Casts along the right axis up to 10000 units into the two-slot _hits buffer.
            int hitCount = Physics2D.RaycastNonAlloc(_startPosition, _transform.right, _hits, 10000f, 2816);
            // The origin is pinned to _startPosition, since SetTrailPosition does nothing here.
            _transform.position = _startPosition;
            _lineRenderer.enabled = true;

            float radius = 10.9375f;
            Vector2 point = new Vector2(radius, 0);

            // Points step 10.9375 units along the right axis. pointOne, pointTwo and
            // _destinationPoint sit at one, two and three steps, so the end is 32.8125 units out.
            Vector2 pointOne = ((new Vector2(_transform.right.x, _transform.right.y) * point.x) + new Vector2(_startPosition.x, _startPosition.y));
            Vector2 pointTwo = ((new Vector2(_transform.right.x, _transform.right.y) * point.x) + pointOne);
            _destinationPoint = ((new Vector2(_transform.right.x, _transform.right.y) * point.x) + pointTwo);

            bool canLinearize = (hitCount > 0);
            // The end is the first hit only when that hit is within 32.8125 units. A farther hit
            // still sets canLinearize, which gives a straight line to _destinationPoint.
            Vector2 pointFour = canLinearize && _hits[0].distance <= (point.x * 3.0f) ? new Vector3(x: _hits[0].point.x, y: _hits[0].point.y) : new Vector3(x: _destinationPoint.x, y: _destinationPoint.y);

            // Rotates pointOne about the start by shifting it to start-relative coordinates and
            // back. Only the Bezier branch uses it.
            pointOne = GetRandomControlPointFromVec(pointOne - new Vector2(_startPosition.x, _startPosition.y)) + new Vector2(_startPosition.x, _startPosition.y);

            if (canLinearize)
            {
                GenerateLinearMesh(_startPosition, pointFour);
            }
            else
            {
                GenerateBezierCurve(_startPosition, pointOne, pointTwo, pointFour);
            }
        }
    }

    protected override void SetTrailStateImplementation(bool enable)
    {
        if (_lineRenderer != null)
        {
            _lineRenderer.enabled = enable;
        }

        _updateTrail = enable;
        _firing = enable;
    }

    protected override void ResetTrailImplementation()
    {
        SetTrailStateImplementation(false);
        _fading = false;
    }

    protected override void DoTravel(float distance, Transform destination, Vector2 destinationPoint)
    {

    }

    public override void SetTrailPosition(Vector3 position)
    {
    }

    public override void SetTrailRotation(Vector3 rotation)
    {
        // The bolt runs along the right axis, so 90 degrees are added before the base applies the
        // z angle.
        rotation.z += 90f;
        base.SetTrailRotation(rotation);
    }

}
