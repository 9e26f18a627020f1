namespace Common.Models {
	/// <summary>
	/// How far a house or special house has got, from 0 to 1.
	/// </summary>
	public interface ProgressInterface {
		float Progress { get; }
	}
}
