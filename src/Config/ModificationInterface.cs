namespace Config
{
    /// <summary>
    /// The prices, profits and durations of what a modification screen upgrades.
    /// </summary>
    public interface ModificationInterface
    {
        Ability getAbilityByName(string tabName, string name);
    }
}
