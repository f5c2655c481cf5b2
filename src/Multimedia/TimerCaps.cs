/*
 * Holds a minimum and a maximum timer period as integers.
 */
namespace Multimedia
{
	public struct TimerCaps
	{
		public int periodMin;
		public int periodMax;
	}
}
