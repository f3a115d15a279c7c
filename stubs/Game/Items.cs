/*
 * Stand-in for the game's item database, items, build pieces with their costs, and inventories.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Items and build pieces are plain fields here; the item database finds a prefab by a linear
/// search on its name, and the inventory keeps only a count per item name.
/// </summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public PieceTable m_buildPieces;
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];

    public enum PieceCategory
    {
        Misc,
        Furniture
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Inventory
{
    private readonly Dictionary<string, int> m_items = new Dictionary<string, int>();

    public void AddItem(string name, int amount) => m_items[name] = CountItems(name) + amount;
    public int CountItems(string name) => m_items.GetValueOrDefault(name);
    public void RemoveItem(string name, int amount) => m_items[name] = Math.Max(0, CountItems(name) - amount);
}
