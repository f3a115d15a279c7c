/*
 * One test a job through the host's World, then the rules the jobs rest on. The plugin loads once;
 * each test builds its stones at their own spot and puts back any setting it changes.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Host;
using phantomviking;
using UnityEngine;
using Xunit;

/// <summary>
/// Static fields initialise in the order written, so World must be built before Player, Bag and
/// Hammer read from it. Every test shares that one player and bag.
/// </summary>
public class StoneTests
{
    /// <summary>
    /// The path is relative, so it resolves inside the temporary working directory that Start
    /// switches to.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/com.zenrovel.phantomviking.cfg";
    /// <summary>
    /// The stub's PropertyToID hashes the name. Ids are therefore only comparable within one run of
    /// the process, which is all these checks need.
    /// </summary>
    private static readonly int Emission = Shader.PropertyToID("_EmissionColor");
    private static readonly World World = Start();
    private static readonly Player Player = World.m_player;
    private static readonly Inventory Bag = Player.GetInventory();
    private static readonly ItemDrop.ItemData Hammer = World.m_objectDB.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData;
    /// <summary>
    /// Build adds 20 of each of these before placing, so the bag never runs short of the cost.
    /// </summary>
    private static readonly string[] Costs = { "$item_stone", "$item_greydwarfeye", "$item_surtlingcore" };

    /// <summary>
    /// The config file already holds MaxFuel = 3 when the plugin loads.
    /// </summary>
    private static World Start()
    {
        // Every later relative file access in the process, including the plugin's own config
        // writes, lands in this fresh folder.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Directory.CreateDirectory("BepInEx/config");
        // The file must exist before the World loads the plugin. That way the load test can tell a
        // stored MaxFuel of 3 from a freshly written default.
        File.WriteAllText(ConfigPath, "[Fuel]\nMaxFuel = 3\n");
        return new World();
    }

    /// <summary>
    /// The stone is chosen by its index in the hammer's piece list. The x coordinate keeps each
    /// test's stone far from the others.
    /// </summary>
    private static PhantomVikingMono Build(float x)
    {
        foreach (string item in Costs) Bag.AddItem(item, 20);
        // The equip and unequip calls come in a pair, so the hammer is left unequipped.
        // Marker_ShownOnlyInPlaceMode relies on the next toggle equipping it.
        Player.ToggleEquipped(Hammer);
        GameObject stone = Player.PlacePiece(Hammer.m_shared.m_buildPieces.m_pieces.IndexOf(Plugin.piecePrefab), new Vector3(x, 0f, 0f));
        Player.ToggleEquipped(Hammer);
        return stone.GetComponent<PhantomVikingMono>();
    }

    /// <summary>
    /// A plain use: not held and without the alternate key.
    /// </summary>
    private static bool Use(PhantomVikingMono stone) => stone.Interact(Player, false, false);
    private static ZDO Zdo(PhantomVikingMono stone) => stone.GetComponent<ZNetView>().GetZDO();
    private static Transform Child(PhantomVikingMono stone, string name) => Utils.FindChild(stone.transform, name);

    /// <summary>
    /// The first use spends the resin as fuel and the second, with no resin left, switches the
    /// stone on. This only works if the bag holds no resin beforehand; otherwise the second use
    /// would add fuel instead.
    /// </summary>
    private static PhantomVikingMono FuelledAndOn(PhantomVikingMono stone)
    {
        Bag.AddItem("$item_resin", 1);
        Use(stone);
        Use(stone);
        return stone;
    }

    [Fact]
    public void Load_WritesTheSixSettingsAndReadsTheStoredOne()
    {
        string file = File.ReadAllText(ConfigPath);
        // The defaults are written alongside the stored MaxFuel line.
        Assert.All(new[] { "LureRadius = 5", "RequireCosts = True", "RequireFuel = True", "FuelItemPrefab = Resin", "FuelConsumePerMinute = 0.0166", "MaxFuel = 3" }, line => Assert.Contains(line, file));
        Assert.Equal(3f, ConfigData.MaxFuel.Value);
        Assert.Equal(new[] { "Phantom Viking's Presence", "Inspect" }, World.m_plugins);
        Assert.True(Harmony.HasAnyPatches("com.yourname.phantomviking"));
    }

    [Fact]
    public void StonePrefab_IsAStrippedRetitledCloneFoundByName()
    {
        GameObject prefab = World.m_scene.GetPrefab("PhantomViking_stone");
        Assert.Same(Plugin.piecePrefab, prefab);
        Assert.False(prefab.activeInHierarchy);
        Assert.Null(prefab.GetComponent<PrivateArea>());
        Assert.Null(prefab.GetComponent<EffectArea>());
        Assert.NotNull(prefab.GetComponent<PhantomVikingMono>());
        Assert.Equal("Phantom Viking's Presence", prefab.GetComponent<GuidePoint>().m_text.m_topic);
        Assert.All(new[] { "PhantomViking_EnabledEffect", "PhantomViking_Model", "PhantomViking_AreaMarker" }, name => Assert.NotNull(Utils.FindChild(prefab.transform, name)));
    }

    [Fact]
    public void StonePrefab_LaterScenesGetTheOneCloneOnceAndTheGuardStoneIsKept()
    {
        // The scene is saved here and restored below, so later tests keep using the World's scene
        // whatever the new scenes set.
        ZNetScene first = ZNetScene.instance;
        foreach (bool carried in new[] { false, true })
        {
            var holder = new GameObject("scene");
            // The holder starts inactive so the new scene's prefab list is filled before the scene
            // component wakes on activation.
            holder.SetActive(false);
            ZNetScene scene = holder.AddComponent<ZNetScene>();
            scene.m_prefabs.Add(World.m_guardStone);
            // In the carried case the clone is already listed. Assert.Single then proves it is not
            // added a second time.
            if (carried) scene.m_prefabs.Add(Plugin.piecePrefab);
            holder.SetActive(true);
            Assert.Single(scene.m_prefabs, prefab => prefab == Plugin.piecePrefab);
            Assert.Same(Plugin.piecePrefab, scene.GetPrefab("PhantomViking_stone"));
        }
        ZNetScene.instance = first;
        PrivateArea ward = World.m_guardStone.GetComponent<PrivateArea>();
        // The guard stone's children keep their own names, so cloning renamed only the copy's
        // children.
        Assert.Equal(new[] { "model", "effect", "marker" }, new[] { ward.m_model.name, ward.m_enabledEffect.name, ward.m_areaMarker.name });
    }

    [Fact]
    public void BuildPiece_JoinsTheHammerOnceAndCostsWhatIsPaid()
    {
        Piece piece = Plugin.piecePrefab.GetComponent<Piece>();
        Assert.Equal("Phantom Viking's Presence", piece.m_name);
        Assert.Equal(Piece.PieceCategory.Misc, piece.m_category);
        Assert.StartsWith("Simulates", piece.m_description);
        Assert.Single(Hammer.m_shared.m_buildPieces.m_pieces, prefab => prefab == Plugin.piecePrefab);
        // Build adds 20 of each cost item, so the net changes 0, 10 and 15 mean the piece took 20
        // stone, 10 eyes and 5 cores.
        int[] before = Costs.Select(Bag.CountItems).ToArray();
        Build(-40f);
        Assert.Equal(new[] { 0, 10, 15 }, Costs.Select((item, i) => Bag.CountItems(item) - before[i]));
    }

    [Fact]
    public void SettingsChange_RebuildsTheCostUnlessAnItemIsMissing()
    {
        Piece piece = Plugin.piecePrefab.GetComponent<Piece>();
        ConfigFile config = World.m_loader.GetComponent<Plugin>().Config;
        string original = File.ReadAllText(ConfigPath);
        GameObject stoneItem = World.m_objectDB.GetItemPrefab("Stone");
        try
        {
            // The value in the file is changed and reloaded so the change reaches the plugin
            // through the config file.
            File.WriteAllText(ConfigPath, original.Replace("RequireCosts = True", "RequireCosts = false"));
            config.Reload();
            Assert.Empty(piece.m_resources);
            // With Stone gone from the item database, turning costs back on leaves the cost list
            // empty instead of partly filled.
            World.m_objectDB.m_items.Remove(stoneItem);
            ConfigData.RequireCosts.Value = true;
            Assert.Empty(piece.m_resources);
            World.m_objectDB.m_items.Add(stoneItem);
            // Changing an unrelated setting rebuilds the cost again, and with every item present
            // it has three entries.
            ConfigData.LureRadius.Value = 6f;
            Assert.Equal(3, piece.m_resources.Length);
        }
        finally
        {
            // The finally block puts the file back and reloads it, so later tests see the original
            // settings even if an assertion fails.
            File.WriteAllText(ConfigPath, original);
            config.Reload();
        }
    }

    [Fact]
    public void PlacedStone_RegistersAndShowsItsState()
    {
        PhantomVikingMono stone = Build(-60f);
        GameObject effect = Child(stone, "PhantomViking_EnabledEffect").gameObject;
        // material is this renderer's own copy of the shared material, so the colour read belongs
        // to this stone alone.
        Material model = Child(stone, "PhantomViking_Model").GetComponent<Renderer>().material;
        Assert.Contains(stone, PhantomVikingMono.Instances);
        Assert.Equal(Color.cyan, effect.GetComponent<Light>().color);
        // The factor scales alpha too, giving (0, 1.5, 1.5, 1.5).
        Assert.Equal(Color.cyan * 1.5f, effect.GetComponent<Renderer>().material.GetColor(Emission));
        Assert.False(effect.activeSelf);
        Assert.Equal(Color.black, model.GetColor(Emission));
        FuelledAndOn(stone);
        Assert.True(effect.activeSelf);
        Assert.Equal(Color.white, model.GetColor(Emission));
        // Destroying the stone must drop it from the registry, or lure checks would still see it.
        UnityEngine.Object.DestroyImmediate(stone.gameObject);
        Assert.DoesNotContain(stone, PhantomVikingMono.Instances);
    }

    [Fact]
    public void Interact_TakesOneFuelItemElseToggles()
    {
        PhantomVikingMono stone = Build(-100f);
        Bag.AddItem("$item_resin", 1);
        Assert.True(Use(stone));
        Assert.Equal(0, Bag.CountItems("$item_resin"));
        // One Resin adds exactly one unit of fuel.
        Assert.Equal(1f, Zdo(stone).GetFloat("fuel", 0f));
        Assert.Equal("Added 1 Resin", MessageHud.m_shown);
        Assert.True(Use(stone));
        Assert.True(stone.IsActive());
    }

    [Fact]
    public void Interact_FullHoldAltUnknownFuelAndFuelOff()
    {
        PhantomVikingMono stone = Build(-120f);
        Bag.AddItem("$item_resin", 1);
        // A held use returns false and changes nothing.
        Assert.False(stone.Interact(Player, true, false));
        // The alternate use toggles the stone even while Resin is in the bag.
        Assert.True(stone.Interact(Player, false, true) && Zdo(stone).GetBool("enabled", false));
        // A fuel of 3 equals the MaxFuel read from the file, so the next use is refused and the
        // Resin stays in the bag.
        Zdo(stone).Set("fuel", 3f);
        Assert.False(Use(stone));
        Assert.Equal("Lure Stone is full", MessageHud.m_shown);
        Assert.Equal(1, Bag.CountItems("$item_resin"));
        // With no item of that name, the use falls through to toggling, turning the enabled stone
        // off.
        ConfigData.FuelItemPrefab.Value = "Nothing";
        Use(stone);
        ConfigData.FuelItemPrefab.Value = "Resin";
        Assert.False(Zdo(stone).GetBool("enabled", false));
        Zdo(stone).Set("fuel", 0f);
        ConfigData.RequireFuel.Value = false;
        Use(stone);
        // Results are kept in locals and the setting is restored before asserting, so a failure
        // cannot leave RequireFuel off.
        bool active = stone.IsActive();
        string hover = stone.GetHoverText();
        ConfigData.RequireFuel.Value = true;
        // The unused Resin is removed so later FuelledAndOn calls start with an empty bag.
        Bag.RemoveItem("$item_resin", 1);
        Assert.True(active);
        Assert.Equal("Phantom Viking's Presence (Active)\n[<color=yellow><b>E</b></color>] Deactivate", hover);
    }

    [Fact]
    public void FuelDrain_OneFuelLastsAboutAnHour()
    {
        PhantomVikingMono stone = FuelledAndOn(Build(-140f));
        // An hour with the stone off must not drain fuel. At 0.0166 per minute one unit lasts
        // about 60.2 minutes, so the stone is still on at 59 minutes and out by 61.
        Use(stone);
        Time.Advance(60 * 60f);
        Use(stone);
        Time.Advance(59 * 60f);
        Assert.True(stone.IsActive());
        Time.Advance(2 * 60f);
        Assert.False(stone.IsActive());
    }

    [Fact]
    public void FuelDrain_OnlyTheOwnerDrainsAndAnEmptyStoneNeedsFuel()
    {
        PhantomVikingMono stone = FuelledAndOn(Build(-160f));
        // With the record owned by another id, a minute passes and the fuel stays at 1.
        Zdo(stone).m_owner = 42;
        Time.Advance(60f);
        Assert.Equal(1f, Zdo(stone).GetFloat("fuel", 0f));
        // An enabled stone with no fuel is inactive but still reports itself as switched on and
        // needing fuel.
        Zdo(stone).Set("fuel", 0f);
        Assert.False(stone.IsActive());
        Assert.StartsWith("Phantom Viking's Presence: Active (Needs Fuel)", stone.GetHoverText());
    }

    [Fact]
    public void Lure_KeepsAnOutOfReachSpawnerSpawningWhileOn()
    {
        // This spawner is out of the player's own reach, so any spawns come from the stone's lure.
        // Spawning stops once the stone is turned off.
        PhantomVikingMono stone = FuelledAndOn(Build(28f));
        int before = World.m_spawner.m_spawned;
        Time.Advance(10f);
        Assert.Equal(before + 5, World.m_spawner.m_spawned);
        Use(stone);
        Time.Advance(10f);
        Assert.Equal(before + 5, World.m_spawner.m_spawned);
    }

    [Fact]
    public void Lure_OnlyAnActiveStoneWithinTheRadiusCounts()
    {
        PhantomVikingMono stone = FuelledAndOn(Build(-200f));
        // The player range passed in is only 1, so a true result comes from the stone's radius of
        // 5: 4.9 away is inside, 5.1 away is outside.
        Assert.True(Player.IsPlayerInRange(new Vector3(-204.9f, 0f, 0f), 1f));
        Assert.False(Player.IsPlayerInRange(new Vector3(-205.1f, 0f, 0f), 1f));
        Use(stone);
        Assert.False(Player.IsPlayerInRange(new Vector3(-200f, 0f, 0f), 1f));
        Use(stone);
        UnityEngine.Object.DestroyImmediate(stone.gameObject);
        // The stone is turned back on before it is destroyed, so this false comes from its
        // removal, not from being off.
        Assert.False(Player.IsPlayerInRange(new Vector3(-200f, 0f, 0f), 1f));
    }

    [Fact]
    public void Hover_ShowsStatusFuelUseKeyAndFuelName()
    {
        PhantomVikingMono stone = FuelledAndOn(Build(-180f));
        // After a minute the fuel is 1 - 0.0166 = 0.9834, which RoundToInt shows as 1 out of
        // MaxFuel 3.
        Time.Advance(60f);
        Assert.Equal("Phantom Viking's Presence: Active\nFuel: 1/3\n[<color=yellow><b>E</b></color>] Add Resin or Deactivate", stone.GetHoverText());
    }

    [Fact]
    public void Marker_ShownOnlyInPlaceMode()
    {
        GameObject marker = Child(Build(-220f), "PhantomViking_AreaMarker").gameObject;
        Player.ToggleEquipped(Hammer);
        // The short time step lets the stone's update run and react to the hammer being equipped.
        Time.Advance(0.02f);
        Assert.True(marker.activeSelf);
        Player.ToggleEquipped(Hammer);
        Time.Advance(0.02f);
        Assert.False(marker.activeSelf);
    }
}
