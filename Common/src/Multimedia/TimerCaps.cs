/*
 * Holds a minimum and a maximum timer period as two integer fields.
 */
namespace Multimedia
{
	public struct TimerCaps
	{
		public int periodMin;

		public int periodMax;
	}
}
