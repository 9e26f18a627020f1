/*
 * Man kinds in declared order, numbered 0 to 5 from infected to empty.
 */
namespace Screens.Levels.Views
{
	public enum TypeMan {
		infected,
		processingInfecting, 
		autoInfecting,
		virus,
		healthing,
		empty,
	}
}
