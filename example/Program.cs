using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

namespace Devfx
{
    /// <summary>
    /// Plays the loader's and the game's part for DevFX: loads the plugin, starts the worlds,
    /// requests a respawn and spawns the local player, then prints what came of it.
    /// </summary>
    public static class Program
    {
        public const long ServerUid = 1;
        public const long ClientUid = 2;

        public static void Main(string[] args)
        {
            new GameObject("BepInEx_Manager").AddComponent<DevFX>();
            Game game = args[0] == "local" ? StartLocal() : StartDedicated(ulong.Parse(args[0]), args.Skip(1).ToList());
            List<GameObject> made = Spawn(game);
            Console.WriteLine($"valid_server={DevFX.valid_server} admin={DevFX.admin}");
            foreach (GameObject obj in made)
            {
                Console.WriteLine($"{obj.name} active={obj.activeSelf}");
            }
        }

        // A dedicated server with one peer, then that peer's client, which reads the server's ZNet.
        public static Game StartDedicated(ulong steamId, List<string> adminList)
        {
            ZNet.instance = new ZNet { m_dedicated = true, m_adminList = adminList };
            ZNet.instance.m_peers.Add(new ZNetPeer { m_uid = ClientUid, m_socket = new ZSteamSocket { m_peerID = new CSteamID(steamId) } });
            StartWorld(true, new ZRoutedRpc(ServerUid, ServerUid));
            return StartWorld(false, new ZRoutedRpc(ClientUid, ServerUid));
        }

        // The player hosts the world: its one ZRoutedRpc is its own server.
        public static Game StartLocal()
        {
            ZNet.instance = new ZNet();
            return StartWorld(true, new ZRoutedRpc(ServerUid, ServerUid));
        }

        public static Game StartWorld(bool isServer, ZRoutedRpc rpc)
        {
            ZNet.m_isServer = isServer;
            ZRoutedRpc.instance = rpc;
            EnvMan.instance = new EnvMan();
            ZNetScene.instance = new ZNetScene();
            return new GameObject("_GameMain").AddComponent<Game>();
        }

        // Requests the respawn, makes the local player and spawns it; returns what it made.
        public static List<GameObject> Spawn(Game game)
        {
            game._RequestRespawn();
            GameObject root = new GameObject("Player");
            Player player = root.AddComponent<Player>();
            player.m_visual = MakeChild("Visual", root);
            GameObject devEffects = MakeChild("DevEffects", player.m_visual);
            GameObject glow = MakeChild("Glow", devEffects);
            GameObject other = MakeChild("Hidden", player.m_visual);
            devEffects.SetActiveRecursively(false);
            other.SetActiveRecursively(false);
            Player.m_localPlayer = player;
            player.OnSpawned();
            return new List<GameObject> { player.m_visual, devEffects, glow, other };
        }

        private static GameObject MakeChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }
    }
}
