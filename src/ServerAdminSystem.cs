/*
 * Answers the client handshake on the server. At Game.Start on a server instance it registers
 * handlers for a connection check and an admin check. A connection check from a known peer gets an
 * empty EventTestDevFxConnection reply. An admin check from a peer whose Steam ID is on the
 * server's admin list gets EventAdminDevFxSync. Unknown peers get a BadRequestMsg carrying a text
 * reason.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Steamworks;

namespace Devfx
{
    [HarmonyPatch]
    public class ServerAdminSystem
    {
        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPrefix]
        public static void ServerGameStart_Prefix()
        {
            if (ZNet.m_isServer)
            {
                ZRoutedRpc.instance.Register<ZPackage>("RequestDevFxSync", RPC_RequestDevFxSync);
                ZRoutedRpc.instance.Register<ZPackage>("EventDevFxSync", RPC_EventDevFxSync);



                ZRoutedRpc.instance.Register<ZPackage>("RequestAdminDevFxSync", RPC_RequestAdminDevFxSync);
                ZRoutedRpc.instance.Register<ZPackage>("EventAdminDevFxSync", RPC_EventAdminDevFxSync);


            }
        }

        public static void RPC_RequestAdminDevFxSync(long sender, ZPackage pkg)
        {
            // A sender with no peer entry cannot be checked, so it is told it isn't an admin.
            ZNetPeer peer = ZNet.instance.GetPeer(sender);
            string steamId;
            if (peer == null)
            {
                ZPackage zpackage = new ZPackage();
                zpackage.Write("You aren't an Admin!");
                ZRoutedRpc.instance.InvokeRoutedRPC(sender, "BadRequestMsg", new object[]
                {
                zpackage
                });
                return;
            }
            else
            {
                // Requires the peer's socket to be a ZSteamSocket; the admin list is matched
                // against its Steam ID written as a decimal string.
                steamId = ((ZSteamSocket)peer.m_socket).GetPeerID().m_SteamID.ToString();
            }
            // A missing list rejects everyone. A known non-admin gets no reply at all, unlike an
            // unknown peer, so the client keeps admin false.
            if (ZNet.instance.m_adminList == null || !ZNet.instance.m_adminList.Contains(steamId))
            {
                 return;
            }
          // The request's own package is sent back; the client handler ignores its contents.
          ZRoutedRpc.instance.InvokeRoutedRPC(sender, "EventAdminDevFxSync", new object[]
          {
                pkg
          });
        }

        public static void RPC_RequestDevFxSync(long sender, ZPackage pkg)
        {
            if (ZNet.instance.GetPeer(sender) != null)
            {
                ZPackage envTimeDevPkg = new ZPackage();
                envTimeDevPkg.Write(EnvMan.instance.m_debugTime.ToString());

                ZPackage envDevPkg = new ZPackage();
                envDevPkg.Write(EnvMan.instance.m_debugEnv);


                // The reply carries no data; its arrival alone marks the server valid on the
                // client.
                ZRoutedRpc.instance.InvokeRoutedRPC(sender, "EventTestDevFxConnection", new object[]
                {
                    new ZPackage()
                });
                return;
            }
            ZPackage zpackage = new ZPackage();
            zpackage.Write("Peer doesn't exist");
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, "BadRequestMsg", new object[]
            {
            zpackage
            });

        }

        public static void RPC_EventAdminDevFxSync(long sender, ZPackage pkg)
        {
            
        }

        public static void RPC_EventDevFxSync(long sender, ZPackage pkg)
        {
           
        }

    }
}
