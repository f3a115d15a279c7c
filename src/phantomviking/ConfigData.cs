/*
 * Binds the stone's settings to the BepInEx config file and keeps the build cost of the cloned
 * piece in step with them. Initialize must run before any patch or component reads an entry, since
 * the static fields stay null until then. Any changed setting rebuilds the piece's requirement
 * list from ObjectDB item prefabs.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace phantomviking
{
    public static class ConfigData
    {
        public static ConfigEntry<float> LureRadius;
        public static ConfigEntry<bool> RequireCosts;
        public static ConfigEntry<bool> RequireFuel;
        public static ConfigEntry<string> FuelItemPrefab;
        public static ConfigEntry<float> FuelConsumePerMinute;
        public static ConfigEntry<float> MaxFuel;

        /// <summary>
        /// Each Bind returns the value already stored in the file if there is one, else the default
        /// given here.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            LureRadius = config.Bind("General", "LureRadius", 5.0f, "The radius in meters where the stone simulates player presence.");
            RequireCosts = config.Bind("General", "RequireCosts", true, "If false, the stone costs nothing to build (good for testing).");
            RequireFuel = config.Bind("Fuel", "RequireFuel", true, "If false, the stone works infinitely without fuel.");
            FuelItemPrefab = config.Bind("Fuel", "FuelItemPrefab", "Resin", "The prefab name of the item used as fuel.");
            FuelConsumePerMinute = config.Bind("Fuel", "FuelConsumePerMinute", 0.0166f, "How much fuel is consumed per minute (0.0166 = 1 per hour).");
            MaxFuel = config.Bind("Fuel", "MaxFuel", 100f, "Maximum amount of fuel the stone can hold.");

            // Fires for every setting, not only RequireCosts, so cost rebuilding runs on any
            // change.
            config.SettingChanged += (sender, args) =>
            {
                UpdatePieceCosts();
            };
        }

        /// <summary>
        /// Does nothing until both the cloned prefab and ObjectDB exist; if cost is required but
        /// any of the three items is missing, the previous requirement list is kept as it was.
        /// </summary>
        private static void UpdatePieceCosts()
        {
            if (Plugin.piecePrefab == null) return;
            Piece piece = Plugin.piecePrefab.GetComponent<Piece>();
            if (piece == null || ObjectDB.instance == null) return;

            if (RequireCosts.Value)
            {
                ItemDrop stone = ObjectDB.instance.GetItemPrefab("Stone")?.GetComponent<ItemDrop>();
                ItemDrop eye = ObjectDB.instance.GetItemPrefab("GreydwarfEye")?.GetComponent<ItemDrop>();
                ItemDrop core = ObjectDB.instance.GetItemPrefab("SurtlingCore")?.GetComponent<ItemDrop>();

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
                // Free build: the requirement list is emptied rather than left as it was.
                piece.m_resources = new Piece.Requirement[0];
            }
        }
    }
}
