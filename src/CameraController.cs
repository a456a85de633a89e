/*
 * Turns look input into first-person rotation: vertical look pitches the camera, horizontal look
 * yaws the player body, and three roll tilts plus an optional decaying noise shake are layered
 * onto the camera each frame. The tilts come from wall running, turning speed and sideways
 * movement. It reads wall-run state and move input from a Movement component and sensitivity from
 * GameSettings. A shake is started from outside through Shake and runs down inside Update.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraController : MonoBehaviour
{
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private Transform playerBody;
    [SerializeField] private Transform cameraTransform;

    [SerializeField] private float wallTiltAngle = -15f;
    [SerializeField] private float wallTiltSpeed = 8f;
    [SerializeField] private float wallTiltReturnSpeed = 2f;
    [SerializeField] private float wallSensitivityMultiplier = 0.5f;

    [Header("Turn Tilt")]
    [SerializeField] private float turnTiltAngle = 5f;
    [SerializeField] private float turnTiltSensitivity = 0.15f;
    [SerializeField] private float turnTiltSpeed = 6f;
    [SerializeField] private float turnTiltReturnSpeed = 3f;

    [Header("Strafe Tilt")]
    [SerializeField] private float strafeTiltAngle = 2f;
    [SerializeField] private float strafeTiltSpeed = 5f;
    [SerializeField] private float strafeTiltReturnSpeed = 3f;

    [Header("Shake")]
    [SerializeField] private float shakeSpeed = 30f;

    InputAction lookAction;
    private Movement movement;

    float xRotation = 0f;
    float currentWallTilt;
    float currentTurnTilt;
    float currentStrafeTilt;

    // Camera shake
    float shakeTimer;
    float shakeDuration;
    float shakeIntensity;
    Vector2 shakeSeed;

    /// <summary>
    /// Update reads Movement every frame, so that component must sit on this same object.
    /// </summary>
    void Awake()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        var playerMap = inputActions.FindActionMap("Player");
        playerMap.Enable();
        lookAction = playerMap.FindAction("Look");

        movement = GetComponent<Movement>();
    }

    void Update()
    {
        // With time stopped, as on the pause or death screen, look input is ignored so the view
        // stays still behind menus.
        if (Mathf.Approximately(Time.timeScale, 0f)) return;

        float sens = GameSettings.Sensitivity;
        // While wall running look is scaled down; with sensitivity 2 and multiplier 0.5, each unit
        // of look delta turns 1 degree.
        float effectiveSens = movement.WallRunState != WallRunning.None ? sens * wallSensitivityMultiplier : sens;
        Vector2 look = lookAction.ReadValue<Vector2>() * effectiveSens;

        xRotation -= look.y;
        // Pitch is held between straight up and straight down.
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        // Wall tilt
        float targetWallTilt = movement.WallRunState switch
        {
            WallRunning.Left => wallTiltAngle,
            WallRunning.Right => -wallTiltAngle,
            _ => 0f
        };
        // Lerp with rate times deltaTime closes a fraction of the remaining gap each frame, so the
        // tilt eases in; leaning onto a wall uses the faster speed and returning to level the
        // slower one.
        float wallTiltRate = targetWallTilt == 0f ? wallTiltReturnSpeed : wallTiltSpeed;
        currentWallTilt = Mathf.Lerp(currentWallTilt, targetWallTilt, wallTiltRate * Time.deltaTime);

        // Turn tilt
        float targetTurnTilt = Mathf.Clamp(-look.x * turnTiltSensitivity, -turnTiltAngle, turnTiltAngle);
        float turnRate = Mathf.Abs(targetTurnTilt) > 0.01f ? turnTiltSpeed : turnTiltReturnSpeed;
        currentTurnTilt = Mathf.Lerp(currentTurnTilt, targetTurnTilt, turnRate * Time.deltaTime);

        // Strafe tilt
        float strafeInput = movement.MoveInput.x;
        // Full right strafe input of 1 aims for 2 degrees of roll; input under 0.01 counts as none
        // and eases back at the return speed.
        float targetStrafeTilt = strafeInput * strafeTiltAngle;
        float strafeRate = Mathf.Abs(strafeInput) > 0.01f ? strafeTiltSpeed : strafeTiltReturnSpeed;
        currentStrafeTilt = Mathf.Lerp(currentStrafeTilt, targetStrafeTilt, strafeRate * Time.deltaTime);

        float combinedTilt = currentWallTilt + currentTurnTilt + currentStrafeTilt;

        // Camera shake
        Quaternion shakeRot = Quaternion.identity;
        if (shakeTimer > 0f)
        {
            shakeTimer -= Time.deltaTime;
            // Decay falls from 1 toward 0 as the timer runs out, so the shake fades linearly;
            // Perlin noise in 0..1 is shifted and doubled to -1..1 and scaled by that intensity,
            // and the seed picks a different noise row for each shake.
            float decay = shakeTimer / shakeDuration;
            float currentIntensity = shakeIntensity * decay;
            float pitch = (Mathf.PerlinNoise(shakeSeed.x, Time.time * shakeSpeed) - 0.5f) * 2f * currentIntensity;
            float yaw = (Mathf.PerlinNoise(shakeSeed.y, Time.time * shakeSpeed) - 0.5f) * 2f * currentIntensity;
            shakeRot = Quaternion.Euler(pitch, yaw, 0f);
        }

        // Shake is multiplied after the pitch and roll, so it is applied in the camera's own
        // frame.
        cameraTransform.localRotation = Quaternion.Euler(xRotation, 0f, combinedTilt) * shakeRot;
        playerBody.Rotate(Vector3.up * look.x);
    }

    /// <summary>
    /// A new shake replaces any running one instead of adding to it.
    /// </summary>
    public void Shake(float intensity, float duration)
    {
        shakeIntensity = intensity;
        shakeDuration = duration;
        shakeTimer = duration;
        shakeSeed = new Vector2(Random.Range(0f, 100f), Random.Range(0f, 100f));
    }
}
