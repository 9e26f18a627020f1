namespace Common.Managers.Net
{
	/// <summary>
	/// The DarkNet map lists, in the order of NetLevelManager's typesStrings.
	/// </summary>
	public enum TypeMaps
	{
		top,
		recent,
		my
	}
}
