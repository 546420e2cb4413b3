/*
 * Plays a video file on Android through the platform MediaPlayer, rendering into a texture
 * supplied by the native OculusMediaSurface plugin. Awake initialises the plugin and creates an
 * external texture. InitializeMovie stores the path and, one frame later, creates the MediaPlayer
 * bound to the plugin's surface, puts the texture on the renderer and fades the material from
 * black to white. On each unpaused frame, Update refreshes the external texture when the native
 * handle changes, signals the plugin through GL.IssuePluginEvent, and raises the static quartile
 * events from the playback position. Completion is raised by an Android completion listener, and
 * OnDestroy shuts down the plugin and releases the player.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using UnityEngine;

namespace Quarafen.Internal
{
    /// <summary>
    /// This class handles interfacing with the OculusMediaSurface library,
    /// which is backing movie playback.
    /// </summary>
    public class MoviePlayer : MonoBehaviour
    {
        /// <summary>
        /// Implements MediaPlayer.OnCompletionListener in C#. Android calls onCompletion when
        /// playback ends, and that raises the static OnVideoCompleted event.
        /// </summary>
        public class CompletionCallback : AndroidJavaProxy
        {
            public CompletionCallback() : base("android.media.MediaPlayer$OnCompletionListener") {}

            void onCompletion(AndroidJavaObject mp)
            {
                if (OnVideoCompleted != null)
                {
                    OnVideoCompleted.Invoke();
                }
            }
        }
        
        #region EVENTS
        /// <summary>
        /// These events are static, so subscribers hear them from every MoviePlayer instance.
        /// </summary>
        public static event GenericHandler OnFirstQuarterCompleted;
        public static event GenericHandler OnSecondQuarterCompleted;
        public static event GenericHandler OnThirdQuarterCompleted;
        public static event GenericHandler OnVideoCompleted;
        #endregion
        
        /// <summary>
        /// Seconds over which the material colour goes from black to white.
        /// </summary>
        float FADE_TIME = 3f;

        string mediaFullPath = string.Empty;

        IntPtr nativeTexId = IntPtr.Zero;
        Texture2D nativeTexture;

        /// <summary>
        /// The same size is given to the external texture and to the plugin, and it is never
        /// changed to match the video.
        /// </summary>
        int textureWidth = 2880;
        int textureHeight = 1440;

        AndroidJavaObject mediaPlayer = null;

        bool startedVideo = false;
        /// <summary>
        /// Length in milliseconds from MediaPlayer.getDuration. It stays 0 if starting fails before
        /// that call, which disables quartile tracking.
        /// </summary>
        int duration;

        /// <summary>
        /// Each flag makes its quartile event fire at most once per player.
        /// </summary>
        bool firstQuarter = false;
        bool secondQuarter = false;
        bool thirdQuarter = false;

        Renderer mediaRenderer = null;

        public bool videoPaused = false;

        /// <summary>
        /// Records whether the video was already paused when the app paused, so that resuming the
        /// app does not unpause it.
        /// </summary>
        bool videoPausedBeforeAppPause = false;

        float elapsedFadeTime = 0;

        private enum MediaSurfaceEventType
        {
            Initialize = 0,
            Shutdown = 1,
            Update = 2,
            Max_EventType = 3
        }

        // Native Plugin interface
        #region PLUGIN INTERFACE
        [DllImport("OculusMediaSurface")]
        static extern void OVR_Media_Surface_Init();

        [DllImport("OculusMediaSurface")]
        static extern void OVR_Media_Surface_SetEventBase(int eventBase);

        [DllImport("OculusMediaSurface")]
        static extern IntPtr OVR_Media_Surface_GetObject();

        [DllImport("OculusMediaSurface")]
        static extern IntPtr OVR_Media_Surface_GetNativeTexture();

        [DllImport("OculusMediaSurface")]
        static extern void OVR_Media_Surface_SetTextureParms(int texWidth, int texHeight);

        static int _eventBase = 0;

        public static int eventBase
        {
            get
            {
                return _eventBase;
            }
            // The setter forwards the base to the plugin so both sides compute the same event IDs.
            set
            {
                _eventBase = value;
                OVR_Media_Surface_SetEventBase(_eventBase);
            }
        }

        /// <summary>
        /// The ID sent is the event value plus eventBase; for example Update with an eventBase of
        /// 100 sends 102.
        /// </summary>
        private static void IssuePluginEvent(MediaSurfaceEventType eventType)
        {
            GL.IssuePluginEvent((int)eventType + eventBase);
        }
        #endregion

        void Awake()
        {
            OVR_Media_Surface_Init();

            mediaRenderer = GetComponent<Renderer>();

            // Created with a null native handle; Update swaps in the plugin's texture once the
            // plugin reports one.
            nativeTexture = Texture2D.CreateExternalTexture(textureWidth, textureHeight, TextureFormat.RGBA32, true, false, IntPtr.Zero);

            IssuePluginEvent(MediaSurfaceEventType.Initialize);
        }

        public void InitializeMovie(string fileLocation)
        {
            QuarafenLogger.LogDebug("Movie player attempting to initialize movie at location: " + fileLocation);

            mediaFullPath = fileLocation;

            StartCoroutine(DelayedStartVideo());
        }

        /// <summary>
        /// On android, we need to wait before we can play video.  So we'll give it a frame or two.
        /// </summary>
        IEnumerator DelayedStartVideo()
        {
            yield return null;

            // startedVideo keeps a second InitializeMovie call from creating another MediaPlayer.
            if (!startedVideo)
            {
                QuarafenLogger.LogDeveloper("Delayed start video");

                startedVideo = true;
                mediaPlayer = StartVideoPlayerOnTextureId(textureWidth, textureHeight, mediaFullPath); //Start the video
                mediaRenderer.material.mainTexture = nativeTexture;	//Display it on the screen

                StartCoroutine(FadeMovieTextureIn());
            }
        }

        IEnumerator FadeMovieTextureIn()
        {
            while (elapsedFadeTime < FADE_TIME)
            {
                elapsedFadeTime += Time.deltaTime;

                // After the .material access in DelayedStartVideo, sharedMaterial refers to that
                // per-renderer copy. At 1.5 s of a 3 s fade the colour is halfway between black
                // and white, and the loop ends once the elapsed time reaches FADE_TIME.
                mediaRenderer.sharedMaterial.color = Color.Lerp(Color.black, Color.white, elapsedFadeTime / FADE_TIME);

                yield return null;
            }
        }

        #region UNITY CALLBACKS
        void Update()
        {
            // While paused, neither the texture handle nor the quartiles are updated.
            if (!videoPaused)
            {
                var nativetex = OVR_Media_Surface_GetNativeTexture();

                //If the native texture changes, we'll need to update the external texture
                if (nativetex != nativeTexId)
                {
                    nativeTexId = nativetex;
                    nativeTexture.UpdateExternalTexture(nativeTexId);
                }

                // Sent on every unpaused frame, whether or not playback has started.
                IssuePluginEvent(MediaSurfaceEventType.Update);

                // Quartiles are measured only once the duration is known.
                if (startedVideo && duration > 0)
                {
                    // Position in milliseconds; for a 60000 ms video the quartile marks are 15000,
                    // 30000 and 45000 ms.
                    var position = mediaPlayer.Call<int>("getCurrentPosition");

                    // Because of else-if, at most one quartile fires per frame; a jump past
                    // several marks reports them over the next few frames.
                    if (position > 0.25f * duration && !firstQuarter)
                    {
                        if (OnFirstQuarterCompleted != null) OnFirstQuarterCompleted();
                        firstQuarter = true;
                    }
                    else if (position > 0.5f * duration && !secondQuarter)
                    {
                        if (OnSecondQuarterCompleted != null) OnSecondQuarterCompleted();
                        secondQuarter = true;
                    }
                    else if (position > 0.75f * duration && !thirdQuarter)
                    {
                        if (OnThirdQuarterCompleted != null) OnThirdQuarterCompleted();
                        thirdQuarter = true;
                    }
                }
            }
        }

        public void Rewind()
        {
            // Seeks to the start; any failure is only logged.
            if (mediaPlayer != null)
            {
                try
                {
                    mediaPlayer.Call("seekTo", 0);
                }
                catch (Exception e)
                {
                    Debug.Log("Failed to stop mediaPlayer with message " + e.Message);
                }
            }
        }

        public void SetPaused(bool wasPaused)
        {
            Debug.Log("SetPaused: " + wasPaused);

            // Does nothing before the MediaPlayer exists, so videoPaused stays unchanged until
            // then.
            if (mediaPlayer != null)
            {
                videoPaused = wasPaused;

                try
                {
                    mediaPlayer.Call(videoPaused ? "pause" : "start");
                }
                catch (Exception e)
                {
                    Debug.Log("Failed to start/pause mediaPlayer with message " + e.Message);
                }
            }
        }

        void OnApplicationPause(bool appWasPaused)
        {
            // Example: the user pauses, then the app pauses and resumes. The saved flag is true,
            // so SetPaused is never called and the video stays paused.
            if (appWasPaused)
                videoPausedBeforeAppPause = videoPaused;
            
            if (!videoPausedBeforeAppPause) // Respond to app pause/resume only if the video wasn't already paused before app pause
                SetPaused(appWasPaused);
        }

        void OnDestroy()
        {
            QuarafenLogger.LogDebug("Shutting down video");
            IssuePluginEvent(MediaSurfaceEventType.Shutdown);

            // If the object is destroyed before DelayedStartVideo runs, there is no MediaPlayer.
            if (mediaPlayer != null)
            {
                // Stopping and releasing frees the Android player, and nulling the field keeps
                // later calls from using it.
                mediaPlayer.Call("stop");
                mediaPlayer.Call("release");
                mediaPlayer = null;
            }
        }
        #endregion

        /// <summary>
        /// Creates the Android MediaPlayer, binds it to the plugin's surface through raw JNI, then
        /// prepares and starts it synchronously.
        /// </summary>
        AndroidJavaObject StartVideoPlayerOnTextureId(int texWidth, int texHeight, string mediaPath)
        {
            Debug.Log("MoviePlayer: StartVideoPlayerOnTextureId");

            OVR_Media_Surface_SetTextureParms(textureWidth, textureHeight);
            var nativeSurface = OVR_Media_Surface_GetObject();

            AndroidJavaObject mp = new AndroidJavaObject("android/media/MediaPlayer");
            // setSurface is called through raw JNI because the plugin returns a raw object
            // pointer, which is passed as the single object argument.
            IntPtr mid = AndroidJNI.GetMethodID(mp.GetRawClass(), "setSurface", "(Landroid/view/Surface;)V");
            jvalue[] args = new jvalue[1];
            args[0] = new jvalue();
            args[0].l = nativeSurface;
            AndroidJNI.CallVoidMethod(mp.GetRawObject(),mid,args);

            // On failure the exception is logged and the player is still returned. In that case
            // duration keeps its earlier value, which is 0 on a first start.
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject context = jo.Call<AndroidJavaObject>("getApplicationContext");

                JavaHelper.SetMediaSource(context, mp, mediaPath);

                // prepare blocks until the media is ready, so getDuration below returns a real
                // length.
                mp.Call("prepare");
               
                mp.Call("setLooping", false);
                mp.Call("start");
                // The listener is attached after start, and it raises OnVideoCompleted when
                // playback ends.
                mp.Call("setOnCompletionListener", new CompletionCallback());

                duration = mp.Call<int>("getDuration");
            }
            catch (Exception e)
            {
                Debug.Log("Failed to start mediaPlayer with message " + e.Message);
            }

            return mp;
        }
    }
}
