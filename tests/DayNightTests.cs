/*
 * Drives the day-and-night plugin through simulated play sessions and checks what it does to scene
 * lighting, water, the clock label, its cfg file, its log and the mod menu. The constructor gives
 * each test a fresh temporary folder as the working directory, a captured console and a reset
 * engine on the main menu. Start then loads the plugin, SceneLoad switches scenes, and Run or
 * EngineHost.RunFrame advance game time. Assertions read state back through Resources,
 * RenderSettings and the captured log text. Dispose undoes the setup in reverse and fails the test
 * if an error line was logged.
 */
using System;
using System.IO;
using System.Linq;
using FateCoop.DayNight;
using PrisaDex.ModMenu;
using Tableflip;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time, each from a clean world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FateCoop.DayNight.Tests
{
    public sealed class DayNightTests : IDisposable
    {
        /// <summary>
        /// One frame at 30 frames per second; Run splits longer spans into frames of this length.
        /// </summary>
        private const float Frame = 1f / 30f;
        /// <summary>
        /// 0.05 minutes is 3 seconds, so one second of game time advances the phase by a third, and
        /// 2.4 s lands at phase 0.8.
        /// </summary>
        private const string ThreeSecondDay = "[Grove]\nDayLengthMinutes = 0.05\n";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes its cfg into its own
        /// empty folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("daynight").FullName;
        /// <summary>
        /// Receives everything written to the console; the log asserts search this text, which
        /// keeps growing across restarts within one test.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;

        public DayNightTests()
        {
            // The current folder is the game's, where BepInEx keeps its config.
            Directory.SetCurrentDirectory(folder);
            // Redirected before NewWorld and Start so their log lines are captured too.
            Console.SetOut(log);
            NewWorld();
            // Modules left registered from an earlier test are disposed, so a later Single count
            // sees only this test's module; ToArray keeps the loop off the live collection while
            // disposing.
            foreach (var module in ModMenuApi.Modules.ToArray()) module.Dispose();
        }

        public void Dispose()
        {
            // The real console comes back first, so later output is not lost into the discarded
            // writer.
            Console.SetOut(console);
            EngineHost.Reset();
            // Moves out of the folder first, because a folder that is still the working directory
            // may not be deletable.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(folder, true);
            // Tick logs what it catches, so a job that throws would pass unseen without this.
            Assert.DoesNotContain("[Error", log.ToString());
        }

        /// <summary>
        /// The plugin reads and writes its settings here, under the working directory set in the
        /// constructor.
        /// </summary>
        private string CfgPath => Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".cfg");

        /// <summary>
        /// Used between restarts inside one test to start again as a freshly launched game sitting
        /// on the main menu.
        /// </summary>
        private static void NewWorld()
        {
            EngineHost.Reset();
            SceneLoad.Load(Scene.MainMenu);
        }

        /// <summary>Does what BepInEx's chainloader does, with these cfg lines written first if given.</summary>
        private void Start(string cfg = null)
        {
            if (cfg != null)
            {
                // The cfg is written before the plugin component exists, so the plugin reads these
                // lines when it loads instead of creating defaults.
                Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
                File.WriteAllText(CfgPath, cfg);
            }
            var manager = new GameObject("BepInEx_Manager");
            // Keeps the plugin alive across the scene loads that the tests perform.
            GameObject.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();
        }

        private static void Run(float seconds)
        {
            // Seconds are rounded to whole frames: 2.4 s gives 72 frames, 0.5 s gives 15 and 2.1 s
            // gives 63.
            for (var frames = (int)Math.Round(seconds / Frame); frames > 0; frames--) EngineHost.RunFrame(Frame);
        }

        /// <summary>
        /// Point lights only, so the Grove's spot light, which must stay untouched, is not counted
        /// as a lamp.
        /// </summary>
        private static Light[] Lamps() => Resources.FindObjectsOfTypeAll<Light>().Where(light => light.type == LightType.Point).ToArray();
        /// <summary>
        /// Null when no label is named Clock, which ClockShown reads as hidden.
        /// </summary>
        private static TextMeshProUGUI Clock() => Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().FirstOrDefault(label => label.name == "Clock");
        /// <summary>
        /// Single fails the test if the Grove title is missing or appears twice.
        /// </summary>
        private static TextMeshProUGUI Title() => Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().Single(label => label.text == "Grove");
        private static bool ClockShown() => Clock()?.gameObject.activeInHierarchy == true;

        /// <summary>
        /// Alpha is left out, and each channel only has to match to three decimals.
        /// </summary>
        private static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 3);
            Assert.Equal(expected.g, actual.g, 3);
            Assert.Equal(expected.b, actual.b, 3);
        }

        [Fact]
        public void LoadWritesTheCfgFileAndReadsItBackClamped()
        {
            Start();
            // With no cfg on disk, the defaults are used and then written out.
            Assert.Contains("[Info   :FATE Day and Night] Day and night ready: 20 minutes per day", log.ToString());
            var cfg = File.ReadAllText(CfgPath);
            Assert.Contains("[Grove]", cfg);
            Assert.Contains("DayLengthMinutes = 20", cfg);
            Assert.Contains("[Display]", cfg);
            Assert.Contains("ShowClock = true", cfg);

            NewWorld();
            File.WriteAllText(CfgPath, cfg.Replace("DayLengthMinutes = 20", "DayLengthMinutes = 0.05"));
            Start();
            // The log keeps the first load's line, so this checks that the new line was added.
            Assert.Contains("Day and night ready: 3 seconds per day", log.ToString());

            NewWorld();
            File.WriteAllText(CfgPath, cfg.Replace("DayLengthMinutes = 20", "DayLengthMinutes = 500"));
            Start();
            // 500 minutes is clamped down to 180.
            Assert.Contains("Day and night ready: 180 minutes per day", log.ToString());
        }

        [Fact]
        public void NightInGroveFollowsDayKeysAndNothingChangesOutsideGrove()
        {
            Start(ThreeSecondDay);
            SceneLoad.Load(Scene.Town_Grove);
            var sun = RenderSettings.sun;
            var daySky = RenderSettings.ambientSkyColor;
            // The Grove scene holds exactly one renderer, and its shared material is the water
            // that the cycle tints.
            var water = Resources.FindObjectsOfTypeAll<Renderer>().Single().sharedMaterial;
            var dayWater = water.GetColor("_WaterColor");

            // 2.4 s of a 3 s day is phase 0.8, the middle of the night.
            Run(2.4f);
            // Daylight intensity 1.2 scaled to a quarter gives 0.3.
            Assert.Equal(1.2f * 0.25f, sun.intensity, 3);
            AssertColor(new Color(1f, 0.95f, 0.85f) * new Color(0.55f, 0.65f, 1f), sun.color);
            AssertColor(daySky * new Color(0.6f, 0.7f, 1f) * 0.42f, RenderSettings.ambientSkyColor);
            // Lamps run at their day intensity of 0.8 raised sixfold at night, which gives 4.8.
            Assert.All(Lamps(), lamp => Assert.Equal(0.8f * 6f, lamp.intensity, 3));
            Assert.All(Lamps(), lamp => Assert.Equal(6f * 4f, lamp.range, 3));
            var spot = Resources.FindObjectsOfTypeAll<Light>().Single(light => light.type == LightType.Spot);
            // The spot light keeps its own intensity of 2 while the point lamps change.
            Assert.Equal(2f, spot.intensity);
            AssertColor(dayWater * new Color(0.6f, 0.7f, 1f) * 0.85f, water.GetColor("_WaterColor"));
            Assert.Equal(0.6f, water.GetFloat("_FoamIntensity"), 3);

            SceneLoad.Load(Scene.MainMenu);
            // After leaving the Grove, a value written by hand must survive a full second of
            // frames, so nothing is applied outside the Grove.
            RenderSettings.ambientSkyColor = Color.white;
            Run(1f);
            AssertColor(Color.white, RenderSettings.ambientSkyColor);
        }

        [Fact]
        public void AlwaysDayHoldsGroveAtItsDaylightAndTheClockReadsDay()
        {
            Start("[Grove]\nDayLengthMinutes = 0\n");
            SceneLoad.Load(Scene.Town_Grove);
            Run(5f);
            Assert.Contains("Day and night ready: always day", log.ToString());
            // A length of 0 pins every light at its daytime value, however long the game runs.
            Assert.Equal(1.2f, RenderSettings.sun.intensity, 3);
            Assert.All(Lamps(), lamp => Assert.Equal(0.8f, lamp.intensity, 3));
            Assert.Equal("Day", Clock().text);
        }

        [Fact]
        public void DuskBetweenKeysIsSmoothed()
        {
            Start(ThreeSecondDay);
            SceneLoad.Load(Scene.Town_Grove);
            // A quarter of the way from the key at 0.65 to the one at 0.7, SmoothStep gives
            // 0.15625 of the drop from 0.6 to 0.25, where a straight line would give 0.25.
            EngineHost.RunFrame(0.6625f * 3f);
            // 0.6 − 0.35 × 0.15625 = 0.5453125, times the daylight intensity of 1.2.
            Assert.Equal(1.2f * 0.5453125f, RenderSettings.sun.intensity, 3);
            // Halfway, at phase 0.675, both agree on 0.425.
            EngineHost.RunFrame(0.0125f * 3f);
            Assert.Equal(1.2f * 0.425f, RenderSettings.sun.intensity, 3);
        }

        [Fact]
        public void CaptureIsRetriedOnceASecondWhileTheSunIsMissing()
        {
            Start(ThreeSecondDay);
            SceneLoad.Load(Scene.Town_Grove);
            GameObject.Destroy(RenderSettings.sun.gameObject);
            // One frame is enough to log the first failed capture.
            EngineHost.RunFrame(0.1f);
            Assert.Contains("Grove lighting not ready: RenderSettings.sun is null.", log.ToString());

            var sun = new GameObject("Late Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            RenderSettings.sun = sun;
            Run(0.5f);
            // 0.6 s after the failure, no retry has happened yet.
            Assert.DoesNotContain("sun=Late Sun", log.ToString());
            Run(0.6f);
            // By 1.1 s the retry has run and picked up the new sun.
            Assert.Contains("Grove lighting captured: sun=Late Sun, 3 lamps, 1 water materials", log.ToString());
        }

        [Fact]
        public void ReturningToGroveCapturesTheNewScenesLights()
        {
            Start(ThreeSecondDay);
            SceneLoad.Load(Scene.Town_Grove);
            SceneLoad.Load(Scene.MainMenu);
            SceneLoad.Load(Scene.Town_Grove);
            Run(2.4f);
            var captures = log.ToString().Split('\n').Where(line => line.Contains("Grove lighting captured")).ToArray();
            // Each visit to the Grove logs its own capture, and the second finds the freshly
            // loaded lamps.
            Assert.Equal(2, captures.Length);
            Assert.Contains("3 lamps, 1 water materials", captures[1]);
            // At phase 0.8 the lamps of the reloaded scene get the night value, not only those
            // captured on the first visit.
            Assert.All(Lamps(), lamp => Assert.Equal(0.8f * 6f, lamp.intensity, 3));
        }

        [Fact]
        public void ClockSitsUnderTheTitleInItsStyleAndHidesOutsideGroveOrWhenSwitchedOff()
        {
            Start();
            SceneLoad.Load(Scene.Town_Grove);
            EngineHost.RunFrame(Frame);
            var clock = Clock();
            var title = Title();
            Assert.True(ClockShown());
            // Just after the load the phase is near 0, which the clock shows as 06:00.
            Assert.Equal("06:00", clock.text);
            Assert.Same(title.font, clock.font);
            // The title's bottom edge is 100 px under the screen top and it is 40 px tall, so the
            // clock sits 28 px lower, right-aligned with it, at 80% of its size.
            var position = ((RectTransform)clock.transform).anchoredPosition;
            Assert.Equal((-40f, -128f), (position.x, position.y));
            Assert.Equal(24f, clock.fontSize, 3);
            AssertColor(title.color, clock.color);

            SceneLoad.Load(Scene.MainMenu);
            EngineHost.RunFrame(Frame);
            // Leaving the Grove hides the clock within one frame.
            Assert.False(ClockShown());

            NewWorld();
            Start("[Display]\nShowClock = false\n");
            SceneLoad.Load(Scene.Town_Grove);
            Run(1f);
            // With ShowClock off the clock stays hidden even in the Grove.
            Assert.False(ClockShown());
        }

        [Theory]
        [InlineData(0.3f, "12:00")]
        [InlineData(0.65f, "19:00")]
        [InlineData(0.8f, "00:30")]
        [InlineData(0.95f, "05:30")]
        public void ClockReadsTheHourOfThePhase(float phase, string text)
        {
            Start(ThreeSecondDay);
            SceneLoad.Load(Scene.Town_Grove);
            // A millisecond past the phase, so float rounding cannot land a minute early.
            EngineHost.RunFrame(phase * 3f + 0.001f);
            // For example, phase 0.65 runs one frame of 1.951 s and must read 19:00.
            Assert.Equal(text, Clock().text);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClockFallsBackToItsOwnSpotWhenNoTitleQualifies(bool hideTheHud)
        {
            Start();
            SceneLoad.Load(Scene.Town_Grove);
            EngineHost.RunFrame(Frame);
            // A hidden HUD's title stays loaded but is no title on screen.
            if (hideTheHud) Title().transform.parent.gameObject.SetActive(false);
            else GameObject.Destroy(Title().gameObject);
            // Placement runs every two seconds.
            Run(2.1f);
            var clock = Clock();
            var position = ((RectTransform)clock.transform).anchoredPosition;
            // The fallback spot and style are used only when no title qualifies.
            Assert.Equal((-28f, -96f), (position.x, position.y));
            Assert.Equal(26f, clock.fontSize);
            AssertColor(new Color(1f, 0.9f, 0.7f), clock.color);
        }

        [Fact]
        public void MenuControlsAreTiedToTheSettingsAndComeBackAfterDisposal()
        {
            Start();
            SceneLoad.Load(Scene.Town_Grove);
            EngineHost.RunFrame(Frame);
            var module = ModMenuApi.Modules.Single(candidate => candidate.Id == Plugin.Guid);
            // The slider, the note and the clock toggle are registered in this order, which the
            // indexes below rely on.
            Assert.Equal(new[] { "daynight.length", "daynight.note", "daynight.clock" }, module.Controls.Select(control => control.Id));

            var slider = module.Controls[0];
            slider.Set(500f);
            // The slider clamps to the same 180-minute limit as the cfg and saves the clamped
            // value.
            Assert.Equal(180f, slider.Value);
            Assert.Contains("DayLengthMinutes = 180", File.ReadAllText(CfgPath));

            Assert.True(ClockShown());
            module.Controls[2].Set(false);
            // The toggle takes effect on the next frame and is saved to the cfg.
            EngineHost.RunFrame(Frame);
            Assert.False(ClockShown());
            Assert.Contains("ShowClock = false", File.ReadAllText(CfgPath));

            module.Dispose();
            Run(2f);
            // Two seconds after disposal the plugin has registered its module again, and exactly
            // once.
            Assert.Single(ModMenuApi.Modules, candidate => candidate.Id == Plugin.Guid);
        }
    }
}
