/*
 * Runs before default-order scripts such as Movement, so Movement's Update sees this frame's
 * wall-run state. While airborne it starts a run on a side whose short sideways ray hits
 * wallLayer, if that side is off cooldown. The run ends once both angled rays toward the wall
 * miss. Touching the ground ends any run and clears both cooldowns. Jump calls StartCooldown so
 * the wall just left is not grabbed again at once.
 */
using UnityEngine;

[RequireComponent(typeof(Movement))]
[DefaultExecutionOrder(-100)]
public class WallRun : MonoBehaviour
{
    [Header("Detection")]
    [SerializeField] private LayerMask wallLayer = 0;
    [SerializeField] private float wallCheckDistance = 0.6f;
    [SerializeField] private float wallCheckHeight = 0.5f;
    [SerializeField] private float wallRunCooldown = 0.3f;

    [Header("Maintain")]
    [SerializeField] private float maintainDistance = 1.2f;
    /// <summary>
    /// This weight mixes forward into the side direction: at 0.3 the two keep-alive rays point
    /// about 17 degrees ahead of and behind straight sideways.
    /// </summary>
    [SerializeField] private float maintainAngle = 0.3f;

    private Movement movement;
    private CharacterController controller;

    private float leftCooldownTimer;
    private float rightCooldownTimer;

    private void Awake()
    {
        movement = GetComponent<Movement>();
        controller = GetComponent<CharacterController>();
    }

    public void StartCooldown(WallRunning side)
    {
        if(side == WallRunning.Left)
        {
            leftCooldownTimer = wallRunCooldown;
        }
        else if(side == WallRunning.Right)
        {
            rightCooldownTimer = wallRunCooldown;
        }
    }

    private void Update()
    {
        if(leftCooldownTimer > 0f)
        {
            leftCooldownTimer -= Time.deltaTime;
        }

        if(rightCooldownTimer > 0f)
        {
            rightCooldownTimer -= Time.deltaTime;
        }

        if(controller.isGrounded)
        {
            movement.WallRunState = WallRunning.None;
            leftCooldownTimer = 0f;
            rightCooldownTimer = 0f;
            return;
        }

        Vector3 origin = transform.position + Vector3.up * wallCheckHeight;

        if(movement.WallRunState != WallRunning.None)
        {
            Vector3 wallDirection = movement.WallRunState == WallRunning.Right ? transform.right : -transform.right;

            // The run survives while either angled ray hits within maintainDistance, which is
            // longer than the 0.6 start check, so holding a wall is easier than starting on one.
            bool hasWallForward = Physics.Raycast(origin, (wallDirection + transform.forward * maintainAngle).normalized, maintainDistance, wallLayer) ||
                                  Physics.Raycast(origin, (wallDirection - transform.forward * maintainAngle).normalized, maintainDistance, wallLayer);

            if(!hasWallForward)
            {
                movement.WallRunState = WallRunning.None;
                movement.WallNormal = Vector3.zero;
            }
        }
        else
        {
            // Right is tested first, so between two walls the run starts on the right; the hit
            // normal becomes WallNormal, which Movement uses to slide along the wall and Jump uses
            // for its push.
            if(rightCooldownTimer <= 0f && Physics.Raycast(origin, transform.right, out RaycastHit hitRight, wallCheckDistance, wallLayer))
            {
                movement.WallRunState = WallRunning.Right;
                movement.WallNormal = hitRight.normal;
            }
            else if(leftCooldownTimer <= 0f && Physics.Raycast(origin, -transform.right, out RaycastHit hitLeft, wallCheckDistance, wallLayer))
            {
                movement.WallRunState = WallRunning.Left;
                movement.WallNormal = hitLeft.normal;
            }
        }
    }
}
