/*
 * Declares a BepInEx plugin whose Awake does no work at load.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Inspect
{
    [BepInPlugin("com.inspect", "Inspect", "1.0")]
    public class InspectPlugin : BaseUnityPlugin
    {
        void Awake()
        {

        }
    }
}
