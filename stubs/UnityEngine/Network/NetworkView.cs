// Stand-in for Unity's NetworkView, NetworkPlayer, NetworkViewID and NetworkMessageInfo (UnityEngine): RPCs reach this process's own views at the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class NetworkView : Behaviour
    {
        static int nextSceneId = 1;
        static readonly Dictionary<(Type, string), MethodInfo[]> rpcCache = new Dictionary<(Type, string), MethodInfo[]>();

        NetworkViewID id;
        bool idSet;

        public int group { get; set; }

        // A view that nobody gave an id gets a scene id (owned by the server) when first asked, as scene views do in Unity.
        public NetworkViewID viewID
        {
            get
            {
                if (!idSet)
                {
                    id = new NetworkViewID(nextSceneId++, 0, true);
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

        internal static IEnumerable<NetworkView> All()
        {
            return FindAll(typeof(NetworkView), true).Cast<NetworkView>();
        }

        // All/AllBuffered include the sender, which is the only process there is; Others/OthersBuffered reach no peer;
        // Server reaches the server only when the sender is not the server, so nobody here.
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (!CanSend())
            {
                return;
            }
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered)
            {
                PostDelivery(name, args);
            }
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (!CanSend())
            {
                return;
            }
            if (target == Network.player)
            {
                PostDelivery(name, args);
            }
        }

        static bool CanSend()
        {
            if (Network.peerType != NetworkPeerType.Server && Network.peerType != NetworkPeerType.Client)
            {
                Debug.LogError("Can't send RPC function since no connection was started.");
                return false;
            }
            return true;
        }

        void PostDelivery(string name, object[] args)
        {
            NetworkViewID target = viewID;
            object[] copy = args == null ? new object[] { null } : (object[])args.Clone();
            NetworkMessageInfo info = new NetworkMessageInfo(Network.player, Network.time, this);
            NextFrame.Post(() =>
            {
                foreach (NetworkView v in All().Where(v => v.viewID == target).ToArray())
                {
                    v.Deliver(name, copy, new NetworkMessageInfo(info.sender, info.timestamp, v));
                }
            });
        }

        void Deliver(string name, object[] args, NetworkMessageInfo info)
        {
            if (!this || gameObject == null)
            {
                return;
            }
            bool found = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo m in RpcMethods(mb.GetType(), name))
                {
                    object[] callArgs;
                    if (!BindArgs(m, args, info, out callArgs))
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
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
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
                Type pt = ps[i].ParameterType;
                object a = args[i];
                if (a == null ? pt.IsValueType : !pt.IsInstanceOfType(a))
                {
                    if (a is IConvertible && (pt.IsPrimitive || pt == typeof(string)))
                    {
                        try
                        {
                            a = Convert.ChangeType(a, pt, CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                result[i] = a;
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
        internal const int LocalIndex = 0;
        const string Unassigned = "UNASSIGNED_SYSTEM_ADDRESS";
        static string processGuid;

        readonly int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        bool IsLocal
        {
            get { return index == LocalIndex; }
        }

        public string ipAddress
        {
            get { return IsLocal ? "127.0.0.1" : Unassigned; }
        }

        public int port
        {
            get { return IsLocal ? Network.ServerPort : 0; }
        }

        public string guid
        {
            get
            {
                if (!IsLocal)
                {
                    return ulong.MaxValue.ToString(CultureInfo.InvariantCulture);
                }
                if (processGuid == null)
                {
                    processGuid = ((ulong)new System.Random().NextInt64(1, long.MaxValue)).ToString(CultureInfo.InvariantCulture);
                }
                return processGuid;
            }
        }

        // Unity learns the external address from a facilitator or master server connection; none is ever made here.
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
            get { return ownerIndex == NetworkPlayer.LocalIndex; }
        }

        public NetworkPlayer owner
        {
            get { return new NetworkPlayer(ownerIndex); }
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
