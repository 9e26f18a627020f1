namespace Common.Models
{
    /// <summary>
    /// What a modification screen spends: the level's money or the player's bitcoins.
    /// </summary>
    public interface ObjectWithMoneyInterface
    {
        double CountMoney { get; set; }
    }
}
