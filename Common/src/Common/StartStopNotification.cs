/*
 * Two-valued enum distinguishing a start notification from a stop notification.
 */
namespace Common
{
    public enum StartStopNotification
	{
		Start,
		Stop
	}
}
