/*
 * Loads as a BepInEx plugin that applies every Harmony patch in its assembly on load and removes
 * them on destroy. It also holds the two static flags that the client handshake sets. When the
 * player spawns, it walks the local player's transform hierarchy and turns on every descendant
 * named DevEffects. It does so if the server confirmed admin rights or if the game is hosted
 * locally without a dedicated server.
 */
using BepInEx.Configuration;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using BepInEx.Logging;
using System.Reflection;

namespace Devfx
{
    [BepInPlugin("DevFX", "DevFX", "0.0.3")]
    public class DevFX : BaseUnityPlugin
    {
        public const string PluginId = "DevFX";


        /// <summary>
        /// Set by the server's admin reply; cleared when a world starts.
        /// </summary>
        public static bool admin = false;
        /// <summary>
        /// Set when the server answers the connection check, and cleared at Game.Start like admin.
        /// </summary>
        public static bool valid_server = false;


        private Harmony _harmony;

        private void Awake()
        {
            _harmony = new Harmony(PluginId);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        private void OnDestroy()
        {
            // Removes only the patches registered under this plugin's id.
            _harmony.UnpatchAll(PluginId);
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        public static class PatchDevFX
        {
            public static void Prefix()
            {
                if (admin)
                {
                    iterateChildren(Player.m_localPlayer.GetVisual().transform.root);
                    UnityEngine.Debug.Log("Let there be light...");
                }
                // Client registers no reply handlers on a server instance, so a local host never
                // gets admin set; hosting alone is enough here.
                if (!ZNet.instance.IsDedicated() && ZNet.instance.IsServer())
                {
                    UnityEngine.Debug.Log("Local Play detected");
                    iterateChildren(Player.m_localPlayer.GetVisual().transform.root);
                    return;
                }
            }

            /// <summary>
            /// Depth-first: each child's subtree is searched before the child itself is tested, so
            /// DevEffects objects are found at any depth, but the starting transform's own name is
            /// never checked. Example: root → Body → DevEffects activates DevEffects while the loop
            /// runs over Body's children.
            /// </summary>
            public static void iterateChildren(Transform trans)
            {
                if (trans.childCount == 0)
                {
                    return;
                }
                foreach (Transform child in trans)
                {
                    iterateChildren(child);

                    if (child.name == "DevEffects")
                    {
                        child.gameObject.SetActiveRecursively(true);
                    }
                }
            }

        }
    }

}
