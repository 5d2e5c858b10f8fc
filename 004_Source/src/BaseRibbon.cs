using System.Collections.Generic;
using SYBEVAN;
using UnityEngine;

/// <summary>
/// Shared storage for ribbon meshes: vertex, normal, uv and colour arrays with room for
/// MaxPoints points (two vertices each, plus a spare pair), and triangle index buffers for strips
/// of any length up to TriangleMax indices, looked up by their exact length.
/// </summary>
public abstract class BaseRibbon : SYBEVANBehaviour
{
    /// <summary>
    /// The most points a ribbon draws.
    /// </summary>
    protected const int MaxPoints = 64;

    /// <summary>
    /// The largest index buffer kept: two triangles for each span between MaxPoints points.
    /// </summary>
    protected const int TriangleMax = (MaxPoints - 1) * 6;

    /// <summary>
    /// Index buffers by length (6, 12, ... TriangleMax). A buffer of n indices joins n / 6 + 1
    /// vertex pairs: span s uses pairs s - 1 and s.
    /// </summary>
    protected static readonly Dictionary<int, int[]> _bufferStorage = CreateBufferStorage();

    protected Vector3[] _verts;
    protected Vector3[] _normals;
    protected Vector2[] _uvs;
    protected Color[] _colors;

    protected override void Awake()
    {
        base.Awake();

        int vertexCount = MaxPoints * 2 + 2;
        _verts = new Vector3[vertexCount];
        _normals = new Vector3[vertexCount];
        _uvs = new Vector2[vertexCount];
        _colors = new Color[vertexCount];
    }

    private static Dictionary<int, int[]> CreateBufferStorage()
    {
        var storage = new Dictionary<int, int[]>();

        for (int length = 6; length <= TriangleMax; length += 6)
        {
            int[] triangles = new int[length];

            for (int span = 1, index = 0; index < length; span++, index += 6)
            {
                int vertexIndex = span * 2;
                triangles[index] = vertexIndex - 2;
                triangles[index + 1] = vertexIndex + 1;
                triangles[index + 2] = vertexIndex;
                triangles[index + 3] = vertexIndex - 2;
                triangles[index + 4] = vertexIndex - 1;
                triangles[index + 5] = vertexIndex + 1;
            }

            storage[length] = triangles;
        }

        return storage;
    }
}
