using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using Tableflip;
using UnityEngine;

namespace FateCoop.DayNight
{
    /// <summary>
    /// A local day and night cycle for Grove, starting at dawn.
    ///
    /// The cycle drives RenderSettings.sun, the ambient colours, the scene's point
    /// lights and its water through DayKeys. It is purely local.
    /// A day length of 0 disables the cycle and keeps Grove in daylight.
    /// </summary>
    [BepInPlugin(Guid, DisplayName, Version)]
    [BepInDependency("prisadex.modmenu", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "local.fatecoop.daynight";
        public const string DisplayName = "FATE Day and Night";
        public const string Version = "0.2.4";

        /// <summary>
        /// A negative phase is the always-day sentinel; every consumer tests phase &gt;= 0 before
        /// using it as a time.
        /// </summary>
        private const float AlwaysDay = -1f;
        private const float MaxMinutes = 180f;
        private const float NightSun = 0.25f;
        private const float NightLampIntensity = 6f;
        private const float NightLampRange = 4f;
        private const float NightWaterShade = 0.85f;
        private const float NightFoam = 0.6f;
        private const string WaterColor = "_WaterColor";
        private const string WaterFoam = "_FoamIntensity";
        private static readonly Color Dusk = new Color(1f, 0.78f, 0.6f);
        private static readonly Color DuskSky = new Color(1f, 0.88f, 0.8f);
        private static readonly Color Moon = new Color(0.55f, 0.65f, 1f);
        private static readonly Color NightSky = new Color(0.6f, 0.7f, 1f);
        /// <summary>
        /// The day as phase, sun intensity, sun colour, ambient scale and sky colour.
        /// Values between keys are smoothed.
        /// </summary>
        private static readonly (float phase, float sun, Color sunColor, float ambient, Color skyColor)[] DayKeys =
        {
            (0f,      1.00f, Color.white, 1.00f, Color.white),
            (0.6f,    1.00f, Color.white, 1.00f, Color.white),
            (0.65f,   0.60f, Dusk,        0.70f, DuskSky),
            (0.7f,    NightSun, Moon,     0.42f, NightSky),
            (0.9f,    NightSun, Moon,     0.42f, NightSky),
            (0.95f,   0.60f, Dusk,        0.70f, DuskSky),
            (1.00f,   1.00f, Color.white, 1.00f, Color.white),
        };

        internal static object Alive;

        private float dayPhase;

        private ConfigEntry<float> dayLength;
        private ConfigEntry<bool> showClock;
        private readonly List<(Light light, float intensity, float range)> groveLamps = new List<(Light, float, float)>();
        private readonly List<(Material water, Color color, float foam)> groveWater = new List<(Material, Color, float)>();
        private Light groveSun;
        private float daySunIntensity;
        private Color daySunColor;
        private Color daySky;
        private Color dayEquator;
        private Color dayGround;
        private float nextCaptureAttempt;
        private float nextReport;
        private Scene lastScene;

        private object menuModule;
        private float nextMenuRegister;

        /// <summary>
        /// Record the grove's day colours and every light the game has placed in it.
        /// Called again whenever Grove loads, since the lights belong to the scene.
        /// </summary>
        private void CaptureGroveDay()
        {
            groveSun = RenderSettings.sun;
            if (groveSun == null)
            {
                Logger.LogInfo("Grove lighting not ready: RenderSettings.sun is null.");
                return;
            }
            daySunIntensity = groveSun.intensity;
            daySunColor = groveSun.color;
            daySky = RenderSettings.ambientSkyColor;
            dayEquator = RenderSettings.ambientEquatorColor;
            dayGround = RenderSettings.ambientGroundColor;

            // Point lights in the sun's scene: every lamp, torch and candle.
            // Directional and spot lights are left alone.
            var roots = groveSun.gameObject.scene.GetRootGameObjects();
            groveLamps.Clear();
            // Original intensity and range are stored as the baseline, so per-frame multipliers
            // apply to it and never compound.
            groveLamps.AddRange(roots.SelectMany(root => root.GetComponentsInChildren<Light>())
                .Where(light => light.type == LightType.Point)
                .Select(light => (light, light.intensity, light.range)));

            // Every renderer with a water material. Materials are instanced here rather
            // than mutated, so the game's shared copies keep their settings.
            groveWater.Clear();
            // Reading renderer.material gives each renderer its own instance, and only those
            // instances are changed.
            groveWater.AddRange(roots.SelectMany(root => root.GetComponentsInChildren<Renderer>())
                .Where(renderer => renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty(WaterColor))
                .Select(renderer => renderer.material)
                .Select(water => (water, water.GetColor(WaterColor), water.GetFloat(WaterFoam))));

            Logger.LogInfo("Grove lighting captured: sun=" + groveSun.name + ", " + groveLamps.Count +
                " lamps, " + groveWater.Count + " water materials, ambient mode " + RenderSettings.ambientMode + ".");
        }

        /// <summary>
        /// The clock's phase is always local. AlwaysDay when the cycle is disabled.
        /// </summary>
        private float LocalDayPhase()
        {
            // The negated test also treats NaN as disabled.
            if (dayLength == null || !(dayLength.Value > 0f)) return AlwaysDay;
            return dayPhase;
        }

        private float DayPhase()
        {
            return LocalDayPhase();
        }

        /// <summary>
        /// Runs every frame. Outside Grove it does nothing; with the day length at zero
        /// Grove is kept at its captured daylight.
        /// </summary>
        private void UpdateDayNight()
        {
            var scene = SceneLoad.CurrentScene;
            if (scene != lastScene)
            {
                lastScene = scene;
                Logger.LogInfo("Day and night scene is now " + scene + ".");
            }
            if (scene != Scene.Town_Grove) return;

            // Captured lazily, retried once a second until the sun exists.
            if (groveSun == null)
            {
                if (Time.unscaledTime < nextCaptureAttempt) return;
                nextCaptureAttempt = Time.unscaledTime + 1f;
                CaptureGroveDay();
                if (groveSun == null) return;
            }

            // The intensity before this frame's write, kept only for the periodic log.
            var reportedSun = groveSun.intensity;
            var phase = DayPhase();
            float sun;
            Color sunColor, sky;
            float ambient;
            if (phase >= 0f)
            {
                (sun, sunColor, ambient, sky) = DayAt(phase);
            }
            else
            {
                sun = 1f; sunColor = Color.white; ambient = 1f; sky = Color.white;
            }

            // Always scaled from the captured daylight values, so repeated frames give the same
            // result, not a decay.
            groveSun.intensity = daySunIntensity * sun;
            groveSun.color = daySunColor * sunColor;
            RenderSettings.ambientSkyColor = daySky * sky * ambient;
            RenderSettings.ambientEquatorColor = dayEquator * sky * ambient;
            RenderSettings.ambientGroundColor = dayGround * sky * ambient;

            // Night is 0 at full sun and 1 at NightSun. A sun of 0.6 gives (1 - 0.6) / 0.75 ≈
            // 0.53.
            var night = Mathf.InverseLerp(1f, NightSun, sun);
            foreach (var (light, intensity, range) in groveLamps)
            {
                if (light == null) continue;
                // At full night lamps reach 6× their captured intensity and 4× their range.
                light.intensity = intensity * Mathf.Lerp(1f, NightLampIntensity, night);
                light.range = range * Mathf.Lerp(1f, NightLampRange, night);
            }

            foreach (var (water, color, foam) in groveWater)
            {
                if (water == null) continue;
                // Water is shaded toward the night sky tint at 85% brightness, and foam drops to
                // 60%.
                water.SetColor(WaterColor, Color.Lerp(color, color * NightSky * NightWaterShade, night));
                water.SetFloat(WaterFoam, foam * Mathf.Lerp(1f, NightFoam, night));
            }

            if (Time.unscaledTime >= nextReport)
            {
                nextReport = Time.unscaledTime + 10f;
                Logger.LogInfo("Day and night phase " + phase.ToString("0.###") + " (" +
                    ClockText(phase) + "), sun intensity was " + reportedSun.ToString("0.###") +
                    ", set to " + groveSun.intensity.ToString("0.###") + ".");
            }
        }

        private static (float sun, Color sunColor, float ambient, Color skyColor) DayAt(float phase)
        {
            // The first key at or above the phase is the upper end. Max(1, …) makes phase 0 use
            // keys 0 and 1; AdvanceClock's modulo keeps phase below 1, so a match always exists.
            var hi = Array.FindIndex(DayKeys, key => key.phase >= phase);
            var upper = DayKeys[Math.Max(1, hi)];
            var lower = DayKeys[Math.Max(1, hi) - 1];
            // Example: phase 0.675 sits halfway between 0.65 and 0.7, SmoothStep keeps t at 0.5,
            // and sun becomes 0.425.
            var t = Mathf.SmoothStep(0f, 1f, (phase - lower.phase) / (upper.phase - lower.phase));
            return (Mathf.Lerp(lower.sun, upper.sun, t), Color.Lerp(lower.sunColor, upper.sunColor, t),
                    Mathf.Lerp(lower.ambient, upper.ambient, t), Color.Lerp(lower.skyColor, upper.skyColor, t));
        }

        private void Awake()
        {
            Alive = this;

            // The acceptable range makes BepInEx clamp config and menu values to 0–180.
            dayLength = Config.Bind("Grove", "DayLengthMinutes", 20f,
                new ConfigDescription(
                    "Minutes for one day and night in Grove, 0 to 180. " +
                    "0 keeps it day. 0.05 is a three-second day for testing.",
                    new AcceptableValueRange<float>(0f, MaxMinutes)));
            showClock = Config.Bind("Display", "ShowClock", true,
                "Show the time of day under the town name, in the game's own font.");

            SceneLoad.OnSceneLoaded += OnGameSceneLoaded;
            RegisterMenu();
            // The driver, not this component, ticks every frame, so the cycle continues if the
            // plugin object is destroyed.
            DayNightDriver.Install();
            Logger.LogInfo("Day and night ready: " + Describe());
        }

        /// <summary>
        /// One frame of work. Called by DayNightDriver.
        /// </summary>
        internal void Tick()
        {
            // Exceptions are logged, not thrown, so one bad frame leaves later frames still
            // ticking.
            try
            {
                AdvanceClock();
                UpdateDayNight();
                UpdateClock();
                RegisterMenu();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// The phase advances by unscaled delta time, so it keeps moving while the
        /// game's time is paused. A day length of 0 holds it at dawn.
        /// </summary>
        private void AdvanceClock()
        {
            var minutes = dayLength == null ? 0f : dayLength.Value;
            if (minutes <= 0f)
            {
                dayPhase = 0f;
                return;
            }
            // Twenty minutes is 1200 s per cycle; the modulo wraps the phase back to dawn.
            dayPhase = (dayPhase + Time.unscaledDeltaTime / (minutes * 60f)) % 1f;
        }

        private void UpdateClock()
        {
            if (ClockOverlay.Instance == null) return;

            // The clock tells time of day, so it has nothing to say outside Grove.
            ClockOverlay.Instance.Set(showClock != null && showClock.Value && SceneLoad.CurrentScene == Scene.Town_Grove,
                ClockText(LocalDayPhase()));
        }

        /// <summary>
        /// The hour a phase is at: 06:00 to 18:00 over the day, 18:00 to 20:00 at dusk,
        /// 20:00 to 05:00 through the night and 05:00 to 06:00 at dawn.
        /// </summary>
        internal static string ClockText(float phase)
        {
            // Always-day shows the word "Day" instead of a time.
            if (phase < 0f) return "Day";
            float hours;
            const float nightStart = 0.7f;
            const float nightLength = 0.2f;
            // Examples: phase 0.3 is 12:00, 0.65 is 19:00, 0.8 is 24.5 wrapped to 00:30, and 0.95
            // is 05:30.
            if (phase < 0.6f)               hours = 6f + phase / 0.6f * 12f;
            else if (phase < nightStart)    hours = 18f + (phase - 0.6f) / 0.1f * 2f;
            else if (phase < 0.9f)          hours = 20f + (phase - nightStart) / nightLength * 9f;
            else                            hours = 5f + (phase - 0.9f) / 0.1f;
            hours %= 24f;
            int h = (int)hours;
            // Minutes are truncated, so the clock never shows 60.
            int m = (int)((hours - h) * 60f);
            return h.ToString("00") + ":" + m.ToString("00");
        }

        private string Describe()
        {
            var minutes = dayLength.Value;
            if (minutes <= 0f) return "always day";
            // Under a minute is shown in seconds, so 0.05 reads "3 seconds per day".
            if (minutes < 1f) return Mathf.RoundToInt(minutes * 60f) + " seconds per day";
            return minutes.ToString("0.#") + " minutes per day";
        }

        private void OnGameSceneLoaded(Scene scene)
        {
            // Recapture whenever Grove becomes the current scene.
            if (scene == Scene.Town_Grove)
            {
                CaptureGroveDay();
            }
        }

        /// <summary>
        /// Registers the settings with the mod menu by reflection, and again whenever
        /// the previously registered module has been disposed.
        /// </summary>
        private void RegisterMenu()
        {
            if (MenuAlive()) return;
            // A disposed or failed module is dropped so a new one can be registered.
            menuModule = null;

            if (Time.unscaledTime < nextMenuRegister) return;
            // Registration is retried every two seconds, or after 30 seconds once a failure is
            // caught.
            nextMenuRegister = Time.unscaledTime + 2f;

            var type = FindType("PrisaDex.ModMenu.ModMenuApi");
            if (type == null) return;

            try
            {
                var method = type.GetMethod("RegisterModule", new[] { typeof(string), typeof(string) });
                if (method == null) return;
                menuModule = method.Invoke(null, new object[] { Guid, DisplayName });
                var module = menuModule.GetType();
                // The menu methods are optional, and each argument list has to match its signature
                // exactly or Invoke throws into the catch.
                module.GetMethod("RegisterSlider")?.Invoke(menuModule, new object[]
                {
                    "daynight.length", "Day length (minutes)",
                    (Func<float>)(() => dayLength.Value),
                    (Action<float>)(value => dayLength.Value = value), 0f, MaxMinutes, 0.05f, "Cycle", "0.##"
                });
                module.GetMethod("RegisterNote")?.Invoke(menuModule, new object[]
                {
                    "daynight.note", "0 keeps Grove in daylight. 0.05 is a three-second day for testing; 180 is a three-hour day.", "Cycle"
                });
                module.GetMethod("RegisterToggle")?.Invoke(menuModule, new object[]
                {
                    "daynight.clock", "Show the time of day", (Func<bool>)(() => showClock.Value),
                    (Action<bool>)(value => showClock.Value = value), "Display"
                });
                Logger.LogInfo("Day and night registered its speed with FATE Mod Menu.");
            }
            catch (Exception ex)
            {
                Logger.LogWarning("FATE Mod Menu registration skipped: " + ex.Message);
                menuModule = null;
                nextMenuRegister = Time.unscaledTime + 30f;
            }
        }

        /// <summary>True while a registered module exists and does not report itself disposed.</summary>
        private bool MenuAlive()
        {
            if (menuModule == null) return false;
            try
            {
                var disposed = menuModule.GetType().GetProperty("Disposed");
                // A module with no Disposed property counts as alive.
                return !(disposed != null && disposed.GetValue(menuModule, null) is bool value && value);
            }
            catch
            {
                return false;
            }
        }

        private static Type FindType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Assemblies that throw while being searched are skipped.
                    var type = assembly.GetType(fullName, false);
                    if (type != null) return type;
                }
                catch { }
            }
            return null;
        }

        private void OnDestroy()
        {
            SceneLoad.OnSceneLoaded -= OnGameSceneLoaded;
            Logger.LogInfo("Day and night plugin object destroyed; the clock driver keeps running.");
        }
    }
}
