/*
 * Two-valued enum choosing between a one-shot timer mode and a periodic one.
 */
namespace Multimedia
{
    public enum TimerMode
	{
		OneShot,
		Periodic
	}
}
