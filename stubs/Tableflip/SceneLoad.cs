// Stand-in for the game's own assembly, which cannot be had here: its scene list, its scene
// loader, and a plain Grove built in code in place of the game's scene.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Tableflip
{
    /// <summary>Grove, and one scene to leave it for.</summary>
    public enum Scene { MainMenu, Town_Grove }

    public static class SceneLoad
    {
        // A placeholder for the game's font; no art ships with the stand-in.
        private static readonly TMP_FontAsset gameFont = new TMP_FontAsset
        {
            name = "Game Font SDF",
            material = new Material("Game Font SDF Material"),
        };

        public static Scene CurrentScene { get; private set; }
        public static event Action<Scene> OnSceneLoaded;

        /// <summary>The host's call: loads the engine scene, builds Grove's contents, then tells the listeners.</summary>
        public static void Load(Scene scene)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene.ToString());
            if (scene == Scene.Town_Grove) BuildGrove();
            CurrentScene = scene;
            OnSceneLoaded?.Invoke(scene);
        }

        private static void BuildGrove()
        {
            var sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.intensity = 1.2f;
            sun.color = new Color(1f, 0.95f, 0.85f);
            RenderSettings.sun = sun;
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.55f, 0.65f, 0.8f);
            RenderSettings.ambientEquatorColor = new Color(0.45f, 0.5f, 0.5f);
            RenderSettings.ambientGroundColor = new Color(0.3f, 0.27f, 0.22f);

            var lamps = new GameObject("Lamps");
            for (var i = 1; i <= 3; i++)
            {
                var lamp = new GameObject("Lamp " + i).AddComponent<Light>();
                lamp.transform.SetParent(lamps.transform, false);
                lamp.intensity = 0.8f;
                lamp.range = 6f;
            }
            var spot = new GameObject("Gate Spot").AddComponent<Light>();
            spot.type = LightType.Spot;
            spot.intensity = 2f;
            spot.range = 12f;

            var water = new Material("Pond Water");
            water.SetColor("_WaterColor", new Color(0.2f, 0.45f, 0.55f, 0.8f));
            water.SetFloat("_FoamIntensity", 1f);
            new GameObject("Pond").AddComponent<Renderer>().sharedMaterial = water;

            var hud = new GameObject("HUD", typeof(RectTransform));
            hud.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var title = new GameObject("Location Title", typeof(RectTransform));
            title.transform.SetParent(hud.transform, false);
            var rect = (RectTransform)title.transform;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(300f, 40f);
            rect.anchoredPosition = new Vector2(-40f, -60f);
            var label = title.AddComponent<TextMeshProUGUI>();
            label.text = "Grove";
            label.font = gameFont;
            label.fontSize = 30f;
            label.color = new Color(0.95f, 0.85f, 0.6f);
        }
    }
}
