namespace Common.Models {
	public enum StateLine {
		Hidden,
		IsShowing,
		Visible
	}
}
