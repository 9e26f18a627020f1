namespace Screens.DarkNet.MapCreator.Models
{
    /// <summary>
    /// The map creator's editing tabs, in the order of its tab buttons.
    /// </summary>
    public enum TypeEditing
    {
        House,
        Boss
    }
}
