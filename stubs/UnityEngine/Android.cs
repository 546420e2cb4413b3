// Stand-in for Unity's Android bridge and for the phone behind it. It answers only the Java
// classes the game reaches: the Unity activity and its context, Build.VERSION, java.lang.String,
// android.net.Uri, java.io.File/FileInputStream, android.media.MediaPlayer (playing an MP4 file
// for its real duration with time) and the ad SDK's notification helper, whose notifications are
// logged and kept in AndroidDevice.notifications for the host to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        static readonly List<object> handles = new List<object> { null };
        internal string javaClass;
        internal object instance;

        internal AndroidJavaObject() { }

        public AndroidJavaObject(string className, params object[] args)
        {
            javaClass = className.Replace('/', '.');
            instance = AndroidDevice.Construct(javaClass, args ?? new object[0]);
        }

        internal static AndroidJavaObject Wrap(string javaClass, object instance) => new AndroidJavaObject { javaClass = javaClass, instance = instance };

        public void Call(string methodName, params object[] args) => AndroidDevice.Invoke(this, methodName, args ?? new object[] { null });
        public T Call<T>(string methodName, params object[] args) => (T)AndroidDevice.Invoke(this, methodName, args ?? new object[] { null });
        public IntPtr GetRawObject() => Handle(this);
        public IntPtr GetRawClass() => Handle(javaClass);
        public void Dispose() { }

        internal static IntPtr Handle(object o)
        {
            int i = handles.IndexOf(o);
            if (i < 0) { handles.Add(o); i = handles.Count - 1; }
            return new IntPtr(i);
        }

        internal static object FromHandle(IntPtr p) => handles[p.ToInt32()];
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { javaClass = className.Replace('/', '.'); }
        public T GetStatic<T>(string fieldName) => (T)AndroidDevice.GetStatic(javaClass, fieldName);
        public void CallStatic(string methodName, params object[] args) => AndroidDevice.InvokeStatic(javaClass, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => (T)AndroidDevice.InvokeStatic(javaClass, methodName, args);
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        /// <summary>Java calls the interface's method by name on the proxy.</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) throw new AndroidJavaException("No such proxy method: " + javaInterface + "." + methodName);
            return m.Invoke(this, args) as AndroidJavaObject;
        }
    }

    public struct jvalue
    {
        public IntPtr l;
        public int i;
        public bool z;
    }

    public static class AndroidJNI
    {
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) => AndroidJavaObject.Handle(AndroidJavaObject.FromHandle(clazz) + "." + name + sig);

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            var target = (AndroidJavaObject)AndroidJavaObject.FromHandle(obj);
            string method = (string)AndroidJavaObject.FromHandle(methodID);
            string name = method.Substring(target.javaClass.Length + 1, method.IndexOf('(') - target.javaClass.Length - 1);
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++) values[i] = args[i].l;
            AndroidDevice.Invoke(target, name, values);
        }
    }

    public static class AndroidDevice
    {
        public const int SDK_INT = 24;
        const int HONEYCOMB = 11;
        public static readonly List<string[]> notifications = new List<string[]>();
        static readonly AndroidJavaObject activity = AndroidJavaObject.Wrap("android.app.Activity", null);
        static readonly AndroidJavaObject context = AndroidJavaObject.Wrap("android.content.Context", null);

        static string Str(object o) => o is AndroidJavaObject j ? (string)j.instance : (string)o;
        static AndroidJavaObject JString(string s) => AndroidJavaObject.Wrap("java.lang.String", s);
        static Exception Missing(string what) => new AndroidJavaException("java.lang.NoSuchMethodError: " + what);

        internal static object Construct(string javaClass, object[] args)
        {
            switch (javaClass)
            {
                case "java.lang.String": return Str(args[0]);
                case "android.media.MediaPlayer": return new MediaPlayer();
                case "java.io.File": return Str(args[0]);
                case "java.io.FileInputStream":
                    string path = Str(args[0]);
                    if (!File.Exists(path)) throw new AndroidJavaException("java.io.FileNotFoundException: " + path);
                    return path;
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + javaClass);
        }

        internal static object GetStatic(string javaClass, string field)
        {
            switch (javaClass + "." + field)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return activity;
                case "android.os.Build$VERSION.SDK_INT": return SDK_INT;
                case "android.os.Build$VERSION_CODES.HONEYCOMB": return HONEYCOMB;
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + javaClass + "." + field);
        }

        internal static object InvokeStatic(string javaClass, string method, object[] args)
        {
            switch (javaClass + "." + method)
            {
                case "android.net.Uri.encode": return JString(Uri.EscapeDataString(Str(args[0])));
                case "android.net.Uri.parse": return AndroidJavaObject.Wrap("android.net.Uri", Str(args[0]));
                case "io.quarafen.notificationhelper.NotificationHelper.SendNotification":
                    notifications.Add(new[] { Str(args[2]), Str(args[3]), Str(args[4]) });
                    Debug.Log(string.Format("Notification {0}: {1} - {2} ({3})", args[1], Str(args[2]), Str(args[3]), Str(args[4])));
                    return null;
            }
            throw Missing(javaClass + "." + method);
        }

        internal static object Invoke(AndroidJavaObject target, string method, object[] args)
        {
            if (target.javaClass == "android.app.Activity" && method == "getApplicationContext") return context;
            if (target.javaClass == "java.io.FileInputStream" && method == "getFD") return AndroidJavaObject.Wrap("java.io.FileDescriptor", target.instance);
            if (target.javaClass == "java.io.FileInputStream" && method == "close") return null;
            if (target.instance is MediaPlayer player) return player.Call(target, method, args);
            throw Missing(target.javaClass + "." + method);
        }

        /// <summary>android.media.MediaPlayer over a file: the duration comes from the MP4's mvhd box and the position runs with time while playing.</summary>
        class MediaPlayer
        {
            string path;
            int duration = -1;
            float position;
            bool playing, completed, looping;
            AndroidJavaProxy listener;
            AndroidJavaObject self;

            public object Call(AndroidJavaObject wrapper, string method, object[] args)
            {
                self = wrapper;
                switch (method)
                {
                    case "reset": path = null; duration = -1; playing = completed = false; position = 0; return null;
                    case "setDataSource":
                        object source = args[args.Length - 1];
                        string text = Str(source);
                        path = source is AndroidJavaObject j && j.javaClass == "android.net.Uri" ? Uri.UnescapeDataString(text.StartsWith("file://") ? text.Substring(7) : text) : text;
                        return null;
                    case "setSurface": return null;
                    case "prepare": duration = ReadDuration(path); return null;
                    case "setLooping": looping = (bool)args[0]; return null;
                    case "start":
                        if (duration < 0) throw new AndroidJavaException("java.lang.IllegalStateException: start called before prepare");
                        if (!playing) Engine.FrameEnded += Tick;
                        playing = true;
                        return null;
                    case "pause": Stop(); return null;
                    case "stop": case "release": Stop(); return null;
                    case "seekTo": position = (int)args[0]; completed = false; return null;
                    case "getDuration": return duration;
                    case "getCurrentPosition": return (int)position;
                    case "setOnCompletionListener": listener = (AndroidJavaProxy)args[0]; return null;
                }
                throw Missing("android.media.MediaPlayer." + method);
            }

            void Stop()
            {
                if (playing) Engine.FrameEnded -= Tick;
                playing = false;
            }

            void Tick()
            {
                position += Time.deltaTime * 1000f;
                if (position < duration) return;
                position = duration;
                if (looping) { position = 0; return; }
                Stop();
                if (completed) return;
                completed = true;
                if (listener != null) Engine.Guard(() => listener.Invoke("onCompletion", new object[] { self }));
            }

            static int ReadDuration(string file)
            {
                byte[] data = file != null && File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                if (data.Length < 8 || Encoding.ASCII.GetString(data, 4, 4) != "ftyp")
                    throw new AndroidJavaException("java.io.IOException: Prepare failed.: status=0x1");
                for (int i = 4; i + 24 <= data.Length; i++)
                {
                    if (data[i] != 'm' || Encoding.ASCII.GetString(data, i, 4) != "mvhd") continue;
                    bool v1 = data[i + 4] == 1;
                    int at = i + 8 + (v1 ? 16 : 8);
                    long timescale = BigEndian(data, at, 4), length = BigEndian(data, at + 4, v1 ? 8 : 4);
                    return timescale == 0 ? 0 : (int)(length * 1000 / timescale);
                }
                throw new AndroidJavaException("java.io.IOException: Prepare failed.: status=0x1");
            }

            static long BigEndian(byte[] d, int at, int count)
            {
                long v = 0;
                for (int k = 0; k < count; k++) v = (v << 8) | d[at + k];
                return v;
            }
        }
    }
}
