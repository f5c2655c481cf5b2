/*
 * Selects whether a timer fires once or periodically, with fixed values.
 */
namespace Multimedia
{
	public enum TimerMode
	{
		OneShot = 0,
		Periodic = 1,
	}
}
