/// <summary>
/// Declares seven game state values; MainMenu is zero, so it is the default.
/// </summary>
public enum GameStates

{
	MainMenu, PauzeMenu, Intro, OnePlayer, TwoPlayer, GameOver, GameWin
}
