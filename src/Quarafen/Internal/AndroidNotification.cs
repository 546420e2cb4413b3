using UnityEngine;

namespace Quarafen.Internal {
    public class AndroidNotification : INotification {

        /// <summary>
        /// Static and incremented on every send, so each notification in a session gets a new id
        /// and none replaces an earlier one.
        /// </summary>
        static int UNIQUE_NOTIFICATION_ID = 0;

        public void SendNotification(string title, string message, string url) {

            AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
        		// Uses the activity that is in front at the time of the call.
        		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
            string mainActivityName = "com.unity3d.player.UnityPlayerNativeActivity";

            AndroidJavaClass jc = new AndroidJavaClass ("io.quarafen.notificationhelper.NotificationHelper");

            //Pass a reference to the mainactivity, a unique notification int id (pass in 0 for default),
            //the title of the notification, the message, optional file path that will be passed into
            //the main activity Intent

		    jc.CallStatic ("SendNotification", activity, UNIQUE_NOTIFICATION_ID++, title, message, url, mainActivityName);
        }
    }
}
