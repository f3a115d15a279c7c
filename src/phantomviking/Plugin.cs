/*
 * Sets up the stone at game start by binding config and then applying the Harmony patches. When
 * ZNetScene wakes, a guard stone prefab is cloned once into a hidden holder, stripped of its ward
 * and effect-area behaviour, retitled and given PhantomVikingMono; on every ZNetScene wake the
 * clone is registered for network spawning. When ObjectDB wakes, the clone gets its name, category
 * and cost and is added to the hammer's build table. The ObjectDB step needs the ZNetScene step to
 * have created the clone first and otherwise does nothing.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace phantomviking
{
    [BepInPlugin("com.zenrovel.phantomviking", "Phantom Viking's Presence", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Single shared clone, created once and reused on later scene wakes.
        /// </summary>
        public static GameObject piecePrefab = null;

        private void Awake()
        {
            // Config binds before patching so every entry exists when a patched method first reads
            // it.
            ConfigData.Initialize(Config);
            var harmony = new Harmony("com.yourname.phantomviking");
            harmony.PatchAll();
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static class ZNetSceneAwakePatch
    {
        public static void Postfix(ZNetScene __instance)
        {
            if (Plugin.piecePrefab == null)
            {
                GameObject guardStonePrefab = __instance.GetPrefab("guard_stone");
                if (guardStonePrefab == null) return;

                // The holder is inactive, so the clone under it never runs its own Awake or
                // Update, and it survives scene loads.
                GameObject customPrefabHolder = new GameObject("PhantomVikingRoot");
                customPrefabHolder.SetActive(false);
                Object.DontDestroyOnLoad(customPrefabHolder);

                Plugin.piecePrefab = Object.Instantiate(guardStonePrefab, customPrefabHolder.transform);
                Plugin.piecePrefab.name = "PhantomViking_stone";

                PrivateArea oldPrivateArea = Plugin.piecePrefab.GetComponentInChildren<PrivateArea>(true);
                if (oldPrivateArea != null)
                {
                    // Children are renamed before the ward component goes, since PhantomVikingMono
                    // finds them by these names.
                    if (oldPrivateArea.m_enabledEffect != null) oldPrivateArea.m_enabledEffect.name = "PhantomViking_EnabledEffect";
                    if (oldPrivateArea.m_model != null) oldPrivateArea.m_model.name = "PhantomViking_Model";
                    if (oldPrivateArea.m_areaMarker != null) oldPrivateArea.m_areaMarker.name = "PhantomViking_AreaMarker";

                    // DestroyImmediate removes the component at once rather than at frame end,
                    // before the clone is used.
                    Object.DestroyImmediate(oldPrivateArea);
                }

                EffectArea oldEffectArea = Plugin.piecePrefab.GetComponentInChildren<EffectArea>(true);
                if (oldEffectArea != null) Object.DestroyImmediate(oldEffectArea);

                GuidePoint guidePoint = Plugin.piecePrefab.GetComponentInChildren<GuidePoint>(true);
                if (guidePoint != null)
                {
                    // The guide text is edited on a local copy and then assigned back to the guide
                    // point.
                    Raven.RavenText text = guidePoint.m_text;
                    text.m_topic = "Phantom Viking's Presence";
                    text.m_text = "This mystical stone tricks enemies into thinking you are nearby. But remember: Spawners only work when the area is loaded!\n\nBe sure to place a Chunk Loader nearby so the spawner doesn't fall asleep while you are away.";
                    guidePoint.m_text = text;
                }

                Plugin.piecePrefab.AddComponent<PhantomVikingMono>();
            }

            // Runs on every ZNetScene wake, so each new scene instance gets the clone; the
            // Contains check prevents duplicates.
            if (__instance.m_prefabs != null && !__instance.m_prefabs.Contains(Plugin.piecePrefab))
            {
                __instance.m_prefabs.Add(Plugin.piecePrefab);

                // Cache the new prefab under its hashed name so spawning works
                var namedPrefabsField = __instance.GetType().GetField("m_namedPrefabs", BindingFlags.NonPublic | BindingFlags.Instance);
                if (namedPrefabsField != null)
                {
                    var namedPrefabs = namedPrefabsField.GetValue(__instance) as Dictionary<int, GameObject>;
                    if (namedPrefabs != null)
                    {
                        // The lookup key is the stable hash of the name PhantomViking_stone; an
                        // existing key is left alone.
                        int hash = Plugin.piecePrefab.name.GetStableHashCode();
                        if (!namedPrefabs.ContainsKey(hash))
                        {
                            namedPrefabs.Add(hash, Plugin.piecePrefab);
                        }
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    public static class ObjectDBAwakePatch
    {
        public static void Postfix(ObjectDB __instance)
        {
            if (Plugin.piecePrefab == null) return;

            // Costs are set here, not only on config change, because ObjectDB items must exist
            // before requirements can be built.
            Piece piece = Plugin.piecePrefab.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = "Phantom Viking's Presence";
                piece.m_description = "Simulates a player's presence in a small radius to keep spawners active. Needs fuel.";
                piece.m_category = Piece.PieceCategory.Misc;

                if (ConfigData.RequireCosts.Value)
                {
                    ItemDrop stone = __instance.GetItemPrefab("Stone")?.GetComponent<ItemDrop>();
                    ItemDrop eye = __instance.GetItemPrefab("GreydwarfEye")?.GetComponent<ItemDrop>();
                    ItemDrop core = __instance.GetItemPrefab("SurtlingCore")?.GetComponent<ItemDrop>();

                    // If any of the three items is missing, the requirement list keeps whatever
                    // the cloned piece had.
                    if (stone != null && eye != null && core != null)
                    {
                        piece.m_resources = new Piece.Requirement[]
                        {
                            new Piece.Requirement { m_resItem = stone, m_amount = 20, m_recover = true },
                            new Piece.Requirement { m_resItem = eye, m_amount = 10, m_recover = true },
                            new Piece.Requirement { m_resItem = core, m_amount = 5, m_recover = true }
                        };
                    }
                }
                else
                {
                    piece.m_resources = new Piece.Requirement[0];
                }
            }

            GameObject hammerPrefab = __instance.GetItemPrefab("Hammer");
            if (hammerPrefab != null)
            {
                // Adding the clone to the hammer's table makes the stone placeable; Contains
                // guards against repeated ObjectDB wakes.
                PieceTable table = hammerPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
                if (table != null && !table.m_pieces.Contains(Plugin.piecePrefab))
                {
                    table.m_pieces.Add(Plugin.piecePrefab);
                }
            }
        }
    }
}
