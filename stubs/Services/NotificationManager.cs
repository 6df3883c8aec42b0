// Stand-in for the device's local notifications (no device here): it writes the notification it
// would schedule to the console.
using System;

public static class NotificationManager
{
	public static void SendNotification(string title, string body, DateTime time, int id)
	{
		Console.WriteLine("Notification " + id + " at " + time.ToString("u") + ": " + title + " - " + body);
	}
}
