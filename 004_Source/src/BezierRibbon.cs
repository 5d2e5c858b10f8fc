/*
 * Builds a flat ribbon mesh along a cubic Bezier curve and can fade it out over time. Init sets
 * the segment count and point array and creates or clears one dynamic mesh. Draw samples
 * segments+1 points and pushes each one sideways into two vertices, using width times the profile
 * curve. It then fills colours, UVs and two triangles per segment. FadeAlpha takes a snapshot of
 * the mesh colours, and Update scales that snapshot each frame until the fade ends and the
 * renderer is hidden. Call Init before Draw and Draw before FadeAlpha, since each uses state the
 * previous step sets.
 */
using UnityEngine;

public class BezierRibbon : BaseRibbon
{
    public Vector3 pnt1;
    public Vector3 pnt2;
    public Vector3 pnt3;
    public Vector3 pnt4;
    public int segments = 20;
    public float width;
    public float uScale;
    public MeshFilter filter;
    public Renderer renderer;
    public AnimationCurve profile;
    [SerializeField] private bool _useCurveAlpha;
    [SerializeField] private AnimationCurve _alphaCurve;
    float _segmentMultiplier;
    Mesh _newMesh;
    Color _tintColor = Color.white;
    point[] _points;
    float _fadeStart;
    float _fadeBlendMultiplier;
    bool _fade;
    Color[] _fadeColorsStart;
    float _fadeStartAlpha;
    float _fadeEndAlpha;

    public void Init(int segmentCount)
    {
        segments = segmentCount;
        // Step in t per segment: with 20 segments each step adds 0.05, so the last sample lands
        // exactly on t = 1.
        _segmentMultiplier = 1.0f / segments;

        // The mesh is reused on repeat Init calls, and Clear drops its old geometry instead of
        // allocating a new mesh.
        if (_newMesh == null)
        {
            _newMesh = new Mesh();
        }
        else
        {
            _newMesh.Clear();
        }

        // Tells Unity the vertex data will be rewritten often, as Draw does on every call.
        _newMesh.MarkDynamic();

        filter.sharedMesh = _newMesh;

        // One more point than segments so both ends of the curve are sampled: 20 segments give 21
        // points.
        _points = new point[segments + 1];

        renderer.enabled = true;

        // Stops any fade left over from an earlier use, so Update won't keep rewriting colours or
        // hide the renderer just enabled.
        _fade = false;
    }

    public void SetTintColor(Color color)
    {
        _tintColor = color;
    }

    public void Draw(Vector3 pos1, Vector3 pos2, Vector3 pos3, Vector3 pos4, float rangeMin, float rangeMax, float alpha = 1.0f, float uOffset = 0, float masterAlpha = 1.0f)
    {
        // Distance band over which distance-based alpha drops from 1 to 0.
        float range = rangeMax - rangeMin;

        pnt1 = pos1;
        pnt2 = pos2;
        pnt3 = pos3;
        pnt4 = pos4;

        for (int i = 0; i <= segments; i++)
        {
            float t = i * _segmentMultiplier;

            Vector3 pointVec = calcBezierPoint(pnt1, pnt2, pnt3, pnt4, t);

            point p; p = new point();

            p.position = pointVec;

            _points[i] = p;
        }

        // Six indices per segment (two triangles); the array is fetched from storage keyed by that
        // length.
        int[] triangles = _bufferStorage[segments * 6];

        for (int i = 0; i <= segments; i++)
        {
            // find alpha using our range
            float newAlpha;

            if (!_useCurveAlpha)
            {
                // Alpha from straight-line distance to the first point: with rangeMin 3 and
                // rangeMax 6, a point 4.5 away gets 1 - 0.5 = 0.5, and anything nearer than 3
                // stays at 1.
                newAlpha = (1.0f - Mathf.Clamp01((Vector3.Magnitude(_points[i].position - _points[0].position) - rangeMin) / range));
            }
            else
            {
                newAlpha = _alphaCurve.Evaluate((float)i / segments);
            }

            Vector3 normalVec;

            // Tangent by forward difference for early points and backward difference from
            // segments-1 on, so the last point, which has no next point, still gets a direction.
            if (i < segments - 1)
            {
                normalVec = _points[i + 1].position - _points[i].position;
            }
            else
            {
                normalVec = _points[i].position - _points[i - 1].position;
            }

            // Crossing the tangent with +Z gives the sideways direction in the XY plane, so the
            // ribbon lies flat facing Z.
            Vector3 orthoVector = Vector3.Cross(normalVec, new Vector3(0, 0, 1)).normalized;
            int vertexIndex = i * 2;
            // Start of this segment's six indices; it is negative at i = 0, but it is only used
            // when i > 0.
            int triIndex = (i - 1) * 6;

            float profileWidth = (profile.Evaluate((float)i / segments));

            // Half-width here is width times the profile sampled at i/segments, applied to both
            // sides of the point.
            Vector3 offsetVec = orthoVector * width * profileWidth;

            _verts[vertexIndex] = _points[i].position + offsetVec;
            _verts[vertexIndex + 1] = _points[i].position - offsetVec;

            _normals[vertexIndex] = Vector3.forward;
            _normals[vertexIndex + 1] = Vector3.forward;

            // U grows by uScale per point plus uOffset, so changing uOffset slides the texture
            // along the ribbon.
            float uCalc = (i * uScale) + uOffset;

            _uvs[vertexIndex] = new Vector2(uCalc, 0);
            _uvs[vertexIndex + 1] = new Vector2(uCalc, 1);

            // Vertex alpha is the caller's alpha times the range or curve alpha times masterAlpha,
            // and the whole colour is then tinted.
            Color tempColor = new Color(1.0f, 1.0f, 1.0f, alpha * newAlpha * masterAlpha) * _tintColor;

            _colors[vertexIndex] = tempColor;
            _colors[vertexIndex + 1] = tempColor;

            if (i > 0)
            {
                // Joins this vertex pair to the previous pair with two triangles; for i = 1 these
                // are (0,3,2) and (0,1,3).
                triangles[triIndex] = vertexIndex - 2;
                triangles[triIndex + 1] = vertexIndex + 1;
                triangles[triIndex + 2] = vertexIndex;

                triangles[triIndex + 3] = vertexIndex - 2;
                triangles[triIndex + 4] = vertexIndex - 1;
                triangles[triIndex + 5] = vertexIndex + 1;
            }
        }

        // Clearing first lets the new vertex array be assigned without clashing with the previous
        // triangle indices.
        _newMesh.Clear();

        _newMesh.vertices = _verts;
        _newMesh.triangles = triangles;
        _newMesh.normals = _normals;
        _newMesh.uv = _uvs;
        _newMesh.colors = _colors;

        // Bounds must follow the rewritten vertices, or culling would use the old extent.
        _newMesh.RecalculateBounds();
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t = 0 returns p1 and t = 1 returns p4, while p2 and p3 pull
    /// the curve without lying on it.
    /// </summary>
    Vector3 calcBezierPoint(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
    {
        float ti = 1.0f - t;

        return (ti * ti * ti * p1) + (3 * t * ti * ti * p2) + (3 * t * t * ti * p3) + (t * t * t * p4);
    }

    public void Clear()
    {
        // Only hides the renderer; the mesh and points are kept for the next Init and Draw.
        renderer.enabled = false;
    }

    public void FadeAlpha(float fadeDuratin, float startValue, float endValue)
    {
        // Unity returns a copy of the colours, so this snapshot stays at its start values and
        // Update's scaling does not compound across frames.
        _fadeColorsStart = _newMesh.colors;
        _fadeStart = Time.time;
        // Turns elapsed seconds into 0..1 progress: a 0.25 s fade gives 4 per second.
        _fadeBlendMultiplier = 1.0f / fadeDuratin;
        _fadeStartAlpha = startValue;
        _fadeEndAlpha = endValue;
        _fade = true;
    }

    void Update()
    {
        if (_fade)
        {
            // Progress passes 1 after the duration, and Color.Lerp clamps it.
            float baseAlpha = (Time.time - _fadeStart) * _fadeBlendMultiplier;

            Color[] tempColors = _newMesh.colors;

            for (int i = 0; i < tempColors.Length; i++)
            {
                // Only alpha changes, because both lerp ends keep RGB at 1.
                tempColors[i] = _fadeColorsStart[i] * Color.Lerp(new Color(1, 1, 1, _fadeStartAlpha), new Color(1, 1, 1, _fadeEndAlpha), baseAlpha);
            }

            _newMesh.colors = tempColors;

            // Once the fade completes, fading stops and the ribbon is hidden.
            if (baseAlpha >= 1.0f)
            {
                _fade = false;
                Clear();
            }
        }
    }

    /// <summary>
    /// Per-sample data; Draw fills only position.
    /// </summary>
    struct point
    {
        public Vector3 position;
        public Vector2 uv;
    }
}
