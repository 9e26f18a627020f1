namespace Common.Models {
	public enum StateWindow {
		NotInfected,
		ProcessingInfect,
		Infected,
		ProcessingHealthing
	}
}
