/*
 * Stand-in for the game's players and what they meet: interaction, the message hud, localized
 * words, child lookup, and a creature spawner that spawns only while a player is in range.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public interface Hoverable
{
    string GetHoverText();
}

public static class Utils
{
    public static Transform FindChild(Transform aParent, string aName)
    {
        foreach (Transform child in aParent)
        {
            Transform found = child.name == aName ? child : FindChild(child, aName);
            if (found != null) return found;
        }
        return null;
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }

    /// <summary>
    /// Stand-in for the screen: the text last shown, until the host or a test takes it.
    /// </summary>
    public static string m_shown;
}

public class Localization
{
    public static readonly Localization instance = new Localization();
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>
    /// Replaces each known $token; unknown ones stay as they are.
    /// </summary>
    public string Localize(string text) => Regex.Replace(text, @"\$\w+", token => m_words.GetValueOrDefault(token.Value, token.Value));
}

public class Humanoid : MonoBehaviour
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.m_shown = msg;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    private ItemDrop.ItemData m_rightItem;

    private void Awake()
    {
        m_localPlayer = this;
        s_players.Add(this);
    }

    public static bool IsPlayerInRange(Vector3 point, float range)
    {
        foreach (Player player in s_players)
        {
            if (Vector3.Distance(player.transform.position, point) < range) return true;
        }
        return false;
    }

    /// <summary>
    /// Equips the item, or puts it away when it is already in hand.
    /// </summary>
    public void ToggleEquipped(ItemDrop.ItemData item) => m_rightItem = m_rightItem == item ? null : item;

    public bool InPlaceMode() => m_rightItem?.m_shared.m_buildPieces != null;

    /// <summary>
    /// Takes the piece's cost and spawns its prefab through the scene; null when it can't.
    /// </summary>
    public GameObject PlacePiece(int index, Vector3 point)
    {
        if (!InPlaceMode()) return null;
        Piece piece = m_rightItem.m_shared.m_buildPieces.m_pieces[index].GetComponent<Piece>();
        if (piece.m_resources.Any(requirement => GetInventory().CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.m_amount))
        {
            Message(MessageHud.MessageType.Center, "Missing requirements");
            return null;
        }
        foreach (Piece.Requirement requirement in piece.m_resources) GetInventory().RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
        GameObject placed = Object.Instantiate(ZNetScene.instance.GetPrefab(piece.name));
        placed.transform.position = point;
        return placed;
    }
}

public class CreatureSpawner : MonoBehaviour
{
    public float m_triggerDistance = 60f;
    public int m_spawned;

    private void Awake() => InvokeRepeating(nameof(UpdateSpawner), 2f, 2f);

    private void UpdateSpawner()
    {
        if (Player.IsPlayerInRange(transform.position, m_triggerDistance)) m_spawned++;
    }
}
