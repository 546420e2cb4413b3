using Quarafen.Internal;
using UnityEngine;

namespace Quarafen.Internal {
    public static class PlatformServices {
        static INotification notificationService;

        public static void Initialize() {

    #if UNITY_ANDROID
            notificationService = new AndroidNotification();
    #elif UNITY_IOS
            notificationService = new IosNotification();
    #elif UNITY_WSA || UNITY_STANDALONE
            notificationService = new WindowStoreNotification();
    #endif
        }

        public static void SendNotification(string title, string message, string url) {
            if (notificationService != null) {
                notificationService.SendNotification(title, message, url);
            } else {
                QuarafenLogger.LogWarning("Current platform doesn't support local notifications");
            }
        }
    }
}
