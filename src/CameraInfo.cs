using UnityEngine;

/// <summary>
/// The registered camera: the camera itself, its animator, its two movement scripts and the canvas
/// beneath it.
/// </summary>
public class CameraInfo
{
    public Camera camera;
    public Animator animator;
    public CameraFollowPlayer follow;
    public CameraFree free;
    public Canvas canvas;

    public CameraInfo(GameObject cameraObject)
    {
        camera = cameraObject.GetComponent<Camera>();
        animator = cameraObject.GetComponent<Animator>();
        follow = cameraObject.GetComponent<CameraFollowPlayer>();
        free = cameraObject.GetComponent<CameraFree>();
        canvas = cameraObject.GetComponentInChildren<Canvas>();
    }
}
