using UnityEngine;

/// <summary>
/// The keyboard keys that steer, jump and crouch beside the numbered input axes and buttons.
/// </summary>
public class InputManager : MonoBehaviour
{
    private static InputManager instance;

    public KeyCode _left = KeyCode.LeftArrow;
    public KeyCode _right = KeyCode.RightArrow;
    public KeyCode _jump = KeyCode.Space;
    public KeyCode _crouch = KeyCode.DownArrow;

    public static InputManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<InputManager>();
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.hideFlags = HideFlags.HideAndDontSave;
                    instance = container.AddComponent<InputManager>();
                }
            }

            return instance;
        }
    }
}
