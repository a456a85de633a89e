/*
 * Each frame it refills a coyote window while grounded and drains it in the air. Then, on a Jump
 * press, a wall run ends with an upward launch and a push away from the wall, and that wall side
 * is put on cooldown. Otherwise a normal jump happens only while the window is open. All
 * velocities are written into Movement, which applies them.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class Jump : MonoBehaviour
{
    [SerializeField] private float jumpHeight = 1.5f;
    [SerializeField] private float coyoteTime = 0.15f;
    [SerializeField] private float wallJumpHeight = 2.0f;
    [SerializeField] private float wallJumpPush = 5.0f;
    [SerializeField] private InputActionAsset inputActions;

    private CharacterController controller;
    private InputAction jumpAction;
    private float coyoteTimer;

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        jumpAction = inputActions.FindActionMap("Player").FindAction("Jump");
    }

    private void Update()
    {
        if(controller.isGrounded)
        {
            coyoteTimer = coyoteTime;
        }
        else
        {
            coyoteTimer -= Time.deltaTime;
        }

        if(!jumpAction.WasPerformedThisFrame())
        {
            return;
        }

        Movement movement = GetComponent<Movement>();

        if(movement.WallRunState != WallRunning.None)
        {
            WallRunning hitSide = movement.WallRunState;
            // With gravity -9.81 and height 2, sqrt(2 * 2 * 9.81) gives about 6.26 upward, the
            // speed that rises 2 m under constant gravity.
            float jumpVelocity = Mathf.Sqrt(wallJumpHeight * -2f * movement.Gravity);
            movement.SetVelocityY(jumpVelocity);
            movement.ExternalVelocity = movement.WallNormal * wallJumpPush;
            movement.WallRunState = WallRunning.None;
            GetComponent<WallRun>().StartCooldown(hitSide);
            movement.ResetAirTime();
        }
        else if(coyoteTimer > 0f)
        {
            float jumpVelocity = Mathf.Sqrt(jumpHeight * -2f * movement.Gravity);
            movement.SetVelocityY(jumpVelocity);
            movement.ResetAirTime();
            // Emptying the window means a second press before landing does nothing.
            coyoteTimer = 0f;
        }
    }
}
