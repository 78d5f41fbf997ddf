using UnityEngine;

public class CameraFree : MonoBehaviour
{

	public float MovementSpeed = 32.0f;					//Regular speed
	public float RotationSpeed = 0.5f;					//Rotation speed
	public float SmoothDamp = 10.0f;					//Smooth speed
	public float RotationSmoothing = 4.0f;				//Rotation damping
	private Vector3 _smoothDampvelocity = Vector3.zero;	//SmoothDamp velocity storage
	private Quaternion _targetRotation = Quaternion.identity;	//Rotation storage
	private Transform _transf;	//Transform
	
	public bool IsEnabled;

    private CameraFollowPlayer _follow;

    private GameManager GM;

    void Start ( ) 
    {
        // A CameraFollowPlayer must sit on this object, or the toggle fails on a null reference.
        _follow = GetComponent<CameraFollowPlayer>( );
        //Cache transform for reuse
        _transf = transform;
        GM = GameManager.Instance;
    }
	

	void Update () {
		//If hit ToogleCamera button toggle camera script
        if ( Input.GetButtonUp( "ToggleCamera" ) )
        {
            // Both flags are flipped together, so they stay opposite only if they start opposite.
            _follow.IsEnabled = !_follow.IsEnabled;
            IsEnabled = !IsEnabled;
            //If camera is off and the game has finished, end the game
            if ( !IsEnabled )
            {
                if (GM.GameState == GameStates.GameOver || GM.GameState == GameStates.GameWin)
                {
                    GM.EndGame();
                }
            }
            //When enabling, copy last camera values
            if ( IsEnabled )
            {
                // Carrying over the follow camera's velocity keeps motion going without a jump
                // when free mode starts.
                _smoothDampvelocity = _follow.GetVelocity();
                // Starting the target at the current rotation stops the Slerp from snapping to an
                // old target.
                _targetRotation = _transf.rotation;
            }
        }

		//If camera is disabled don't process the rest of the code
		if ( !IsEnabled ) return;

        ProcessPlayerInput( );
	}

    void ProcessPlayerInput ( )
    {
        Vector3 newPosition = _transf.position;
        //Use FreeCamForward axis for forward movement
        newPosition += _transf.forward * MovementSpeed * SmoothDamp * Input.GetAxis( "FreeCamForward" ) * Time.deltaTime;
        //Use FreeCamStrafe axis for sided movement
        newPosition += _transf.right * MovementSpeed * SmoothDamp * Input.GetAxis( "FreeCamStrafe" ) * Time.deltaTime;

        //Use smooth damp to get smooth result
        _transf.position = Vector3.SmoothDamp( _transf.position, newPosition, ref _smoothDampvelocity, Time.deltaTime * SmoothDamp );

        //Hold the right mouse button to rotate the camera
        if ( Input.GetMouseButton( 1 ) )
        {
            // Yaw is applied on the left around world up and pitch on the right around local
            // right, so the camera never rolls.
            _targetRotation = Quaternion.AngleAxis( Input.GetAxis( "Mouse X" ) * RotationSpeed * Time.deltaTime, Vector3.up ) * _targetRotation;
            _targetRotation *= Quaternion.AngleAxis( -Input.GetAxis( "Mouse Y" ) * RotationSpeed * Time.deltaTime, Vector3.right );
            // The Slerp only runs while the button is held, so releasing it freezes the rotation
            // partway to the target.
            _transf.rotation = Quaternion.Slerp( _transf.rotation, _targetRotation, Time.deltaTime * RotationSmoothing );
        }
    }
}
