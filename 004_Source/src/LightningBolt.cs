/*
 * Shows a short-lived lightning bolt between two points by handing a jittered four-point Bezier to
 * a BezierRibbon and fading it. Display puts the inner control points at one third and two thirds
 * of the line and moves them randomly in X and Y. It picks a segment count from the bolt's length,
 * then calls the ribbon's Init, SetTintColor, Draw and FadeAlpha in that order.
 */
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
    public BezierRibbon ribbon;
    public float pulseDuration = 0.25f;
    public float movementRangeMin = 0.1f;
    public float movementRangeMax = 1.0f;
    public float rangeFade = 3.0f;
    public float segmentSpread = 1.0f;
    Vector3 _point1;
    Vector3 _point2;
    Vector3 _point3;
    Vector3 _point4;
    Vector3 _point2Offset;
    Vector3 _point3Offset;
    float _pulseStartTime;

    public void Display(Vector3 start, Vector3 end, Color tintColor, float range)
    {
        _point1 = start;
        _point2 = Vector3.Lerp(start, end, 0.33f);
        _point3 = Vector3.Lerp(start, end, 0.66f);
        _point4 = end;

        // Length relative to range, clamped: a 6-unit bolt with range 12 gives 0.5, so the jitter
        // is half of movementRangeMin.
        float val = Mathf.Clamp01(Vector3.Magnitude(end - start) / range);

        float rangeVar = movementRangeMin * val;

        _point2Offset = _point2 + new Vector3(Random.Range(-rangeVar, rangeVar), Random.Range(-rangeVar, rangeVar), 0);
        _point3Offset = _point3 + new Vector3(Random.Range(-rangeVar, rangeVar), Random.Range(-rangeVar, rangeVar), 0);

        _pulseStartTime = Time.time;

        // Roughly one segment per segmentSpread units, with at least 2; a length of 7.5 and spread
        // 1 gives 7.
        int segmentCount = (int)(Vector3.Magnitude(end - start) / segmentSpread);

        if (segmentCount < 2)
        {
            segmentCount = 2;
        }

        ribbon.Init(segmentCount);
        ribbon.SetTintColor(tintColor);
        // Alpha starts falling at distance range and reaches zero rangeFade further on; the pulse
        // start time doubles as the U offset, so each bolt's texture is shifted differently.
        ribbon.Draw(_point1, _point2Offset, _point3Offset, _point4, range, range + rangeFade, 1.0f, _pulseStartTime);
        // Fades from full to half alpha over pulseDuration, after which the ribbon hides itself.
        ribbon.FadeAlpha(pulseDuration, 1.0f, 0.5f);
    }
}
