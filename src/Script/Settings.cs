/*
 * Mod settings holding the debug, IL logging and auto-compile flags; Save writes this instance
 * through UnityModManager's settings storage.
 */
using UnityModManagerNet;

namespace Script
{
    public class Settings : UnityModManager.ModSettings
    {
        public bool DebugMode = false;
        public bool LogIL = false;
        public bool AutoCompile = true;

        public override void Save(UnityModManager.ModEntry modEntry)
        {
            Save(this, modEntry);
        }
    }
}
