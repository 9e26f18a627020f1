/*
 * Callback that receives the Man instance the ManDestroy event refers to.
 */
using UnityEngine;

namespace Screens.Levels.Views 
{
	public delegate void ManDestroy(Man man);
}
