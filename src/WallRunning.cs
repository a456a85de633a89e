/// <summary>
/// The side of the wall the player runs on; WallRun sets it, Movement, Jump and CameraController read it.
/// </summary>
public enum WallRunning
{
    None,
    Left,
    Right
}
