/*
 * Handler signature for SMS notifications, which receives SmsNotificationEventArgs.
 */
namespace ZALRELIN.Device
{
	public delegate void SmsNotificationEventHandler(object sender, SmsNotificationEventArgs e);
}
