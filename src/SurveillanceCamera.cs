using UnityEngine;

/// <summary>
/// A camera that renders into its own texture for a CameraMonitor's screen and rides a CameraRail.
/// With no rail it stays where it was placed.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SurveillanceCamera : MonoBehaviour
{
    [SerializeField] private CameraRail rail;
    [SerializeField] private float railPosition = 0f;

    public Camera Camera { get; private set; }
    public RenderTexture RenderTexture { get; private set; }

    private void Awake()
    {
        Camera = GetComponent<Camera>();
        // Square until CameraMonitor fits the width to its screen, keeping the height of 512.
        RenderTexture = new RenderTexture(512, 512, 24);
        RenderTexture.Create();
        Camera.targetTexture = RenderTexture;
        MoveAlongRail(0f);
    }

    public void MoveAlongRail(float amount)
    {
        if (rail == null)
        {
            return;
        }

        // Only the position follows the rail, so the camera keeps the view it was set up with.
        railPosition = Mathf.Clamp01(railPosition + amount);
        transform.position = rail.GetPosition(railPosition);
    }
}
