// Stand-in for the game that DevFX patches: its world, its player and its network, played in one
// process. ZRoutedRpc carries each call straight to the peer it is routed to; there are no sockets.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;

public class Game : MonoBehaviour
{
    // Patched by name: a method inlined into its caller would miss the patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _RequestRespawn()
    {
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public GameObject m_visual;

    public GameObject GetVisual()
    {
        return m_visual;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public float m_debugTime;
    public string m_debugEnv = "";
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static bool m_isServer;

    public bool m_dedicated;
    public List<string> m_adminList = new List<string>();
    public List<ZNetPeer> m_peers = new List<ZNetPeer>();

    public bool IsServer()
    {
        return m_isServer;
    }

    public bool IsDedicated()
    {
        return m_dedicated;
    }

    public ZNetPeer GetPeer(long uid)
    {
        return m_peers.Find(peer => peer.m_uid == uid);
    }
}

public class ZNetPeer
{
    public long m_uid;
    public ZSteamSocket m_socket;
}

public class ZSteamSocket
{
    public CSteamID m_peerID;

    public CSteamID GetPeerID()
    {
        return m_peerID;
    }
}

public class ZPackage
{
    private readonly Queue<string> m_strings = new Queue<string>();

    public void Write(string data)
    {
        m_strings.Enqueue(data);
    }

    public string ReadString()
    {
        return m_strings.Dequeue();
    }
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    private static readonly Dictionary<long, ZRoutedRpc> s_peers = new Dictionary<long, ZRoutedRpc>();

    public readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();
    private readonly long m_id;
    private readonly long m_serverPeerID;

    public ZRoutedRpc(long id, long serverPeerID)
    {
        m_id = id;
        m_serverPeerID = serverPeerID;
        s_peers[id] = this;
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, parameters) => f(sender, (T)parameters[0]);
    }

    public long GetServerPeerID()
    {
        return m_serverPeerID;
    }

    // Runs the target's handler as the target: ZRoutedRpc.instance is the receiver's meanwhile, so
    // its replies leave from it. A name the target never registered is dropped.
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (!s_peers.TryGetValue(targetPeerID, out ZRoutedRpc target) || !target.m_functions.TryGetValue(methodName, out Action<long, object[]> f))
        {
            return;
        }
        ZRoutedRpc caller = instance;
        instance = target;
        try
        {
            f(m_id, parameters);
        }
        finally
        {
            instance = caller;
        }
    }
}
