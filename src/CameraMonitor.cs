/*
 * An interactable screen that shows a SurveillanceCamera's render texture and, on use, hands
 * itself to a MonitorModeController, which can read its camera, placeable prefabs and screen
 * renderer through the public properties. At start it builds an unlit material for the screen and
 * widens the texture to match the screen's proportions.
 */
using UnityEngine;

public class CameraMonitor : InteractableObject
{
    [SerializeField] private SurveillanceCamera surveillanceCamera;
    [SerializeField] private GameObject[] placeablePrefabs;
    [SerializeField] private MeshRenderer screenRenderer;

    public SurveillanceCamera SurveillanceCamera => surveillanceCamera;
    public GameObject[] PlaceablePrefabs => placeablePrefabs;
    public MeshRenderer ScreenRenderer => screenRenderer;

    void Start()
    {
        if (screenRenderer != null && surveillanceCamera != null && surveillanceCamera.RenderTexture != null)
        {
            Shader shader = Shader.Find("HDRP/Unlit");
            // The HDRP unlit shader is tried first, then the built-in unlit texture shader.
            if (shader == null) shader = Shader.Find("Unlit/Texture");
            Material mat = new Material(shader);
            mat.mainTexture = surveillanceCamera.RenderTexture;
            screenRenderer.material = mat;

            // Calculate aspect ratio from screen collider bounds
            Collider col = screenRenderer.GetComponent<Collider>();
            if (col != null)
            {
                Vector3 size = col.bounds.size;
                float[] dims = { Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z) };
                // Sorting the extents leaves the two largest as the screen face and drops its
                // thickness; a 1.6 by 0.9 by 0.05 collider gives an aspect of about 1.78.
                System.Array.Sort(dims);
                float aspect = dims[2] / dims[1];

                RenderTexture rt = surveillanceCamera.RenderTexture;
                // The texture is released before its width changes and created again after; the
                // height is kept, so a texture 512 high becomes 910 wide at 1.78, and the camera
                // aspect is set to match.
                rt.Release();
                rt.width = Mathf.RoundToInt(rt.height * aspect);
                rt.Create();
                surveillanceCamera.Camera.aspect = aspect;
            }
        }
    }

    public override void OnInteract(GameObject interactor)
    {
        MonitorModeController controller = interactor.GetComponent<MonitorModeController>();
        // When the interactor has no controller, any one in the scene is used; with none at all
        // nothing happens.
        if (controller == null)
        {
            controller = FindAnyObjectByType<MonitorModeController>();
        }
        controller?.EnterMonitorMode(this);
    }
}
