/*
 * Builds a ribbon mesh behind a moving object. A point is recorded each time the object has moved
 * more than segementSpan, and the points sit in a ring buffer of maxSegments entries that drift
 * along a per-point wind direction, widen and fade as they age, and expire after lifespan seconds.
 * Each LateUpdate adds a point if needed, ages the points in _UpdatePlot, then rebuilds the
 * vertices, colours, UVs and triangles in _DrawTrail using buffers from the base class. OnEnable,
 * OnDisable and Clear reset the ring.
 */
using SYBEVAN;
using UnityEngine;

public class RibbonTrial : BaseRibbon
{
    #region Properties

    public MeshFilter trailFilter;
    public float segementSpan = 0.5f;
    public float lifespan = 1.5f;
    public float driftSpeeed = 1.0f;
    public float startWidth = 0.25f;
    public float endWidth = 0.75f;
    public float windDrift = 0.3f;
    public int maxSegments = 45;
    public float uScale = 0.5f;
    public bool dimLeadingEdge = true;

    #endregion

    #region Private Variables

    /// <summary>
    /// Ring buffer whose live points run from _startSegmentIndex for _segmentCount entries,
    /// wrapping past the end.
    /// </summary>
    private PlotPoint[] _points = null;
    private Vector3 _lastPos;
    private float _windDirection = 0f;
    private Mesh _trailMesh;
    private float _blendIncrement = 0f;
    private int _startSegmentIndex;
    private int _segmentCount;
    /// <summary>
    /// Texture u grows by uScale per point, so with 0.5 the texture repeats every two points.
    /// </summary>
    private float _currentUValue;

    private Color teamColor = new Color(1, 1, 1, 1);
    [SerializeField]
    private MeshRenderer _renderer;

    #endregion

    private struct PlotPoint
    {
        public Vector3 position;
        public float lifeStart;
        public Vector2 windDirection;
        public float blend;
        public float uValue;
        public bool live;
    }

    #region Initialization

    void Start()
    {
        if (_trailMesh == null)
        {
            _trailMesh = new Mesh();
        }

        InitializeRibbon();
    }
    #endregion

    #region Trail Rendering

    void LateUpdate()
    {
        Vector3 plotPoint = transform.position;

        float distance = (plotPoint - _lastPos).magnitude;

        // _lastPos moves only when a point is added, so small moves add up until they pass
        // segementSpan.
        if (distance > segementSpan)
        {
            _AddNewPoint(plotPoint);
            _lastPos = plotPoint;
        }
        // Keeps the object unrotated so vertices stored relative to transform.position line up
        // with world axes.
        transform.rotation = Quaternion.identity;
        _UpdatePlot();
        _DrawTrail();

    }
    #endregion

    #region Update Trail Data

    private void _UpdatePlot()
    {
        for (int i = 0; i < _points.Length; i++)
        {

            if (_points[i].live)
            {
                // Points share one lifespan and are added in time order, so the oldest, at the
                // start index, expires first and the start moves forward by one.
                if (_points[i].lifeStart + lifespan < Time.time)
                {
                    _points[i].live = false;
                    _startSegmentIndex++;
                    _segmentCount--;

                    if (_startSegmentIndex >= maxSegments)
            {
                        _startSegmentIndex = 0;
                    }
                    continue;
                }

                PlotPoint p = _points[i];
                // Drift moves each point driftSpeeed units per second along its own wind
                // direction.
                p.position += new Vector3(p.windDirection.x, p.windDirection.y, 0) * Time.deltaTime * driftSpeeed;
                p.blend += (_blendIncrement * Time.deltaTime);
                
                _points[i] = p;
            }
        }
    }
    private void _DrawTrail()
    {
        // Two points are needed to make one quad.
        if (_segmentCount < 2)
        {
            return;
        }


        // Six indices per quad between neighbouring points: 5 points give 24. Index arrays come
        // from the base class's storage keyed by that count; above TriangleMax the frame is
        // skipped.
        int triangleCount = (_segmentCount - 1) * 6;
        int[] tris = null;
        if (triangleCount <= TriangleMax)
        {
            tris = _bufferStorage[triangleCount];
        }
        else
        {
            Debug.LogWarning($"Buffer Storage doesn't contain segment count {triangleCount}");
            return;
        }
        // The two vertex slots just past the ribbon's own (2 points use 0 to 3, so 4 and 5).
        int lastPointIndex = _segmentCount * 2 + 2;

        int storageDex = 0;
        for (int i = _startSegmentIndex; i < _startSegmentIndex + _segmentCount; i++)
        {
            int realI = (i < _points.Length) ? i : i - _points.Length;

            if (_points[realI].live)
            {

                Vector3 toNextPoint;
                // Neighbour indices wrap around the array.
                int nextPoint = (realI == _points.Length - 1) ? 0 : realI + 1;
                int lastPoint = (realI == 0) ? _points.Length - 1 : realI - 1;

                if (storageDex == 0)
                { // First segment, make tangent line point to the next segment from first
                    toNextPoint = _points[nextPoint].position - _points[realI].position;
                }
                else if (storageDex == _segmentCount - 1)
                { // Last segment, make tangent line point to the last segment from last
                    toNextPoint = _points[realI].position - _points[lastPoint].position;
                }
                else
                {
                    // Middle points use the sum of the incoming and outgoing directions, which
                    // smooths the width direction at bends.
                    toNextPoint = (_points[realI].position - _points[lastPoint].position)
                        + (_points[nextPoint].position - _points[realI].position);
                }

                // Crossing with +Z gives a sideways direction in the XY plane: a move along
                // (1,0,0) gives (0,-1,0).
                Vector3 tangent = Vector3.Cross(toNextPoint, new Vector3(0, 0, 1)).normalized;

                // Each point owns two vertices, one on each side of the ribbon.
                int offset = storageDex * 2;
                
                if (realI >= _points.Length)
                {
                    _logger.LogError($"Index out of range. GameObject Name {gameObject.name} Parent Name {transform.parent.name}");
                    
                }

                 if (offset >= _verts.Length)
                 {
                    
                    _logger.LogError($"Xp out of range. GameObject Name {gameObject.name} Parent Name {transform.parent.name}");
                    
                 }

                // Width runs from startWidth to endWidth as blend goes from 0 to 1 over the
                // point's life.
                float currentWidth = Mathf.Lerp(startWidth, endWidth, _points[realI].blend);
                Vector3 tanOffset = tangent * currentWidth;

                // Vertices are stored relative to the object, since the mesh is drawn at its
                // transform.
                _verts[offset] = _points[realI].position + tanOffset - transform.position;
                _verts[offset + 1] = _points[realI].position - tanOffset - transform.position;
                _normals[offset] = Vector3.forward;
                _normals[offset + 1] = Vector3.forward;
                _uvs[offset] = new Vector2(_points[realI].uValue, 0);
                _uvs[offset + 1] = new Vector2(_points[realI].uValue, 1);
                // With dimLeadingEdge, the first and last points are fully transparent, so the
                // ribbon fades out at both ends.
                if ((storageDex == 0 || storageDex == _segmentCount -1) && dimLeadingEdge)
                {
                    Color color = new Color(teamColor.r, teamColor.g, teamColor.b, 0);
                    _colors[offset] = color;
                    _colors[offset + 1] = color;
                }
                else
                {
                    // Alpha falls as the point ages, then everything is tinted by teamColor.
                    Color color = new Color(1, 1, 1, 1 - _points[realI].blend) * teamColor;
                    _colors[offset] = color;
                    _colors[offset + 1] = color;
                }

                // Don't increment until we've handled a segement
                if (storageDex > 0)
                {
                    // Each point after the first adds two triangles that join its pair to the
                    // previous point's pair.
                    int current_tri = (storageDex - 1) * 6;

                    tris[current_tri] = offset - 2;
                    tris[current_tri + 1] = offset + 1;
                    tris[current_tri + 2] = offset;
                    tris[current_tri + 3] = offset - 2;
                    tris[current_tri + 4] = offset - 1;
                    tris[current_tri + 5] = offset + 1;

                }
                storageDex++;
            }
        }

        // No triangle uses these far-apart vertices, but they widen the mesh bounds.
        _verts[lastPointIndex - 2] = new Vector3(-100, -100, -100);
        _verts[lastPointIndex - 1] = new Vector3(100, 100, 100);

        // Clearing first lets new triangles be set without clashing with the old vertex data.
        _trailMesh.Clear();
        _trailMesh.vertices = _verts;
        _trailMesh.triangles = tris;
        _trailMesh.normals = _normals;
        _trailMesh.uv = _uvs;
        _trailMesh.colors = _colors;
    }

    private void _AddNewPoint(Vector3 plot)
    {
        // While the ring is full, new points are dropped until old ones expire.
        if (_segmentCount >= maxSegments)
        {
            return;
        }
        PlotPoint pointToAdd;

        pointToAdd = new PlotPoint();

        pointToAdd.position = plot;
        pointToAdd.lifeStart = Time.time;
        // Wind runs perpendicular to a random-walk angle that shifts by up to windDrift per point.
        pointToAdd.windDirection = new Vector2(-Mathf.Sin(_windDirection), Mathf.Cos(_windDirection));
        _windDirection += Random.Range(-windDrift, windDrift);
        pointToAdd.blend = 0.0f;
        pointToAdd.live = true;
        pointToAdd.uValue = _currentUValue;
        _currentUValue += uScale;
        // Appends after the newest live point, wrapping into the front of the array.
        int insertIndex = _startSegmentIndex + _segmentCount;
        int realInsert = (insertIndex < _points.Length) ? insertIndex : insertIndex - _points.Length;

        _points[realInsert] = pointToAdd;
        _segmentCount++;
    }
    #endregion

    #region Object State Functions

    private void OnEnable()
    {
        // Skips the first enable, before Start has built the ring; later enables rebuild it.
        if (_points != null)
        {
            if (_trailMesh == null)
            {
                _trailMesh = new Mesh();
            }

            InitializeRibbon();
        }
    }

    private void OnDisable()
    {
        ResetRibbonData();
    }
    #endregion

    #region Public Functions

    private void InitializeRibbon()
    {
        if (_points == null)
        {
            _points = new PlotPoint[maxSegments];
        }
        else
        {
            for (int i = 0; i < _points.Length; i++)
            {
                _points[i] = new PlotPoint();
            }
        }
        ResetRibbonData();
    }

    private void ResetRibbonData()
    {
        // Starting from the current position stops a re-enabled trail from adding a jump segment.
        _lastPos = transform.position;
        _windDirection = 0;

        if (_trailMesh != null)
        {
            _trailMesh.Clear();
            _trailMesh.MarkDynamic();
        }
        trailFilter.mesh = _trailMesh;
        // Blend rises by 1/lifespan per second, reaching about 1 as a point expires: a lifespan of
        // 1.5 gives about 0.67 per second.
        _blendIncrement = 1.0f / lifespan;
        _startSegmentIndex = 0;
        _segmentCount = 0;
        _currentUValue = 0;
    }

    /// <summary>
    /// Clear trail on next frame update;
    /// </summary>
    public void Clear()
    {
        // Only acts once a mesh exists, that is after Start or a later enable.
        if(_trailMesh != null)
        {
            InitializeRibbon();
        }
    }

    #endregion

    /// <summary>
    /// The colour is applied on the next _DrawTrail.
    /// </summary>
    internal void UpdateTrailColor(Color color)
    {
        teamColor = color;
    }
}
