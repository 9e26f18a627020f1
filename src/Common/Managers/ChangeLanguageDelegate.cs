namespace Common.Managers {
	public delegate void ChangeLanguageDelegate();
}
