namespace Common.Managers {
	public delegate void ScaleDelegate(float delta);
}
