/*
 * Moves the character once per unpaused frame with a single CharacterController.Move. That move
 * sums a horizontal velocity, a vertical velocity pulled by curved gravity, and the
 * ExternalVelocity and FanVelocity that other code sets. Off a wall, the horizontal part eases
 * toward the input direction times a ramped target speed. During a wall run, whose state and
 * normal are set from outside, it keeps the speed caught on entry along the wall and adds a small
 * correction from input. Other components read Gravity and write velocityY and the public
 * velocities.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class Movement : MonoBehaviour
{
    [SerializeField] private float walkSpeed = 3f;
    [SerializeField] private float sprintSpeed = 7f;
    [SerializeField] private float gravity = -9.81f;

    [Header("Gravity Curve")]
    [SerializeField] private AnimationCurve gravityCurve = AnimationCurve.Linear(0f, 1f, 5f, 1.5f);
    [SerializeField] private float wallRunMaxFallSpeed = -2f;
    [SerializeField] private float wallRunInputInfluence = 0.3f;

    [Header("Inertia")]
    [SerializeField] private float acceleration = 10f;
    [SerializeField] private float deceleration = 15f;
    [SerializeField] private float wallAcceleration = 5f;
    [SerializeField] private float sprintAcceleration = 5f;

    [Header("Air Control")]
    [SerializeField] private float airAcceleration = 2f;
    [SerializeField] private float airDeceleration = 1f;

    [SerializeField] private InputActionAsset inputActions;

    private CharacterController controller;
    private InputAction moveAction;
    private InputAction sprintAction;
    private float velocityY;
    private WallRunning prevWallRunState = WallRunning.None;
    private Vector3 currentVelocity;
    private Vector3 wallCorrectionVelocity;
    private float currentTargetSpeed;
    private float airTime;

    public float Gravity => gravity;
    public WallRunning WallRunState { get; set; }
    public Vector3 WallNormal { get; set; }
    public Vector3 ExternalVelocity { get; set; }
    public Vector3 FanVelocity { get; set; }
    public Vector3 WallRunVelocity { get; set; }
    public float SpeedMultiplier { get; set; } = 1f;
    public InputActionAsset InputActions => inputActions;
    public Vector2 MoveInput => moveAction.ReadValue<Vector2>();

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        InputActionMap actionMap = inputActions.FindActionMap("Player");
        actionMap.Enable();
        moveAction = actionMap.FindAction("Move");
        sprintAction = actionMap.FindAction("Sprint");
    }

    public void SetVelocityY(float value)
    {
        velocityY = value;
    }

    public float GetVelocityY()
    {
        return velocityY;
    }

    public void ResetAirTime()
    {
        airTime = 0f;
    }

    /// <summary>
    /// Clears every velocity term and the air time, but leaves currentTargetSpeed and the wall-run
    /// state as they are.
    /// </summary>
    public void StopAllVelocity()
    {
        velocityY = 0f;
        currentVelocity = Vector3.zero;
        WallRunVelocity = Vector3.zero;
        wallCorrectionVelocity = Vector3.zero;
        ExternalVelocity = Vector3.zero;
        FanVelocity = Vector3.zero;
        airTime = 0f;
    }

    private void Update()
    {
        if (Mathf.Approximately(Time.timeScale, 0f)) return;

        Vector2 inputDirection = moveAction.ReadValue<Vector2>();
        Vector3 desiredDirection = transform.right * inputDirection.x + transform.forward * inputDirection.y;
        // SpeedMultiplier scales walk and sprint alike; 0.5 turns sprint 7 into 3.5.
        float desiredSpeed = (sprintAction.IsPressed() ? sprintSpeed : walkSpeed) * SpeedMultiplier;

        // The target speed itself ramps: with sprintAcceleration 5, going from walk 3 to sprint 7
        // takes 0.8 s.
        currentTargetSpeed = Mathf.MoveTowards(currentTargetSpeed, desiredSpeed, sprintAcceleration * Time.deltaTime);

        if (WallRunState != WallRunning.None)
        {
            // Input is flattened onto the wall plane, then scaled back to its original length, so
            // a diagonal press keeps its strength along the wall.
            desiredDirection = Vector3.ProjectOnPlane(desiredDirection, WallNormal).normalized * desiredDirection.magnitude;

            if (prevWallRunState == WallRunning.None)
            {
                // Only on the first wall-run frame is the actual horizontal velocity projected
                // onto the wall and stored; after that only the correction term changes.
                Vector3 horizontalVelocity = controller.velocity;
                horizontalVelocity.y = 0f;
                WallRunVelocity = Vector3.ProjectOnPlane(horizontalVelocity, WallNormal);
                wallCorrectionVelocity = Vector3.zero;
            }

            prevWallRunState = WallRunState;

            Vector3 desiredCorrection = desiredDirection * currentTargetSpeed * wallRunInputInfluence;
            wallCorrectionVelocity = Vector3.MoveTowards(wallCorrectionVelocity, desiredCorrection, wallAcceleration * Time.deltaTime);
        }
        else
        {
            if (prevWallRunState != WallRunning.None)
            {
                // currentVelocity was not updated during the run, so it takes the actual
                // horizontal velocity here; otherwise the character would snap back to its speed
                // from before the run.
                Vector3 horizontalVelocity = controller.velocity;
                horizontalVelocity.y = 0f;
                currentVelocity = horizontalVelocity;
            }

            prevWallRunState = WallRunning.None;

            Vector3 desiredVelocity = desiredDirection * currentTargetSpeed;
            float currentAccel = controller.isGrounded ? acceleration : airAcceleration;
            float currentDecel = controller.isGrounded ? deceleration : airDeceleration;

            // With ground acceleration 10 the character reaches walk speed 3 in 0.3 s; in the air,
            // at 2, this takes 1.5 s.
            if (inputDirection.magnitude > 0.01f)
            {
                currentVelocity = Vector3.MoveTowards(currentVelocity, desiredVelocity, currentAccel * Time.deltaTime);
            }
            else
            {
                currentVelocity = Vector3.MoveTowards(currentVelocity, Vector3.zero, currentDecel * Time.deltaTime);
            }
        }

        if(controller.isGrounded && velocityY < 0f)
        {
            // Only a downward velocityY is replaced, so an upward jump velocity set while still
            // grounded survives; the small -2 keeps the controller pressed onto the ground.
            velocityY = -2f;
            airTime = 0f;
        }
        else
        {
            airTime += Time.deltaTime;
        }

        // gravity is negative, so this adds downward speed: at airTime 2.5 the default curve gives
        // 1.25, about -12.26 per second squared.
        velocityY += gravity * gravityCurve.Evaluate(airTime) * Time.deltaTime;

        if(WallRunState != WallRunning.None)
        {
            // On a wall, falling is capped: a downward speed of -5 becomes -2, while upward speed
            // is left as it is.
            velocityY = Mathf.Max(velocityY, wallRunMaxFallSpeed);
        }

        if(WallRunState != WallRunning.None)
        {
            Vector3 totalHorizontal = WallRunVelocity + wallCorrectionVelocity;
            controller.Move((totalHorizontal + Vector3.up * velocityY + ExternalVelocity + FanVelocity) * Time.deltaTime);
        }
        else
        {
            controller.Move((currentVelocity + Vector3.up * velocityY + ExternalVelocity + FanVelocity) * Time.deltaTime);
        }

        // ExternalVelocity, such as a wall-jump push, shrinks by 5 * deltaTime of itself each
        // frame, about 8% at 60 fps; FanVelocity is not decayed here.
        ExternalVelocity = Vector3.Lerp(ExternalVelocity, Vector3.zero, 5f * Time.deltaTime);
    }
}
