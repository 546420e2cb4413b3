// Stand-in for UNet's high-level API in host mode: the host is server and client at once, so
// Commands and ClientRpcs are plain calls. NetworkRelay plays the network: after each frame it
// relays every [SyncVar] of a player's server copy to that player's other copies, calling the
// hook the attribute names with the new value, as UNet does on clients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }
        public bool isServer { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    public static class NetworkRelay
    {
        static readonly List<KeyValuePair<GameObject, GameObject[]>> players = new List<KeyValuePair<GameObject, GameObject[]>>();
        static readonly Dictionary<(NetworkBehaviour, FieldInfo), object> sent = new Dictionary<(NetworkBehaviour, FieldInfo), object>();

        /// <summary>Spawns a player: its server copy and the copies other clients see of it.</summary>
        public static void AddPlayer(GameObject serverCopy, bool isLocalPlayer, params GameObject[] otherCopies)
        {
            Engine.FrameEnded -= Relay;
            Engine.FrameEnded += Relay;
            SetRole(serverCopy, isLocalPlayer, true);
            foreach (GameObject copy in otherCopies) SetRole(copy, false, false);
            players.Add(new KeyValuePair<GameObject, GameObject[]>(serverCopy, otherCopies));
        }

        static void SetRole(GameObject go, bool local, bool server)
        {
            foreach (NetworkBehaviour nb in go.GetComponentsInChildren<NetworkBehaviour>(true)) { nb.isLocalPlayer = local; nb.isServer = server; }
        }

        static void Relay()
        {
            players.RemoveAll(p => p.Key == null);
            foreach (var player in players.ToList())
                foreach (NetworkBehaviour source in player.Key.GetComponentsInChildren<NetworkBehaviour>(true))
                    foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var attr = field.GetCustomAttribute<SyncVarAttribute>();
                        if (attr == null) continue;
                        object value = field.GetValue(source);
                        bool known = sent.TryGetValue((source, field), out object last);
                        sent[(source, field)] = value;
                        // As UNet: the copies spawn with the initial state, and hooks run only for changes.
                        if (!known || Equals(last, value)) continue;
                        foreach (GameObject copy in player.Value.Where(c => c != null))
                        {
                            var target = (NetworkBehaviour)copy.GetComponent(source.GetType());
                            if (target == null) continue;
                            MethodInfo hook = attr.hook == null ? null : Engine.FindMessage(target.GetType(), attr.hook);
                            if (hook != null) Engine.Guard(() => hook.Invoke(target, new[] { value }));
                            else field.SetValue(target, value);
                        }
                    }
        }
    }
}
