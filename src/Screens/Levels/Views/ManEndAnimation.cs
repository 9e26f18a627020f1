/*
 * Callback that receives the Man instance whose animation has ended.
 */
namespace Screens.Levels.Views
{
	public delegate void ManEndAnimation(Man man);
}
