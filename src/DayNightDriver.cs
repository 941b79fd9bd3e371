using BepInEx;
using UnityEngine;

namespace FateCoop.DayNight
{
    /// <summary>
    /// The clock's own update, on a hidden GameObject that survives scene loads.
    /// It ticks the plugin every frame and carries the clock overlay.
    /// </summary>
    internal sealed class DayNightDriver : MonoBehaviour
    {
        internal static void Install()
        {
            var go = new GameObject("FATE DayNight Driver");
            // Survives scene loads and stays hidden, so ticking never stops between scenes.
            DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<DayNightDriver>();
            ClockOverlay.Install(go.transform);
        }

        private void Update()
        {
            // Alive is static, so ticks reach the plugin through this reference alone.
            if (Plugin.Alive is Plugin plugin) plugin.Tick();
        }
    }
}
