/*
 * Each unpaused frame casts a ray through the centre of the player camera and looks for an
 * InteractableObject on the hit collider or its parents. That object must also lie within its own
 * InteractDistance. When the target changes, the old one gets a hover end and the new one a hover
 * start, and a prompt is shown or hidden. A press counts through polling of the bound "Interact"
 * action, the E key or two gamepad face buttons, or through the action's performed callback. Both
 * routes go through ProcessInteract, which allows one use per frame and one use per OneTime
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

[RequireComponent(typeof(CharacterController))]
public class InteractionController : MonoBehaviour
{
    [Header("Interaction")]
    [SerializeField] private float interactionDistance = 3f;
    /// <summary>
    /// ~0 sets every bit, so by default the ray hits all layers.
    /// </summary>
    [SerializeField] private LayerMask interactableLayer = ~0;

    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private GameObject interactPromptRoot;
    [SerializeField] private TextMeshProUGUI interactPromptText;

    private InputAction interactAction;
    private InteractableObject currentInteractable;
    private InteractableObject previousInteractable;
    /// <summary>
    /// Entries are never removed, so a OneTime object stays unusable for this component even after
    /// the player looks away and back.
    /// </summary>
    private readonly HashSet<InteractableObject> consumedOneTimeInteractables = new HashSet<InteractableObject>();
    private int lastInteractFrame = -1;
    private Camera playerCamera;
    private bool isRayHitInteractable;

    private void Awake()
    {
        // A child camera, even an inactive one, wins over Camera.main; if neither exists no ray is
        // cast and no target is ever chosen.
        playerCamera = GetComponentInChildren<Camera>(true);

        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        // The input asset comes from Movement when it has one, else from this serialized field,
        // else from the project-wide InputSystem.actions.
        Movement movement = GetComponent<Movement>();

        if (movement != null && movement.InputActions != null)
        {
            inputActions = movement.InputActions;
        }

        if (inputActions == null)
        {
            inputActions = InputSystem.actions;
        }

        BindInteractAction();
    }

    private void BindInteractAction()
    {
        if (inputActions == null)
        {
            return;
        }

        // If the "Player" map or the "Interact" action is missing, interactAction stays null and
        // only the E key and gamepad polling can trigger a use.
        InputActionMap playerMap = inputActions.FindActionMap("Player", false);

        if (playerMap == null)
        {
            return;
        }

        playerMap.Enable();
        interactAction = playerMap.FindAction("Interact", false);
    }

    private void OnEnable()
    {
        if (interactAction == null)
        {
            BindInteractAction();
        }

        // The handler is added on each enable and removed in OnDisable, so it is never subscribed
        // twice.
        if (interactAction != null)
        {
            interactAction.performed += OnInteractPerformed;
        }
    }

    private void OnDisable()
    {
        if (interactAction != null)
        {
            interactAction.performed -= OnInteractPerformed;
        }
    }

    private void Update()
    {
        // A timeScale of zero or below counts as paused: no ray, no hover change and no use, and
        // the prompt keeps its last state.
        if (Time.timeScale <= 0.0f)
        {
            return;
        }

        UpdateCurrentInteractable();

        // Polling here and the performed callback can both reach ProcessInteract in one frame;
        // ProcessInteract lets only the first through.
        if (IsInteractPressed())
        {
            ProcessInteract();
        }
    }

    private void UpdateCurrentInteractable()
    {
        if (playerCamera == null)
        {
            currentInteractable = null;
            return;
        }

        // Viewport point (0.5, 0.5) is the screen centre, so the ray follows the crosshair.
        Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
        isRayHitInteractable = false;

        if (!Physics.Raycast(ray, out RaycastHit hit, interactionDistance, interactableLayer))
        {
            HandleHoverExit();
            currentInteractable = null;
            return;
        }

        InteractableObject interactable = hit.collider.GetComponentInParent<InteractableObject>();

        if (interactable == null)
        {
            HandleHoverExit();
            currentInteractable = null;
            return;
        }

        // Distance runs from this object's pivot to the interactable's pivot, not to the hit
        // point, so a large object can be hit by the ray yet be refused when its centre is beyond
        // its InteractDistance.
        float distanceToInteractable = Vector3.Distance(transform.position, interactable.transform.position);

        if (distanceToInteractable > interactable.InteractDistance)
        {
            HandleHoverExit();
            currentInteractable = null;
            return;
        }

        // Hover calls fire once per change of target, not every frame: the old target ends before
        // the new one starts.
        if (previousInteractable != interactable)
        {
            HandleHoverExit();
            previousInteractable = interactable;
            interactable.OnHoverStart(gameObject);
        }

        currentInteractable = interactable;
        isRayHitInteractable = true;
        // SetInteractPromptVisible reads currentInteractable, so it has to follow the assignment
        // above or the prompt would show stale text.
        SetInteractPromptVisible(true);
    }

    private void HandleHoverExit()
    {
        // Even with nothing hovered the prompt is hidden, so every miss path leaves it hidden.
        if (previousInteractable == null)
        {
            SetInteractPromptVisible(false);
            return;
        }

        previousInteractable.OnHoverEnd(gameObject);
        previousInteractable = null;
        SetInteractPromptVisible(false);
    }

    private void SetInteractPromptVisible(bool visible)
    {
        if (interactPromptRoot != null)
        {
            interactPromptRoot.SetActive(visible);
        }

        if (interactPromptText != null)
        {
            // Text is empty whenever the prompt is hidden or no target is set.
            interactPromptText.text = visible && currentInteractable != null
                ? currentInteractable.GetPromptText()
                : string.Empty;
        }
    }

    private void OnDrawGizmos()
    {
        if (playerCamera == null)
        {
            return;
        }

        Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
        Gizmos.color = isRayHitInteractable ? Color.green : Color.yellow;
        Gizmos.DrawRay(ray.origin, ray.direction * interactionDistance);
    }

    private bool IsInteractPressed()
    {
        // Any one source is enough; pressing E while the bound action also fires still gives one
        // use, because ProcessInteract checks the frame.
        if (interactAction != null && interactAction.WasPressedThisFrame())
        {
            return true;
        }

        if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
        {
            return true;
        }

        if (Gamepad.current != null)
        {
            if (Gamepad.current.buttonNorth.wasPressedThisFrame || Gamepad.current.buttonEast.wasPressedThisFrame)
            {
                return true;
            }
        }

        return false;
    }

    private void ProcessInteract()
    {
        if (currentInteractable == null)
        {
            return;
        }

        // The callback and polling can both arrive for one press; it is one use.
        if (lastInteractFrame == Time.frameCount)
        {
            return;
        }

        if (currentInteractable.OneTime && consumedOneTimeInteractables.Contains(currentInteractable))
        {
            return;
        }

        lastInteractFrame = Time.frameCount;
        currentInteractable.OnInteract(gameObject);

        // Clearing the target stops further calls until the next Update re-acquires it, where the
        // set then blocks it.
        if (currentInteractable.OneTime)
        {
            consumedOneTimeInteractables.Add(currentInteractable);
            currentInteractable = null;
        }
    }

    private void OnInteractPerformed(InputAction.CallbackContext context)
    {
        // Paused input stays frozen, as in Update.
        if (Time.timeScale <= 0.0f)
        {
            return;
        }

        ProcessInteract();
    }
}
