namespace Common.Managers {
	public delegate void SwipeDelegate(float x, float y);
}
