/*
 * The example host's world: the loader's part (both plugins created on one object) and the game's
 * (prefabs, items, scene, item database, words, a player and a spawner out of the player's reach).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Builds the world in a set order: the net clock, then every plugin type in two assemblies as
    /// components on the loader, then inactive prefabs, the scene and item database, the player and
    /// the spawner. Plugins wake as they are added, before any prefab, scene or item database
    /// exists.
    /// </summary>
    public class World
    {
        public readonly GameObject m_loader = new GameObject("BepInEx_Manager");
        public readonly List<string> m_plugins = new List<string>();
        public readonly GameObject m_guardStone;
        public readonly ZNetScene m_scene;
        public readonly ObjectDB m_objectDB;
        public readonly Player m_player;
        public readonly CreatureSpawner m_spawner;

        public World()
        {
            // ZNetView.Awake reads ZNet.instance, so this must exist before any networked object
            // wakes.
            new GameObject("ZNet").AddComponent<ZNet>();
            foreach (string assembly in new[] { "phantomviking", "Inspect" })
            {
                foreach (Type type in Assembly.Load(assembly).GetTypes())
                {
                    if (type.GetCustomAttribute<BepInPlugin>() is BepInPlugin plugin)
                    {
                        // The loader is active, so each plugin's Awake runs right here, after its
                        // constructor has read its config file.
                        m_loader.AddComponent(type);
                        m_plugins.Add(plugin.Name);
                    }
                }
            }

            // Prefabs wait under an inactive holder, as assets do, so only their copies wake.
            var prefabs = new GameObject("prefabs");
            // Deactivated before any child gets a behaviour; otherwise ZNetView.Awake would
            // already run on the prefab and give it a ZDO.
            prefabs.SetActive(false);
            m_guardStone = Child(prefabs, "guard_stone");
            Piece guard = m_guardStone.AddComponent<Piece>();
            guard.m_name = "$piece_guardstone";
            guard.m_category = Piece.PieceCategory.Furniture;
            m_guardStone.AddComponent<ZNetView>();
            PrivateArea ward = m_guardStone.AddComponent<PrivateArea>();
            ward.m_model = Child(m_guardStone, "model").AddComponent<Renderer>();
            ward.m_model.sharedMaterial = new Material("_EmissionColor");
            ward.m_enabledEffect = Child(m_guardStone, "effect");
            ward.m_enabledEffect.AddComponent<Light>();
            ward.m_enabledEffect.AddComponent<Renderer>().sharedMaterial = new Material("_EmissionColor");
            ward.m_areaMarker = Child(m_guardStone, "marker");
            m_guardStone.AddComponent<EffectArea>();
            m_guardStone.AddComponent<GuidePoint>().m_text = new Raven.RavenText { m_topic = "Ward", m_text = "Guards your base." };

            var items = new List<GameObject>();
            foreach (string name in new[] { "Stone", "GreydwarfEye", "SurtlingCore", "Resin", "Hammer" })
            {
                GameObject item = Child(prefabs, name);
                // "SurtlingCore" becomes "$item_surtlingcore", which the word table maps back to
                // "SurtlingCore".
                item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                Localization.instance.m_words["$item_" + name.ToLowerInvariant()] = name;
                items.Add(item);
            }
            // Index 4 is "Hammer" by the array above, so reordering that array moves the piece
            // table to another item.
            PieceTable table = items[4].AddComponent<PieceTable>();
            table.m_pieces.Add(m_guardStone);
            // Player.InPlaceMode tests this field, so it is what makes the hammer a build tool.
            items[4].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            Localization.instance.m_words["$KEY_Use"] = "E";
            Localization.instance.m_words["$piece_guardstone"] = "Guard stone";

            // ZNetScene.Awake indexes its prefabs by name hash once, so the guard stone must be
            // added before it wakes or GetPrefab would miss it.
            m_scene = Woken<ZNetScene>(scene => scene.m_prefabs.Add(m_guardStone));
            m_objectDB = Woken<ObjectDB>(db => db.m_items.AddRange(items));
            m_player = new GameObject("Player").AddComponent<Player>();
            m_spawner = new GameObject("Spawner").AddComponent<CreatureSpawner>();
            // While the player stays at the origin, 30 units is beyond the 20 trigger distance, so
            // the spawned count stays 0.
            m_spawner.transform.position = new Vector3(30f, 0f, 0f);
            m_spawner.m_triggerDistance = 20f;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        /// <summary>
        /// The holder starts inactive so AddComponent does not wake the component; setUp fills it,
        /// then SetActive(true) runs its Awake.
        /// </summary>
        private static T Woken<T>(Action<T> setUp) where T : MonoBehaviour
        {
            var holder = new GameObject(typeof(T).Name);
            holder.SetActive(false);
            T component = holder.AddComponent<T>();
            setUp(component);
            holder.SetActive(true);
            return component;
        }
    }
}
