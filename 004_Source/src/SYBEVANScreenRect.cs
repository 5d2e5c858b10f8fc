/*
 * Holds the UI camera's visible area as a rectangle centred on the origin, and converts world
 * points seen by any camera into coordinates within it.
 */
using Source.Game.Cameras;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

public class SYBEVANScreenRect
{
    ISceneCameras _sceneCameras;

    float _xMin;
    float _yMin;
    float _xMax;
    float _yMax;
    float _currentWidth;
    float _currentHeight;
    float _sizeDeltaX;
    float _sizeDeltaY;

    /// <summary>
    /// Orthographic size is half the view height, so size 5 with aspect 2 gives bounds of x -10..10
    /// and y -5..5. These values are read once here and do not follow later camera changes.
    /// </summary>
    public SYBEVANScreenRect(ISceneCameras sceneCameras)
    {
        _sceneCameras = sceneCameras;

        _currentHeight = _sceneCameras.UICamera.orthographicSize;
        _currentWidth = _sceneCameras.UICamera.aspect * _currentHeight;

        _xMin = -_currentWidth;
        _yMin = -_currentHeight;
        _yMax = _currentHeight;
        _xMax = _currentWidth;

        _sizeDeltaX = _currentWidth * 2f;
        _sizeDeltaY = _currentHeight * 2f;
    }

    public float xMax { get { return _xMax; } }
    public float xMin { get { return _xMin; } }
    public float yMax { get { return _yMax; } }
    public float yMin { get { return _yMin; } }

    public Vector2 GetScreenPosition(Vector3 worldPosition, Camera camera)
    {
        Vector2 localPoint = Vector2.zero;
        Vector2 viewportPoint = camera.WorldToViewportPoint(worldPosition);

        // The 0..1 viewport value is scaled by the full size and then shifted by half of it. With
        // a width of 20, viewport x 0.75 gives 0.75*20-10 = 5.
        localPoint.x = viewportPoint.x * _sizeDeltaX - _sizeDeltaX * 0.5f;
        localPoint.y = viewportPoint.y * _sizeDeltaY - _sizeDeltaY * 0.5f;

        return localPoint;
    }
}
