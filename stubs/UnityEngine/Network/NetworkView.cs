// Stand-in for Unity's NetworkView, NetworkPlayer, NetworkViewID and NetworkMessageInfo (UnityEngine): an RPC goes out through the
// network stand-in and is called, with its arguments, on the view with the same id in the programs its mode names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class NetworkView : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> rpcCache = new Dictionary<(Type, string), MethodInfo[]>();

        internal sealed class Call
        {
            public string name;
            public object[] args;
        }

        NetworkViewID id;
        bool idSet;

        public int group { get; set; }

        // A view that nobody gave an id is a scene view (owned by the server): its id comes from its place in the scene, which
        // is the same in every program that builds the scene.
        public NetworkViewID viewID
        {
            get
            {
                if (!idSet)
                {
                    id = new NetworkViewID(SceneId(transform), 0, true);
                    idSet = true;
                }
                return id;
            }
            set
            {
                id = value;
                idSet = true;
            }
        }

        public bool isMine
        {
            get { return viewID.isMine; }
        }

        public NetworkPlayer owner
        {
            get { return viewID.owner; }
        }

        static int SceneId(Transform t)
        {
            int hash = 17;
            for (; t != null; t = t.parent)
            {
                foreach (char c in t.name)
                {
                    hash = hash * 31 + c;
                }
                hash = hash * 31 + '/';
            }
            return hash & 0x7fffffff;
        }

        internal static IEnumerable<NetworkView> Live()
        {
            return FindAll(typeof(NetworkView), false).Cast<NetworkView>();
        }

        internal static NetworkView Find(NetworkViewID id)
        {
            return Live().FirstOrDefault(v => v.viewID == id);
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (CanSend())
            {
                Network.SendRpc(this, name, mode, -1, args);
            }
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (CanSend())
            {
                Network.SendRpc(this, name, RPCMode.Server, target.Index, args);
            }
        }

        static bool CanSend()
        {
            if (!Network.isServer && !Network.isClient)
            {
                Debug.LogError("Can't send RPC function since no connection was started.");
                return false;
            }
            return true;
        }

        // Calls the scripts' OnSerializeNetworkView with the stream; false when none has one.
        internal bool Serialize(BitStream stream, NetworkPlayer sender)
        {
            bool found = false;
            NetworkMessageInfo info = new NetworkMessageInfo(sender, Network.time, this);
            // Unity hands the stream only to the component set as the view's observed one. This
            // stub has no observed setting and calls every enabled script on the GameObject that
            // has the method.
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = StreamMethod(mb.GetType());
                if (mb.enabled && m != null)
                {
                    found = true;
                    try
                    {
                        m.Invoke(mb, m.GetParameters().Length == 2 ? new object[] { stream, info } : new object[] { stream });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
            return found;
        }

        static MethodInfo StreamMethod(Type type)
        {
            MethodInfo[] found;
            if (!rpcCache.TryGetValue((type, "OnSerializeNetworkView"), out found))
            {
                MethodInfo m = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == "OnSerializeNetworkView" && x.GetParameters().Length > 0 && x.GetParameters()[0].ParameterType == typeof(BitStream));
                }
                found = m == null ? new MethodInfo[0] : new[] { m };
                rpcCache[(type, "OnSerializeNetworkView")] = found;
            }
            return found.FirstOrDefault();
        }

        internal void Deliver(Call call, int sender)
        {
            if (!this || gameObject == null)
            {
                return;
            }
            NetworkMessageInfo info = new NetworkMessageInfo(new NetworkPlayer(sender), Network.time, this);
            bool found = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo m in RpcMethods(mb.GetType(), call.name))
                {
                    object[] callArgs;
                    if (!BindArgs(m, call.args, info, out callArgs))
                    {
                        continue;
                    }
                    found = true;
                    try
                    {
                        m.Invoke(mb, callArgs);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError("RPC call failed because the function '" + call.name + "' does not exist in any script attached to'" + gameObject.name + "'");
            }
        }

        static MethodInfo[] RpcMethods(Type type, string name)
        {
            MethodInfo[] found;
            if (!rpcCache.TryGetValue((type, name), out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.IsDefined(typeof(RPC), true) && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                rpcCache[(type, name)] = found;
            }
            return found;
        }

        static bool BindArgs(MethodInfo m, object[] args, NetworkMessageInfo info, out object[] callArgs)
        {
            ParameterInfo[] ps = m.GetParameters();
            bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
            callArgs = null;
            if (ps.Length != args.Length && !withInfo)
            {
                return false;
            }
            object[] result = new object[ps.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (!ps[i].ParameterType.IsInstanceOfType(args[i]))
                {
                    return false;
                }
                result[i] = args[i];
            }
            if (withInfo)
            {
                result[ps.Length - 1] = info;
            }
            callArgs = result;
            return true;
        }
    }

    public struct NetworkPlayer
    {
        const string Unassigned = "UNASSIGNED_SYSTEM_ADDRESS";
        static string processGuid;

        readonly int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        internal int Index
        {
            get { return index; }
        }

        internal static string ProcessGuid
        {
            get
            {
                if (processGuid == null)
                {
                    processGuid = ((ulong)new System.Random().NextInt64(1, long.MaxValue)).ToString(CultureInfo.InvariantCulture);
                }
                return processGuid;
            }
        }

        bool IsLocal
        {
            get { return index == Network.LocalIndex; }
        }

        // Every peer is on this machine; this program has its address once it hosts or has joined.
        public string ipAddress
        {
            get { return IsLocal && !Network.Linked ? Unassigned : "127.0.0.1"; }
        }

        public int port
        {
            get { return Network.PortOf(index); }
        }

        public string guid
        {
            get { return IsLocal ? ProcessGuid : Network.GuidOf(index) ?? ulong.MaxValue.ToString(CultureInfo.InvariantCulture); }
        }

        // Unity learns the external address from a facilitator or master server connection; none is rebuilt here.
        public string externalIP
        {
            get { return Unassigned; }
        }

        public override string ToString()
        {
            return index.ToString(CultureInfo.InvariantCulture);
        }

        public override bool Equals(object other)
        {
            return other is NetworkPlayer && ((NetworkPlayer)other).index == index;
        }

        public override int GetHashCode()
        {
            return index.GetHashCode();
        }

        public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs)
        {
            return lhs.index == rhs.index;
        }

        public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs)
        {
            return lhs.index != rhs.index;
        }
    }

    public struct NetworkViewID
    {
        readonly int id;
        readonly int ownerIndex;
        readonly bool scene;

        internal NetworkViewID(int id, int ownerIndex, bool scene)
        {
            this.id = id;
            this.ownerIndex = ownerIndex;
            this.scene = scene;
        }

        public static NetworkViewID unassigned
        {
            get { return default(NetworkViewID); }
        }

        internal bool IsScene
        {
            get { return scene; }
        }

        public bool isMine
        {
            get { return ownerIndex == Network.LocalIndex; }
        }

        public NetworkPlayer owner
        {
            get { return new NetworkPlayer(ownerIndex); }
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(id);
            w.Write(ownerIndex);
            w.Write(scene);
        }

        internal static NetworkViewID Read(BinaryReader r)
        {
            return new NetworkViewID(r.ReadInt32(), r.ReadInt32(), r.ReadBoolean());
        }

        public override string ToString()
        {
            return scene ? "SceneID: " + id + " Level Prefix: 0" : "AllocatedID: " + id;
        }

        public override bool Equals(object other)
        {
            return other is NetworkViewID && this == (NetworkViewID)other;
        }

        public override int GetHashCode()
        {
            return id ^ (ownerIndex << 16) ^ (scene ? 1 << 30 : 0);
        }

        public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs)
        {
            return lhs.id == rhs.id && lhs.ownerIndex == rhs.ownerIndex && lhs.scene == rhs.scene;
        }

        public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs)
        {
            return !(lhs == rhs);
        }
    }

    public struct NetworkMessageInfo
    {
        readonly NetworkPlayer senderValue;
        readonly double timestampValue;
        /// <summary>
        /// Unity's NetworkMessageInfo also exposes this view through a public networkView property.
        /// This stub stores the view but gives no public way to read it.
        /// </summary>
        readonly NetworkView viewValue;

        internal NetworkMessageInfo(NetworkPlayer sender, double timestamp, NetworkView view)
        {
            senderValue = sender;
            timestampValue = timestamp;
            viewValue = view;
        }

        public NetworkPlayer sender
        {
            get { return senderValue; }
        }

        public double timestamp
        {
            get { return timestampValue; }
        }
    }
}
