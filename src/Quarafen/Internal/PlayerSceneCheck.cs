using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quarafen.Internal
{
	/// <summary>
	/// Class for checking unityship player sceen (QuarafenPlayer) into application build settings
	/// </summary>
	public static class PlayerSceneCheck {
		private const string dontShowAgainKey = "dontShowAgain";
		private const string warningShownKey = "warningShown";

		/// <summary>
		/// Checks if the user does not wish to recieve another warning
		/// </summary>
		public static bool DontShowAgain() {
			// Only the key's presence counts; its stored value is never read.
			return PlayerPrefs.HasKey(dontShowAgainKey);
		}

		/// <summary>
		/// Checks if the Unity will play scene is in the application build settings. Display warning if user does not have scene
		/// </summary>
		public static void CheckPlayerScene()
		{
			if (DontShowAgain())
			{
				return;
			}

			// A stored 1 suppresses the check. ResetWarning stores 0, so later checks run again.
			if (PlayerPrefs.HasKey(warningShownKey) && PlayerPrefs.GetInt(warningShownKey) == 1)
			{
				return;
			}
			
			if (!CheckBuildSettings("QuarafenPlayer"))
			{
				ShowWarning();
			}
		}

		/// <summary>
		/// Resets already warning displayed for if there is a need to check multiple users
		/// </summary>
		public static void ResetWarning() {
			PlayerPrefs.SetInt(warningShownKey, 0);
		}

		private static void ShowWarning()
		{
			QuarafenLogger.LogWarning("The scene QuarafenPlayer is not in the build settings. Add it so that interstitial ads can play.");
			PlayerPrefs.SetInt(warningShownKey, 1);
		}

		private static bool CheckBuildSettings(string targetScene)
		{
			for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
			{
				if (System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)) == targetScene)
				{
					return true;
				}
			}
            return false;
		}
	}
}
