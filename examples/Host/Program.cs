/*
 * Example host: builds the world, then answers a player's commands from standard input, one a
 * line, printing any message the game showed, and runs the loop one step after each.
 */
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using Host;
using UnityEngine;

// Runs a command loop over a World: the first word of each input line picks an action and the rest
// are its arguments. The hammer's piece table drives listing and building, and the piece last
// built is kept in stone, which use, hover, marker and remove act on. An exception from any
// command is caught, so the loop goes on.
var world = new World();
Console.WriteLine("Loaded plugins: " + string.Join(", ", world.m_plugins));
Player player = world.m_player;
// ToggleEquipped compares this very ItemData instance, so the hammer is taken once here and
// reused.
ItemDrop.ItemData hammer = world.m_objectDB.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData;
var pieces = hammer.m_shared.m_buildPieces.m_pieces;
GameObject stone = null;
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Empty entries are dropped so extra spaces don't shift argument positions; a blank line
    // yields null and the help text.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Invariant culture reads "1.5" alike under any locale; a missing or malformed argument
    // throws.
    float Number(int index) => float.Parse(words[index], CultureInfo.InvariantCulture);
    try
    {
        switch (words.FirstOrDefault())
        {
            case "give":
                // Counts are kept under the item's shared name: "give Stone 5" adds 5 to
                // "$item_stone" and prints "Stone: 5".
                string item = world.m_objectDB.GetItemPrefab(words[1]).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
                player.GetInventory().AddItem(item, (int)Number(2));
                Console.WriteLine($"{words[1]}: {player.GetInventory().CountItems(item)}");
                break;
            case "hammer":
                player.ToggleEquipped(hammer);
                Console.WriteLine(player.InPlaceMode() ? "Hammer equipped: place mode" : "Hammer put away");
                break;
            case "pieces":
                for (int i = 0; i < pieces.Count; i++) Console.WriteLine($"{i + 1}. {Describe(pieces[i].GetComponent<Piece>())}");
                break;
            case "build":
                // Pieces count from 1, as "pieces" lists them, so "build 1 3 4" places index 0 at
                // (3, 0, 4).
                GameObject placed = player.PlacePiece((int)Number(1) - 1, new Vector3(Number(2), 0f, Number(3)));
                stone = placed ?? stone;
                Console.WriteLine(placed == null ? "Not built" : "Built " + Describe(placed.GetComponent<Piece>()));
                break;
            case "use":
                Console.WriteLine(stone.GetComponent<Interactable>().Interact(player, words.Contains("hold"), words.Contains("alt")) ? "Used" : "Nothing happened");
                break;
            case "hover":
                Console.WriteLine(stone.GetComponent<Hoverable>().GetHoverText());
                break;
            case "wait":
                // Advance rounds to whole 0.02 s steps, so "wait 2" runs 100 steps, firing
                // repeating calls due in them.
                Time.Advance(Number(1));
                Console.WriteLine($"Waited {words[1]} s");
                break;
            case "spawner":
                Console.WriteLine($"The spawner has spawned {world.m_spawner.m_spawned} creatures");
                break;
            case "marker":
                Console.WriteLine(Utils.FindChild(stone.transform, "PhantomViking_AreaMarker").gameObject.activeSelf ? "Marker shown" : "Marker hidden");
                break;
            case "remove":
                // Clearing stone makes later use, hover and marker throw and be caught instead of
                // reaching the removed object.
                UnityEngine.Object.DestroyImmediate(stone);
                stone = null;
                Console.WriteLine("Removed");
                break;
            case "reload":
                foreach (BaseUnityPlugin plugin in world.m_loader.GetComponentsInChildren<BaseUnityPlugin>(true)) plugin.Config.Reload();
                Console.WriteLine("Config reloaded");
                break;
            default:
                Console.WriteLine("Commands: give ITEM N, hammer, pieces, build N X Z, use [hold|alt], hover, wait SECONDS, spawner, marker, remove, reload, quit");
                break;
        }
    }
    catch (Exception e)
    {
        // Awake and repeating calls run through reflection, so their errors arrive wrapped;
        // GetBaseException shows the inner message.
        Console.WriteLine($"Could not do that ({e.GetBaseException().Message})");
    }
    if (MessageHud.m_shown != null) Console.WriteLine("Message: " + MessageHud.m_shown);
    MessageHud.m_shown = null;
    Time.Advance(0.02f);
}

// Names go through the word table, so a requirement of 5 "$item_stone" reads "5 Stone"; no
// requirements leave the line ending at "cost: ".
string Describe(Piece piece) => $"{Localization.instance.Localize(piece.m_name)}, {piece.m_category}, cost: " + string.Join(", ", piece.m_resources.Select(r => $"{r.m_amount} {Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name)}"));
