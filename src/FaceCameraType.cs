/// <summary>
/// Two ways to face the camera: look at it, or match its forward.
/// </summary>
public enum FaceCameraType
{
    SimpleLookAt,
    CameraForward
}
