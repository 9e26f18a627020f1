/// <summary>
/// The rule by which a gate of the logic minigame lights from its inputs.
/// </summary>
public enum RuleLogicMinigameType {
	AND,
	OR,
	NAND,
	NOR
}
