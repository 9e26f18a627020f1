namespace Common.Models
{
    /// <summary>
    /// What can be upgraded on a modification screen: the level's virus or the player's own
    /// modification.
    /// </summary>
    public interface ModificationInterface
    {
        ProgressingAbility ProgressingAbility { get; set; }

        Ability getAbilityByName(string tabName, string name);

        bool makeProgressingAbility(bool force = false);

        string description();
    }
}
