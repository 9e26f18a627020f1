/*
 * Callback with no arguments and no return, for the level 8 password keyboard.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Screens.Levels.Models;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_8
{
	public delegate void PasswordKeyboardDelegate();
}
