#if UNITY_IOS
using UnityEngine;
using UnityEditor;
using System.IO;
using UnityEditor.Callbacks;
using UnityEditor.iOS.Xcode;
using System.Xml.XPath;
using Quarafen.Internal;

/// <summary>
/// Post build steps to add context for a project to the iOS Unityship Project
/// </summary>
namespace Quarafen
{
	public static class QuarafenBuildProcessor
	{
		// The IDs for these settings can be found in the debugger.
		// The other way to find this information is to use an Xcode project generator.
		private static readonly string TARGET_ID;
		private static readonly string BUILD_CONFIG_RELEASE_ID;
		private static readonly string BUILD_CONFIG_DEBUG_ID;

		private static readonly string BASE_SYSTEM_FRAMEWORK = "MobileCoreServices.framework";
		private static readonly string CORE_MEDIA_FRAMEWORK = "CoreMedia.framework";
		private static readonly string CORE_VIDEO_FRAMEWORK = "CoreVideo.framework";
		private static readonly string TVML_FORMATION_FRAMEWORK = "TVMLFormation.framework";
		private static readonly string AD_SUPPORT_FRAMEWORK = "AdSupport.framework";
        private static readonly string SQLITE3_LIBRARY = "libsqlite3.0.tbd";

        static QuarafenBuildProcessor () {
			// All the changes will be made to the target and the project for both debug and release
			PBXProject pbxProject = new PBXProject();
			QuarafenBuildProcessor.TARGET_ID = pbxProject.TargetGuidByName (PBXProject.GetUnityTargetName ());
			QuarafenBuildProcessor.BUILD_CONFIG_RELEASE_ID = pbxProject.BuildConfigByName (pbxProject.ProjectGuid (), "Release");
			QuarafenBuildProcessor.BUILD_CONFIG_DEBUG_ID = pbxProject.BuildConfigByName (pbxProject.ProjectGuid (), "Debug");
		}

		[PostProcessBuildAttribute]
		public static void OnPostprocessBuild (BuildTarget target, string pathToBuiltProject) 
		{
			QuarafenLogger.LogInfo ("Running Quarafen Build Processor: " + target + ": " + pathToBuiltProject);
			QuarafenLogger.LogDeveloper ("Running Quarafen Build Processor: " + target + ": " + pathToBuiltProject);

			// Check if Player Scene had already been added to build
			PlayerSceneCheck.CheckPlayerScene();
			PlayerSceneCheck.ResetWarning();

			if (target != BuildTarget.iOS) {		
				QuarafenLogger.LogWarning("[Unityship] Unsupported build target:" + target.ToString());
				return;
			}

			string projectPath = Path.Combine (pathToBuiltProject, "Unity-iPhone.xcodeproj/project.pbxproj");
			QuarafenLogger.LogInfo("[Unityship] Updating XCode project" + projectPath);

			var project = new PBXProject ();
			project.ReadFromFile (projectPath); 
			string nativeTargetId = project.TargetGuidByName (PBXProject.GetUnityTargetName ());
			// The ids come from the built project that was just read.
			string releaseConfigId = project.BuildConfigByName (project.ProjectGuid (), "Release");

			Debug.Log ("[Unityship] Adding build setting build step for Build Config:" + releaseConfigId);
			// use the non-debug build config settings to create a settings file
			UnityshipConfig unityshipConfig = projectPath.AddUnityshipEnvFileBuildStep 
				(project, releaseConfigId, nativeTargetId);

			QuarafenLogger.LogInfo("[Unityship] Adding AppGroup to Entitlements");
			QuarafenBuildProcessor.AddAppGroupsToEntitlements (project, nativeTargetId, unityshipConfig.AppGroupIdentifier, pathToBuiltProject);

			QuarafenLogger.LogInfo("[Unityship] Add System Frameworks");
			project.AddFrameworkToProject (nativeTargetId, BASE_SYSTEM_FRAMEWORK, false);
			project.AddFrameworkToProject (nativeTargetId, CORE_MEDIA_FRAMEWORK, false);
			project.AddFrameworkToProject (nativeTargetId, CORE_VIDEO_FRAMEWORK, false);
			project.AddFrameworkToProject (nativeTargetId, TVML_FORMATION_FRAMEWORK, false);
			project.AddFrameworkToProject (nativeTargetId, AD_SUPPORT_FRAMEWORK, false);
            project.AddFrameworkToProject(nativeTargetId, SQLITE3_LIBRARY, false);

            project.WriteToFile (projectPath);
			QuarafenLogger.LogInfo("[Unityship] Updating XCode project SUCCESS");
		}

		/// <summary>
		/// Adds the app groups to entitlements.
		/// </summary>
		/// <param name="project">Project.</param>
		/// <param name="targetId">Target identifier.</param>
		/// <param name="appGroupName">App group name.</param>
		/// <param name="pathToBuiltProject">The built Xcode project's folder, which holds the entitlements file.</param>
		private static void AddAppGroupsToEntitlements (PBXProject project, string targetId, string appGroupName, string pathToBuiltProject)
		{
			project.AddCapability (targetId, PBXCapabilityType.AppGroups); // Create entitlements
			string entitlementFileName = project.GetEntitlementFilename (targetId);
			var entitlements = new PlistDocument ();
			var entitlementsPath = Path.Combine (pathToBuiltProject, entitlementFileName);
			QuarafenLogger.Log (QuarafenLoggerType.All, "[Unityship] Adding AppGroups entitlement");

			// A project without entitlements yet gets a new file.
			if (File.Exists (entitlementsPath))
				entitlements.ReadFromFile (entitlementsPath);
			var appGroup = new PlistElementArray ();
			appGroup.AddString (appGroupName);
			entitlements.root.SetElement ("com.apple.security.application-groups", appGroup); 

			QuarafenLogger.Log (QuarafenLoggerType.All, "[Unityship] Added AppGroups: " + appGroupName);
			entitlements.WriteToFile (entitlementsPath);
		}
	}
}
#endif
