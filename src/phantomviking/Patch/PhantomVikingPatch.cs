/*
 * Extends the game's player-range test so that active stones count as players nearby.
 */
using HarmonyLib;
using UnityEngine;

namespace phantomviking.Patch
{
    [HarmonyPatch(typeof(Player), "IsPlayerInRange", new System.Type[] { typeof(Vector3), typeof(float) })]
    public static class Player_IsPlayerInRange_Patch
    {
        // Only a false result is changed: it becomes true when some active stone lies within
        // LureRadius of the point, and the caller's range is not used for stones. Example: radius
        // 5 and a stone 4.9 m away gives true.
        public static void Postfix(Vector3 point, float range, ref bool __result)
        {
            if (__result) return; // Natively in range, no need to check further

            float lureRadius = ConfigData.LureRadius.Value;
            // Use manager list of all instances to avoid Object.FindObjectsOfType allocation overhead!
            foreach (var stone in PhantomVikingMono.Instances)
            {
                if (stone == null || !stone.IsActive()) continue;
                float distance = Vector3.Distance(point, stone.transform.position);
                if (distance <= lureRadius)
                {
                    __result = true;
                    break; // Stop looping once we find a match!
                }
            }
        }
    }

    [HarmonyPatch(typeof(CreatureSpawner), "UpdateSpawner")]
    public static class CreatureSpawner_Update_Patch
    {
        public static void Prefix(CreatureSpawner __instance)
        {
        }
    }
}
