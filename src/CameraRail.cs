/*
 * Maps a parameter t, clamped to 0 to 1, onto a path of straight segments through an ordered array
 * of waypoint transforms. It returns a point on the path and the direction of the segment that
 * holds that point, and in the editor it draws the waypoints as spheres joined by lines. Both
 * lookups pick the segment the same way, so sampling both with one t gives a point and the heading
 * of its own segment.
 */
using UnityEngine;

public class CameraRail : MonoBehaviour
{
    [SerializeField] private Transform[] waypoints;

    public int WaypointCount => waypoints == null ? 0 : waypoints.Length;

    public Vector3 GetPosition(float t)
    {
        if (waypoints == null || waypoints.Length == 0)
        {
            return transform.position;
        }

        if (waypoints.Length == 1)
        {
            return waypoints[0].position;
        }

        t = Mathf.Clamp01(t);
        // t is spread over Length-1 segments: with 5 waypoints and t = 0.6, scaledT is 2.4, so the
        // segment is 2 and segmentT is 0.4; clamping the index to Length-2 keeps t = 1 (scaledT 4)
        // on the last segment with segmentT 1, so index + 1 stays inside the array.
        float scaledT = t * (waypoints.Length - 1);
        int index = Mathf.FloorToInt(scaledT);
        index = Mathf.Clamp(index, 0, waypoints.Length - 2);
        float segmentT = scaledT - index;

        return Vector3.Lerp(waypoints[index].position, waypoints[index + 1].position, segmentT);
    }

    public Vector3 GetDirection(float t)
    {
        if (waypoints == null || waypoints.Length < 2)
        {
            return transform.forward;
        }

        t = Mathf.Clamp01(t);
        float scaledT = t * (waypoints.Length - 1);
        int index = Mathf.FloorToInt(scaledT);
        index = Mathf.Clamp(index, 0, waypoints.Length - 2);

        return (waypoints[index + 1].position - waypoints[index].position).normalized;
    }

    private void OnDrawGizmos()
    {
        if (waypoints == null)
        {
            return;
        }

        Gizmos.color = new Color(0f, 1f, 1f, 0.6f);

        for (int i = 0; i < waypoints.Length; i++)
        {
            if (waypoints[i] == null)
            {
                continue;
            }

            Gizmos.DrawSphere(waypoints[i].position, 0.15f);

            if (i < waypoints.Length - 1 && waypoints[i + 1] != null)
            {
                Gizmos.DrawLine(waypoints[i].position, waypoints[i + 1].position);
            }
        }
    }
}
