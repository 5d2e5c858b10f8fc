/*
 * An editor-side node in a navigation graph. Each waypoint has a serialized grounded or flying
 * type and a list of neighbor waypoints, and it draws the links as scene gizmos. Neighbor links
 * are one-way list entries, and AddNeighbor keeps them free of duplicates. When a waypoint is
 * destroyed, it asks each listed neighbor to remove it, which clears the reverse link only where
 * that neighbor also listed it. ExecuteInEditMode makes OnDestroy run while editing as well as in
 * play mode.
 */
using System.Collections.Generic;

using UnityEngine;
using NorviRio.Core.Pathfinding;

namespace NorviRio.Unity.Editor
{
  [ExecuteInEditMode]
  public class NavWaypoint : MonoBehaviour
  {
    [SerializeField] private NavWaypointType _type;
    [SerializeField] private List<NavWaypoint> _neighbors = new List<NavWaypoint>();

    public List<NavWaypoint> Neighbors => _neighbors;
    public NavWaypointType Type => _type;
    
    /// <summary>
    /// The Contains check makes removing an unlisted waypoint a no-op, and List.Remove drops only
    /// the first match, which is enough because AddNeighbor never stores duplicates.
    /// </summary>
    public void RemoveNeighbor(NavWaypoint waypoint)
    {
      if (_neighbors.Contains(waypoint))
      {
        _neighbors.Remove(waypoint);
      }
    }

    public void AddNeighbor(NavWaypoint waypoint)
    {
      if (!_neighbors.Contains(waypoint))
      {
        _neighbors.Add(waypoint);
      }
    }

    public void ClearNeighbors()
    {
      _neighbors.Clear();
    }

    void OnDestroy()
    {
      // Null entries are skipped because a neighbor destroyed earlier leaves a reference that
      // compares equal to null in Unity.
      for (int i = 0; i < _neighbors.Count; i++)
      {
        if (_neighbors[i] == null)
        {
          continue;
        }

        _neighbors[i].RemoveNeighbor(this);
      }
    }

    private void OnDrawGizmos()
    {
      if (_type == NavWaypointType.Flying)
      {
        Gizmos.color = Color.yellow;
      }
      else
      {
        Gizmos.color = Color.green;
      }

      Gizmos.DrawSphere(transform.position, 0.35f);
      Gizmos.color = new Color(1f, 1f, 1f, 0.25f);
      Gizmos.DrawSphere(transform.position, 1f);

      if (_neighbors != null)
      {
        for (int i = 0; i < _neighbors.Count; i++)
        {
          if (_neighbors[i] == null)
          {
            continue;
          }
          
          Gizmos.color = new Color(1f, 1f, 1f, 0.25f);
          Gizmos.DrawLine(transform.position, _neighbors[i].transform.position);

          // The small sphere marks the link's direction, sitting 0.5 units short of the neighbor.
          // For example, a neighbor 3 units away gives offset 2.5, while a neighbor 0.4 away is
          // too close for that, so the sphere goes at the midpoint, 0.2 out.
          Vector3 dirMagnitude = _neighbors[i].transform.position - transform.position;
          Vector3 sphereCenter = dirMagnitude;

          if (dirMagnitude.magnitude > .5f)
          {
            float offset = (dirMagnitude.magnitude - .5f);
            sphereCenter = transform.position + dirMagnitude.normalized * offset;
          }
          else
          {
            sphereCenter = transform.position + (dirMagnitude * .5f);
          }

          Gizmos.DrawSphere(sphereCenter, 0.25f);
        }
      }
    }

    void OnDrawGizmosSelected()
    {
      if (_neighbors != null)
      {
        for (int i = 0; i < _neighbors.Count; i++)
        {
          if (_neighbors[i] == null)
          {
            continue;
          }
          
          // When selected, links between two grounded waypoints draw white, links to a higher
          // neighbor draw red, and all others draw yellow, including links to a neighbor at equal
          // height.
          if (_type == NavWaypointType.Grounded && _neighbors[i]._type == NavWaypointType.Grounded)
          {
            Gizmos.color = Color.white;
          }
          else if (_neighbors[i].transform.position.y > transform.position.y)
          {
            Gizmos.color = Color.red;
          } 
          else
          {
            Gizmos.color = Color.yellow;
          }
          
          Gizmos.DrawLine(transform.position, _neighbors[i].transform.position);
        }
      }
    }
  }
}
