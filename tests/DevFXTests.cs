/*
 * Unit tests drive DevFX through the example's helpers: each test starts worlds with StartLocal,
 * StartDedicated or StartWorld, then calls into the stub ZRoutedRpc objects. Their static table
 * routes a call to the last instance made with the target's id, so a listener made after a world
 * takes that id's replies into m_received. The constructor loads the plugin and Dispose destroys
 * it, so its patches come and go with each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Devfx.Program;

namespace Devfx
{
    // Flags and patches are process-wide: these tests run one at a time, each loading the plugin.
    public class DevFXTests : IDisposable
    {
        private readonly DevFX m_plugin;
        private readonly List<string> m_received = new List<string>();

        public DevFXTests()
        {
            // Reset the static flags, which an earlier test's replies may have set to true.
            DevFX.admin = false;
            DevFX.valid_server = false;
            m_plugin = new GameObject("BepInEx_Manager").AddComponent<DevFX>();
        }

        public void Dispose()
        {
            // Destroying the plugin removes its patches, as the first test checks, so the next
            // constructor patches an unpatched game.
            UnityEngine.Object.Destroy(m_plugin);
        }

        // Records the calls that reach rpc: a BadRequestMsg by its message, the others by name.
        private ZRoutedRpc Listen(ZRoutedRpc rpc, params string[] names)
        {
            foreach (string name in names)
            {
                // Register replaces any handler already under that name; ReadString takes the
                // first string written into the package.
                rpc.Register<ZPackage>(name, (sender, pkg) => m_received.Add(name == "BadRequestMsg" ? pkg.ReadString() : name));
            }
            return rpc;
        }

        [Fact]
        public void LoadingPatchesTheGameAndDestroyingUnpatchesIt()
        {
            Harmony harmony = new Harmony(DevFX.PluginId);
            // A new Harmony with the plugin's id sees the patches made under that id: these three
            // game methods and no others.
            Assert.Equal(new HashSet<string> { "Start", "_RequestRespawn", "OnSpawned" }, harmony.GetPatchedMethods().Select(method => method.Name).ToHashSet());
            UnityEngine.Object.Destroy(m_plugin);
            Assert.Empty(harmony.GetPatchedMethods());
            // With the patches gone, starting a world registers no handlers at all.
            StartLocal();
            Assert.Empty(ZRoutedRpc.instance.m_functions);
        }

        [Fact]
        public void WorldStartRegistersTheHandlersOfItsRole()
        {
            ZRoutedRpc server = new ZRoutedRpc(ServerUid, ServerUid);
            ZRoutedRpc client = new ZRoutedRpc(ClientUid, ServerUid);
            StartWorld(true, server);
            StartWorld(false, client);
            // Assert.Equal compares the keys as a sequence, so the order of registration counts as
            // well as the names.
            Assert.Equal(new[] { "RequestDevFxSync", "EventDevFxSync", "RequestAdminDevFxSync", "EventAdminDevFxSync" }, server.m_functions.Keys);
            Assert.Equal(new[] { "RequestTestDevFxConnection", "EventTestDevFxConnection", "RequestAdminDevFxSync", "EventAdminDevFxSync" }, client.m_functions.Keys);
        }

        [Fact]
        public void RespawnRequestAsksTheServerOnceAWorldIsJoined()
        {
            // The listener takes the server's id, so the requests from _RequestRespawn land here.
            Listen(new ZRoutedRpc(ServerUid, ServerUid), "RequestDevFxSync", "RequestAdminDevFxSync");
            Game game = StartWorld(false, new ZRoutedRpc(ClientUid, ServerUid));
            game._RequestRespawn();
            Assert.Equal(new[] { "RequestDevFxSync", "RequestAdminDevFxSync" }, m_received);
            m_received.Clear();
            // Without a scene, and then without an RPC instance, the respawn request sends nothing
            // and does not throw.
            ZNetScene.instance = null;
            game._RequestRespawn();
            ZRoutedRpc.instance = null;
            game._RequestRespawn();
            Assert.Empty(m_received);
        }

        [Fact]
        public void ServerAnswersAConnectedPeersConnectionTest()
        {
            StartDedicated(7, new List<string>());
            // This listener replaces StartDedicated's client at id 2 in the routing table, so the
            // server's reply to sender 2 reaches it.
            Listen(new ZRoutedRpc(ClientUid, ServerUid), "EventTestDevFxConnection").InvokeRoutedRPC(ServerUid, "RequestDevFxSync", new ZPackage());
            Assert.Equal(new[] { "EventTestDevFxConnection" }, m_received);
        }

        [Fact]
        public void ServerAnswersTheAdminCheckOfListedPeersOnly()
        {
            StartDedicated(7, new List<string> { "7" });
            ZRoutedRpc peer = Listen(new ZRoutedRpc(ClientUid, ServerUid), "EventAdminDevFxSync");
            // Sender 2 is the peer whose socket holds Steam ID 7, and "7" is listed, so this is
            // answered; once the list holds only "8", the same request gets no reply.
            peer.InvokeRoutedRPC(ServerUid, "RequestAdminDevFxSync", new ZPackage());
            ZNet.instance.m_adminList = new List<string> { "8" };
            peer.InvokeRoutedRPC(ServerUid, "RequestAdminDevFxSync", new ZPackage());
            Assert.Equal(new[] { "EventAdminDevFxSync" }, m_received);
        }

        [Fact]
        public void ServerTurnsAwayASenderThatIsNoConnectedPeer()
        {
            StartDedicated(7, new List<string> { "7" });
            ZRoutedRpc stranger = Listen(new ZRoutedRpc(99, ServerUid), "BadRequestMsg");
            // Id 99 is no entry in ZNet's peers, so both requests get a BadRequestMsg, the admin
            // one even though "7" is listed.
            stranger.InvokeRoutedRPC(ServerUid, "RequestDevFxSync", new ZPackage());
            stranger.InvokeRoutedRPC(ServerUid, "RequestAdminDevFxSync", new ZPackage());
            Assert.Equal(new[] { "Peer doesn't exist", "You aren't an Admin!" }, m_received);
        }

        [Fact]
        public void ClientTakesTheServersReplies()
        {
            StartWorld(false, new ZRoutedRpc(ClientUid, ServerUid));
            ZRoutedRpc server = new ZRoutedRpc(ServerUid, ServerUid);
            // The server is made after the client world, so it owns id 1; its events run the
            // client's handlers.
            server.InvokeRoutedRPC(ClientUid, "EventTestDevFxConnection", new ZPackage());
            Assert.True(DevFX.valid_server);
            Assert.False(DevFX.admin);
            server.InvokeRoutedRPC(ClientUid, "EventAdminDevFxSync", new ZPackage());
            Assert.True(DevFX.admin);
            StartWorld(false, new ZRoutedRpc(ClientUid, ServerUid));
            Assert.False(DevFX.admin);
            Assert.False(DevFX.valid_server);
        }

        [Theory]
        [InlineData("7", true)]
        [InlineData("8", false)]
        public void SpawnSwitchesOnDevEffectsForAnAdminOnly(string listed, bool on)
        {
            List<GameObject> made = Spawn(StartDedicated(7, new List<string> { listed }));
            // Order is Visual, DevEffects, Glow, Hidden. With "7" listed, the admin reply arrives
            // before OnSpawned and DevEffects and Glow come on; with "8" they stay inactive.
            Assert.Equal(new[] { true, on, on, false }, made.Select(obj => obj.activeSelf));
        }

        [Fact]
        public void HostsOwnPlayerIsNoAdminButGetsDevEffects()
        {
            Game game = StartLocal();
            // The local world's one ZRoutedRpc is both server and client, and its id 1 is no peer
            // in the empty peer list, so its admin request is refused.
            Listen(ZRoutedRpc.instance, "BadRequestMsg");
            List<GameObject> made = Spawn(game);
            Assert.Contains("You aren't an Admin!", m_received);
            Assert.False(DevFX.admin);
            Assert.Equal(new[] { true, true, true, false }, made.Select(obj => obj.activeSelf));
        }
    }
}
