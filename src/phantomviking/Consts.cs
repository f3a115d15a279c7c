/*
 * Holds the plugin's identity strings and the stone's prefab name as constants.
 */
namespace phantomviking
{
    public static class Consts
    {
        public const string ModGuid = "com.yourname.phantomviking";
        public const string ModName = "Phantom Viking's Presence";
        public const string ModVersion = "1.0.0";
        public const string PrefabName = "PhantomViking_stone";
    }
}
