using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Hands the player's input to a CameraMonitor's surveillance camera and back. Runs after
/// InteractionController so that the Interact press leaving monitor mode is not taken again as one
/// that enters it.
/// </summary>
[DefaultExecutionOrder(100)]
public class MonitorModeController : MonoBehaviour
{
    [SerializeField] private float railSpeed = 0.5f;
    [SerializeField] private InputActionAsset inputActions;

    private InputAction moveAction;
    private InputAction jumpAction;
    private InputAction interactAction;
    private CameraMonitor activeMonitor;
    private int enteredFrame;
    private int nextPrefabIndex;

    private void Awake()
    {
        // Shares Movement's asset, as InteractionController does, so the same enabled "Player" map is read.
        Movement movement = GetComponent<Movement>();

        if (movement != null && movement.InputActions != null)
        {
            inputActions = movement.InputActions;
        }

        InputActionMap playerMap = inputActions.FindActionMap("Player");
        moveAction = playerMap.FindAction("Move");
        jumpAction = playerMap.FindAction("Jump");
        interactAction = playerMap.FindAction("Interact");
    }

    public void EnterMonitorMode(CameraMonitor monitor)
    {
        // The Interact press that leaves monitor mode also reaches OnInteract; it is ignored here.
        if (activeMonitor != null)
        {
            return;
        }

        activeMonitor = monitor;
        enteredFrame = Time.frameCount;
        SetPlayerControl(false);
    }

    private void Update()
    {
        if (activeMonitor == null || Mathf.Approximately(Time.timeScale, 0f))
        {
            return;
        }

        SurveillanceCamera surveillanceCamera = activeMonitor.SurveillanceCamera;
        surveillanceCamera.MoveAlongRail(moveAction.ReadValue<Vector2>().x * railSpeed * Time.deltaTime);

        if (jumpAction.WasPressedThisFrame())
        {
            PlaceNext(surveillanceCamera);
        }

        // The press that entered still counts as this frame's, so only a later one leaves.
        if (interactAction.WasPressedThisFrame() && Time.frameCount > enteredFrame)
        {
            activeMonitor = null;
            SetPlayerControl(true);
        }
    }

    private void PlaceNext(SurveillanceCamera surveillanceCamera)
    {
        GameObject[] prefabs = activeMonitor.PlaceablePrefabs;
        Ray ray = surveillanceCamera.Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        if (prefabs == null || prefabs.Length == 0 || !Physics.Raycast(ray, out RaycastHit hit))
        {
            return;
        }

        Instantiate(prefabs[nextPrefabIndex], hit.point, Quaternion.identity);
        nextPrefabIndex = (nextPrefabIndex + 1) % prefabs.Length;
    }

    private void SetPlayerControl(bool active)
    {
        // The same scripts that DeathScreenManager disables.
        foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        {
            if (behaviour is Movement || behaviour is CameraController || behaviour is Jump || behaviour is WallRun)
            {
                behaviour.enabled = active;
            }
        }
    }
}
