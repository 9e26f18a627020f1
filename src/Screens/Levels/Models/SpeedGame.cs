/*
 * Game speed enum in declared order: Pause is 0, Normal 1, Fast 2.
 */
namespace Screens.Levels.Models
{
	public enum SpeedGame
	{
		Pause, Normal, Fast
	}
}
