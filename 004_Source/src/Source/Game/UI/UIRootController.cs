/*
 * Holds the 2D, menu and 3D UI roots and builds five placement presets, one for on screen and one
 * for each side, each pairing a canvas anchor range with a matching 3D world offset. The offsets
 * are computed once in the constructor from the camera's field of view, aspect and distance to the
 * 3D root, so later camera changes are not reflected in them.
 */
using UnityEngine;

namespace Source.Game.UI
{
    public class UIRootController
    {
        private const float DistanceScalar = 2;

        public UIRootController(Transform root2d, Transform menuRoot, Transform root3d, Camera camera)
        {
            _2dRoot = root2d;
            _menuRoot = menuRoot;
            _3dRoot = root3d;
            
            var worldPos = _3dRoot.transform.position;
            float distance = DistanceScalar * Vector3.Distance(camera.transform.position, worldPos);
            // Full view height at distance d is 2·tan(fov/2)·d, evaluated here at twice the
            // camera-to-root distance. Example: root 5 units away with fov 60 gives distance 10,
            // height ≈ 2·0.577·10 ≈ 11.5, and at 16:9 aspect width ≈ 20.5.
            float height = DistanceScalar * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            float width = height * camera.aspect;
            // Anchors are fractions of the parent rect: InView fills it and the other presets sit
            // outside it, e.g. Above spans 1 to 3 vertically and Left spans -1.2 to -0.2
            // horizontally, while the 3D offsets move by one full view height or width.
            InView = new PlacementData { anchorMin = new Vector2(0,    0), anchorMax = new Vector2(1f,   1),   offset3d = new Vector3{x = 0, y = 0, z = 0} }; 
            Above  = new PlacementData { anchorMin = new Vector2(0,    1), anchorMax = new Vector2(1f,   3),   offset3d = new Vector3{x = 0, y = height, z = 0} }; 
            Right  = new PlacementData { anchorMin = new Vector2(1,    0), anchorMax = new Vector2(2,    1),   offset3d = new Vector3{x = width, y = 0, z = 0} }; 
            Below  = new PlacementData { anchorMin = new Vector2(0, -1), anchorMax = new Vector2(1f, -0.5f),   offset3d = new Vector3{x = 0, y = -height, z = 0} }; 
            Left   = new PlacementData { anchorMin = new Vector2(-1.2f, 0), anchorMax = new Vector2(-0.2f, 1), offset3d = new Vector3{x = -width, y = 0, z = 0} };
        }

        public Transform Root2d => _2dRoot;
        public Transform MenuRoot => _menuRoot;
        public Transform Root3d => _3dRoot;

        public readonly PlacementData InView;
        public readonly PlacementData Above;
        public readonly PlacementData Right;
        public readonly PlacementData Below;
        public readonly PlacementData Left;

        private readonly Transform _2dRoot;
        private readonly Transform _menuRoot;
        private readonly Transform _3dRoot;
    }
}
