/*
 * Holds shared render constants and plain data types. Sorting-layer IDs and layer indices are
 * looked up by name once, when each class is first used. The other types carry mesh-combining
 * data: a renderer with its parent, a bone offset with its parent transform, a mesh with its
 * matrix, a pairing of those two, and a combined result with bone weights, bind poses and a
 * SkinnedMeshRenderer.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public static class SortingLayerNames
    {
        /// <summary>
        /// nameof gives the field name, so the sorting layers must be named exactly Projectiles and
        /// ProjectileTrails.
        /// </summary>
        public static readonly int Projectiles = SortingLayer.NameToID(nameof(Projectiles));
        public static readonly int ProjectileTrails = SortingLayer.NameToID(nameof(ProjectileTrails));
    }
    
    public static class LayerMaskIDs
    {
        /// <summary>
        /// NameToLayer returns -1 when no layer has that name, so a renamed layer shows up here as
        /// -1.
        /// </summary>
        public static readonly int BackgroundUI	= LayerMask.NameToLayer("BackgroundUI");
        public static readonly int ThreeDUI		= LayerMask.NameToLayer("3DUI");
    }

    public class CombineInstanceInfo
    {
        public Renderer _renderer;
        public Transform _parent;

        public CombineInstanceInfo(Renderer renderer, Transform parent)
        {
            _renderer = renderer;
            _parent = parent;
        }
    }

    /// <summary>
    /// Pairs a bone offset with the transform it belongs to.
    /// </summary>
    public struct ParentInfo
    {
        public int _boneOffset;
        public Transform _parentTransform;
        
        public ParentInfo(int boneOffset, Transform parent)
        {
            _boneOffset = boneOffset;
            _parentTransform = parent;
        }
    }
    
    /// <summary>
    /// Ties each renderer's source info to its mesh and matrix through the tuple base class.
    /// </summary>
    public class CombineMeshData : SYBEVAN.Tuples.Tuple<CombineInstanceInfo, SYBEVANCombineInstance>
    {
        public CombineMeshData(CombineInstanceInfo info, SYBEVANCombineInstance instance) : base(info, instance)
        {
        }
    }
    
    public class SYBEVANCombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
        
        public SYBEVANCombineInstance(Mesh mesh, Matrix4x4 transform)
        {
            this.mesh = mesh;
            this.transform = transform;
        }
        
        /// <summary>
        /// With no arguments it has no mesh and an identity matrix, so it adds no offset.
        /// </summary>
        public SYBEVANCombineInstance()
        {
            mesh = null;
            transform = Matrix4x4.identity;
        }
    }

    /// <summary>
    /// Only references are stored: the lists passed in are held, not copied, so the caller's later
    /// changes show up here.
    /// </summary>
    public class CombinedMesh
    {
        public System.Collections.Generic.List<CombineMeshData> _meshData;
        public System.Collections.Generic.List<BoneWeight> _boneWeights;
        public System.Collections.Generic.List<Transform> _targetBones;
        public System.Collections.Generic.List<Matrix4x4> _bindPoses;
        public Animator _animator;
        public MeshFilter _meshFilter;
        public SkinnedMeshRenderer _renderer;
        public GameObject _combinedMeshRoot;
        public string _id;
        
        public CombinedMesh(System.Collections.Generic.List<CombineMeshData> meshData, System.Collections.Generic.List<BoneWeight> boneWeights, System.Collections.Generic.List<Transform> bones, System.Collections.Generic.List<Matrix4x4> bindPoses, Animator animator, MeshFilter meshFilter, SkinnedMeshRenderer renderer, GameObject combinedMeshRoot, string id)
        {
            _meshData = meshData;
            _boneWeights = boneWeights;
            _targetBones = bones;
            _bindPoses = bindPoses;
            _animator = animator;
            _meshFilter = meshFilter;
            _renderer = renderer;
            _combinedMeshRoot = combinedMeshRoot;
            _id = id;
        }
    }
}
