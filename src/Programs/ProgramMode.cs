/*
 * Lists three program modes with fixed integer values starting at zero.
 */
namespace belvezo.Programs
{
	public enum ProgramMode
	{
		FixedTargets = 0,
		RandomTargets = 1,
		ProgramTime = 2,
	}
}
