/// <summary>
/// The kinds of minigame a house can be infected through, in the order of the level's minigame
/// buttons.
/// </summary>
public enum MinigameType {
	Tapper,
	Logic,
	Electric
}
