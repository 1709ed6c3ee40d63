/*
 * Runs the client side of a handshake with the server. When a world starts it clears both DevFX
 * flags and, on non-server instances, registers handlers for the server's replies. Each respawn
 * request then sends the server a connection check and an admin check. A reply to the first sets
 * DevFX.valid_server and a reply to the second sets DevFX.admin, and both stay set until the next
 * Game.Start.
 */
using HarmonyLib;
using UnityEngine;

namespace Devfx
{
    [HarmonyPatch]
    public class Client
    {
        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPrefix]
        public static void GameStart_Prefix()
        {
            DevFX.admin = DevFX.valid_server = false;
            // ServerAdminSystem registers two of the same names when ZNet.m_isServer is set, so
            // the two registrations never run on one instance.
            if (!ZNet.m_isServer)
            {
          
                ZRoutedRpc.instance.Register<ZPackage>("RequestTestDevFxConnection", RPC_RequestTestConnection);
                ZRoutedRpc.instance.Register<ZPackage>("EventTestDevFxConnection", RPC_EventTestConnection);
                ZRoutedRpc.instance.Register<ZPackage>("RequestAdminDevFxSync", RPC_RequestAdminDevFxSync);
                ZRoutedRpc.instance.Register<ZPackage>("EventAdminDevFxSync", RPC_EventAdminDevFxSync);
            }
        }

        [HarmonyPatch(typeof(Game), "_RequestRespawn")]
        [HarmonyPrefix]
        public static void Game_RequestRespawn()
        {
            // Both instances are needed to route a call; returning early sends neither request.
            if (ZRoutedRpc.instance == null || !ZNetScene.instance)
                return;

            UnityEngine.Debug.Log("DevFx - Invoking Admin Check");
            // The server answers a known peer with an empty EventTestDevFxConnection, which sets
            // valid_server here.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "RequestDevFxSync", new object[]
            {
                new ZPackage()
            });

            // The server replies only if the sender's Steam ID is on its admin list; otherwise no
            // reply arrives and admin stays false.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "RequestAdminDevFxSync", new object[]
            {
                new ZPackage()
            });
        }

        public static void RPC_RequestAdminDevFxSync(long sender, ZPackage pkg)
        {
            
        }

        public static void RPC_RequestTestConnection(long sender, ZPackage pkg)
        {
            
        }

        public static void RPC_EventTestConnection(long sender, ZPackage pkg)
        {
            DevFX.valid_server = true;
        }

        public static void RPC_EventAdminDevFxSync(long sender, ZPackage pkg)
        {
            DevFX.admin = true;
        }
    }

}
