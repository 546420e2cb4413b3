/*
 * Static logger that gates each message on the static logVerbosity, which is Warn by default.
 * Messages that pass get the tag prefix, go to the Unity console and are also queued for DebugUi.
 * Each method passes only when logVerbosity compares at or above that method's own Verbosity
 * member, so the enum's declared order decides which levels show.
 */
using UnityEngine;
using Quarafen.Internal;

namespace Quarafen.Internal
{
    public class QuarafenLogger
    {
        /// <summary>
        /// RemoteConnectionManager overwrites this from the settings file, or sets it to Developer
        /// in the sample scene.
        /// </summary>
        public static Verbosity logVerbosity = Verbosity.Warn;

        const string STANDARD_PREFIX = "[Quarafen] ";

        public static void LogDeveloper(string message)
        {
            if (logVerbosity >= Verbosity.Developer)
            {
                message = STANDARD_PREFIX + message;
                Debug.Log(message);
                DebugUi.AddMessageToQueue(message);
            }
        }

        public static void LogDebug(string message)
        {
            if (logVerbosity >= Verbosity.Debug)
            {
                message = STANDARD_PREFIX + message;
                Debug.Log(message);
                DebugUi.AddMessageToQueue(message);
            }
        }

        public static void LogInfo(string message)
        {
            if (logVerbosity >= Verbosity.Info)
            {
                message = STANDARD_PREFIX + message;
                Debug.Log(message);
                DebugUi.AddMessageToQueue(message);
            }
        }

        public static void LogWarning(string message)
        {
            if (logVerbosity >= Verbosity.Warn)
            {
                message = STANDARD_PREFIX + message;
                Debug.LogWarning(message);
                DebugUi.AddMessageToQueue(message);
            }
        }

        public static void LogError(string message)
        {
            if (logVerbosity >= Verbosity.Error)
            {
                message = STANDARD_PREFIX + message;
                Debug.LogError(message);
                DebugUi.AddMessageToQueue(message);
            }
        }

        /// <summary>
        /// Fatal messages use Debug.LogError, the same console channel as LogError; only the
        /// threshold differs.
        /// </summary>
        public static void LogFatal(string message)
        {
            if (logVerbosity >= Verbosity.Fatal)
            {
                message = STANDARD_PREFIX + message;
                Debug.LogError(message);
                DebugUi.AddMessageToQueue(message);
            }
        }
    }
}
