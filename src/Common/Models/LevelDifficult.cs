namespace Common.Models {
	public enum LevelDifficult {
		Normal,
		Hard
	}
}
