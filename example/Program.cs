// The start: plays the host's part around the plugin (BepInEx's chainloader, the game's scene
// loads and Unity's frames) and prints what the screen holds. Settings come from the cfg file
// under BepInEx/config in the current folder, which the first run writes.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FateCoop.DayNight;
using PrisaDex.ModMenu;
using Tableflip;
using TMPro;
using UnityEngine;

var minutes = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;

// BepInEx loads the menu plugin first, since the day and night plugin soft-depends on it.
Assembly.Load("ModMenu");
var manager = new GameObject("BepInEx_Manager");
GameObject.DontDestroyOnLoad(manager);
manager.AddComponent<Plugin>();

SceneLoad.Load(Scene.MainMenu);
SceneLoad.Load(Scene.Town_Grove);

const int steps = 20;
const float frame = 1f / 30f;
var frames = (int)Math.Round(minutes * 60f / frame);
var done = 0;
for (var step = 1; step <= steps; step++)
{
    for (; done < frames * step / steps; done++) EngineHost.RunFrame(frame);
    var sun = RenderSettings.sun;
    var lamps = Resources.FindObjectsOfTypeAll<Light>().Where(light => light.type == LightType.Point);
    var water = Resources.FindObjectsOfTypeAll<Renderer>().Single().sharedMaterial;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "t={0,7:0.0} s  {1}", Time.unscaledTime, DescribeClock()));
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
        "    sun {0:0.000} {1}  sky {2}  lamps {3}  water {4} foam {5:0.00}",
        sun.intensity, sun.color, RenderSettings.ambientSkyColor,
        string.Join(" ", lamps.Select(lamp => string.Format(CultureInfo.InvariantCulture, "{0:0.00}/{1:0.0}", lamp.intensity, lamp.range))),
        water.GetColor("_WaterColor"), water.GetFloat("_FoamIntensity")));
}

SceneLoad.Load(Scene.MainMenu);
EngineHost.RunFrame(frame);
Console.WriteLine("Left Grove: " + DescribeClock());

foreach (var module in ModMenuApi.Modules)
{
    Console.WriteLine("Menu module " + module.Name + ":");
    foreach (var control in module.Controls)
    {
        var value = control.Value is float number ? number.ToString(control.Format, CultureInfo.InvariantCulture) : control.Value;
        var range = control.Format != null ? string.Format(CultureInfo.InvariantCulture, " {0} to {1}", control.Min, control.Max) : "";
        Console.WriteLine($"    [{control.Section}] {control.Id} \"{control.Label}\"{range}" + (value == null ? "" : " = " + value));
    }
}

static string DescribeClock()
{
    var label = Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().FirstOrDefault(text => text.name == "Clock");
    // The overlay builds its label the first time the clock is to be shown.
    if (label == null) return "clock hidden (never built)";
    var rect = (RectTransform)label.transform;
    return string.Format(CultureInfo.InvariantCulture, "clock \"{0}\" {1} at {2} size {3:0.#} {4} font {5}",
        label.text, label.gameObject.activeInHierarchy ? "shown" : "hidden", rect.anchoredPosition,
        label.fontSize, label.color, label.font.name);
}
