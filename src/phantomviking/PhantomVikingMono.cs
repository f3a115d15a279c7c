/*
 * Runs on each placed stone: keeps its on/off flag, fuel and last-drain time in the networked ZDO,
 * drains fuel on the owner every 2 s while on, and shows the active state through glow, lights and
 * an area marker. Players interact to add one fuel or to toggle, and each request goes through an
 * RPC that only the ZDO owner applies. The range patch scans the static Instances list, so a stone
 * counts only between Awake and OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace phantomviking
{
    public class PhantomVikingMono : MonoBehaviour, Interactable, Hoverable
    {
        /// <summary>
        /// Shared by every stone in the process; only stones that have a ZDO are ever added.
        /// </summary>
        public static readonly List<PhantomVikingMono> Instances = new List<PhantomVikingMono>();
        private static readonly int EmissionColorProperty = Shader.PropertyToID("_EmissionColor");

        private ZNetView _nview;
        private GameObject _enabledEffect;
        private Renderer _modelRenderer;
        private GameObject _areaMarker;

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            // Without a ZDO there is no state to read, so the stone is left unregistered, with no
            // drain or visuals.
            if (_nview == null || _nview.GetZDO() == null) return;

            Instances.Add(this);
            _nview.Register("RPC_AddFuel", RPC_AddFuel);
            _nview.Register("RPC_ToggleActive", RPC_ToggleActive);

            InvokeRepeating(nameof(UpdateFuel), 2f, 2f);

            // Children are looked up by the names they were given when the prefab was cloned; any
            // that are missing stay null and their visual step is skipped.
            _enabledEffect = Utils.FindChild(transform, "PhantomViking_EnabledEffect")?.gameObject;
            _modelRenderer = Utils.FindChild(transform, "PhantomViking_Model")?.GetComponent<Renderer>();
            _areaMarker = Utils.FindChild(transform, "PhantomViking_AreaMarker")?.gameObject;

            if (_enabledEffect != null)
            {
                // Recolours the effect's renderers and lights once, inactive children included, so
                // the effect glows cyan whenever it is switched on.
                var renderers = _enabledEffect.GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                {
                    if (r.material.HasProperty(EmissionColorProperty))
                    {
                        r.material.SetColor(EmissionColorProperty, Color.cyan * 1.5f);
                    }
                }

                var lights = _enabledEffect.GetComponentsInChildren<Light>(true);
                foreach (var l in lights)
                {
                    l.color = Color.cyan;
                }
            }

            UpdateVisuals();
        }

        private void OnDestroy() => Instances.Remove(this);

        private void UpdateFuel()
        {
            // Every peer refreshes its visuals, as only the owner applies the RPCs and the drain.
            UpdateVisuals();
            // Only the owner writes fuel, so peers never drain the same stone twice.
            if (!_nview.IsOwner() || !ConfigData.RequireFuel.Value) return;

            float fuel = _nview.GetZDO().GetFloat("fuel", 0f);
            if (fuel <= 0f) return;

            float consumePerSecond = ConfigData.FuelConsumePerMinute.Value / 60f;
            // A missing stamp defaults to now, which gives a zero first drain; a clock that went
            // backwards is clamped to zero.
            long lastTimeTicks = _nview.GetZDO().GetLong("lastTime", ZNet.instance.GetTime().Ticks);
            double secondsDiff = (ZNet.instance.GetTime() - new System.DateTime(lastTimeTicks)).TotalSeconds;
            if (secondsDiff < 0) secondsDiff = 0;

            // Example with the default 0.0166 per minute: two seconds gives 2 × 0.0166 / 60 ≈
            // 0.00055 fuel, so one unit lasts about an hour.
            float consumed = _nview.GetZDO().GetBool("enabled", false) ? (float)(secondsDiff * consumePerSecond) : 0f;
            float newFuel = fuel - consumed;
            if (newFuel < 0) newFuel = 0;

            // A new stamp each tick, even while off, charges every second spent on exactly once.
            _nview.GetZDO().Set("fuel", newFuel);
            _nview.GetZDO().Set("lastTime", ZNet.instance.GetTime().Ticks);

            UpdateVisuals();
        }

        public bool IsActive()
        {
            if (_nview == null || !_nview.IsValid()) return false;
            bool enabled = _nview.GetZDO().GetBool("enabled", false);
            if (!enabled) return false;
            if (!ConfigData.RequireFuel.Value) return true;
            return _nview.GetZDO().GetFloat("fuel", 0f) > 0f;
        }

        /// <summary>
        /// A plain press by a player carrying at least one fuel item refuels; an alt press toggles
        /// the stone, as does any press without fuel, with fuel off or with an unknown fuel name.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold) return false;

            bool hasFuelInInventory = false;
            GameObject fuelPrefab = ConfigData.RequireFuel.Value ? ObjectDB.instance.GetItemPrefab(ConfigData.FuelItemPrefab.Value) : null;

            if (fuelPrefab != null)
            {
                ItemDrop fuelItem = fuelPrefab.GetComponent<ItemDrop>();
                if (fuelItem != null && user.GetInventory().CountItems(fuelItem.m_itemData.m_shared.m_name) > 0)
                {
                    hasFuelInInventory = true;
                }
            }

            if (!hasFuelInInventory || alt)
            {
                _nview.InvokeRPC("RPC_ToggleActive");
                return true;
            }

            if (!ConfigData.RequireFuel.Value) return false;

            float currentFuel = _nview.GetZDO().GetFloat("fuel", 0f);
            // At or above MaxFuel nothing is taken; below it a whole unit is added, so 99.5 of 100
            // becomes 100.5.
            if (currentFuel >= ConfigData.MaxFuel.Value)
            {
                user.Message(MessageHud.MessageType.Center, "Lure Stone is full", 0, null);
                return false;
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(ConfigData.FuelItemPrefab.Value);
            if (prefab == null) return false;
            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null) return false;
            string name = itemDrop.m_itemData.m_shared.m_name;

            if (user.GetInventory().CountItems(name) > 0)
            {
                // The item leaves the local inventory before the RPC, which adds exactly one unit
                // on the owner.
                user.GetInventory().RemoveItem(name, 1);
                user.Message(MessageHud.MessageType.Center, "Added 1 " + Localization.instance.Localize(name), 0, null);

                _nview.InvokeRPC("RPC_AddFuel");
                return true;
            }
            else
            {
                user.Message(MessageHud.MessageType.Center, "You don't have any " + Localization.instance.Localize(name), 0, null);
                return false;
            }
        }

        /// <summary>
        /// Also resets the drain stamp, so time spent empty is not charged against the new fuel.
        /// </summary>
        private void RPC_AddFuel(long sender)
        {
            if (!_nview.IsOwner()) return;
            float currentFuel = _nview.GetZDO().GetFloat("fuel", 0f);
            _nview.GetZDO().Set("fuel", currentFuel + 1f);
            _nview.GetZDO().Set("lastTime", ZNet.instance.GetTime().Ticks);
            UpdateVisuals();
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

        /// <summary>
        /// Flips only the stored flag; a stone switched on while empty stays inactive until it is
        /// fuelled.
        /// </summary>
        private void RPC_ToggleActive(long sender)
        {
            if (!_nview.IsOwner()) return;
            bool currentState = _nview.GetZDO().GetBool("enabled", false);
            _nview.GetZDO().Set("enabled", !currentState);
            UpdateVisuals();
        }

        private bool? _lastVisualState = null;

        private void UpdateVisuals()
        {
            bool active = IsActive();
            // Returns early when the state has not changed, so materials are rewritten only on a
            // transition; the first call always applies because the cache starts null.
            if (_lastVisualState.HasValue && _lastVisualState.Value == active) return;

            if (_enabledEffect != null)
            {
                _enabledEffect.SetActive(active);
            }

            // Emission goes white while active and black otherwise, on the model's own material
            // instance.
            if (_modelRenderer != null && _modelRenderer.material.HasProperty(EmissionColorProperty))
            {
                if (active)
                {
                    _modelRenderer.material.SetColor(EmissionColorProperty, Color.white);
                }
                else
                {
                    _modelRenderer.material.SetColor(EmissionColorProperty, Color.black);
                }
            }

            _lastVisualState = active;
        }

        private void FixedUpdate()
        {
            if (_areaMarker != null)
            {
                // Show ONLY if local player exists and is in build/placement mode
                bool shouldShow = Player.m_localPlayer != null && Player.m_localPlayer.InPlaceMode();
                if (_areaMarker.activeSelf != shouldShow)
                {
                    _areaMarker.SetActive(shouldShow);
                }
            }
        }

        public string GetHoverText()
        {
            bool isEnabled = _nview != null && _nview.IsValid() ? _nview.GetZDO().GetBool("enabled", false) : false;
            string actionText = isEnabled ? "Deactivate" : "Activate";

            if (!ConfigData.RequireFuel.Value)
            {
                return Localization.instance.Localize("Phantom Viking's Presence (" + (isEnabled ? "Active" : "Inactive") + ")\n[<color=yellow><b>$KEY_Use</b></color>] " + actionText);
            }

            float fuel = _nview != null && _nview.IsValid() ? _nview.GetZDO().GetFloat("fuel", 0f) : 0f;
            // Enabled with no fuel reads as Active (Needs Fuel), matching IsActive returning
            // false.
            string statusText = isEnabled ? (fuel > 0f ? "Active" : "Active (Needs Fuel)") : "Inactive";
            
            GameObject prefab = ObjectDB.instance.GetItemPrefab(ConfigData.FuelItemPrefab.Value);
            // Falls back to the raw configured prefab name when ObjectDB has no such item.
            string fuelName = prefab != null ? Localization.instance.Localize(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name) : ConfigData.FuelItemPrefab.Value;

            // Fuel is rounded for display: 3.6 shows as 4/100 with the default MaxFuel.
            return Localization.instance.Localize($"Phantom Viking's Presence: {statusText}\nFuel: {Mathf.RoundToInt(fuel)}/{ConfigData.MaxFuel.Value}\n[<color=yellow><b>$KEY_Use</b></color>] Add {fuelName} or {actionText}");
        }

        public string GetHoverName() => "Phantom Viking's Presence";
        public float GetHoverOffset() => 0.5f;
    }
}
