namespace HackmeGameUtils {
    /// <summary>
    /// The overlay kinds, in the order of ProgressIndicatorManager.prefabsList.
    /// </summary>
    public enum ProgressIndicatorType {
        loading,
        error
    }
}
