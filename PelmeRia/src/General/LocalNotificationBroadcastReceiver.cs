/*
 * Takes the app's local notification broadcasts, copies their extras into an intent aimed at
 * NewAssignmentsActivity, and passes that intent to NotificationManager.Instance for handling.
 */
using Android.Content;

using PelmeRia.GUI;

namespace PelmeRia.General
{
    [BroadcastReceiver(Exported = false)] // only the app's own drill alarm sends to it
    public class LocalNotificationBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Wrap the received intent inside an new intent that will launch the NewAssigmentsActivity
            Intent activityIntent = new Intent(context, typeof(NewAssignmentsActivity));
            // All extras of the broadcast are copied, so the activity receives the same data the
            // sender attached.
            activityIntent.PutExtras(intent.Extras);

            NotificationManager.Instance.HandleLocalNotification(activityIntent, false);
        }
    }
}
