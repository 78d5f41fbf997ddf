/// <summary>
/// Declares eight player state values; Intro is zero, so it is the default.
/// </summary>
public enum PlayerStates
{
	Intro, Running, Crouching, Jumping, Superjump, Trapped, Confused, Dead
}
