// Stand-in for the mod menu mod, which no package registry serves: it keeps the modules and
// controls that plugins register and lets a caller move a control as a person would; it draws
// nothing.
using System;
using System.Collections.Generic;

namespace PrisaDex.ModMenu
{
    public static class ModMenuApi
    {
        private static readonly List<ModMenuModule> modules = new List<ModMenuModule>();

        /// <summary>The modules not yet disposed, in the order they were registered.</summary>
        public static IReadOnlyList<ModMenuModule> Modules => modules;

        public static ModMenuModule RegisterModule(string id, string name)
        {
            var module = new ModMenuModule(id, name);
            modules.Add(module);
            return module;
        }

        internal static void Remove(ModMenuModule module) => modules.Remove(module);
    }

    public sealed class ModMenuModule : IDisposable
    {
        private readonly List<MenuControl> controls = new List<MenuControl>();

        internal ModMenuModule(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public IReadOnlyList<MenuControl> Controls => controls;
        public bool Disposed { get; private set; }

        public void RegisterSlider(string id, string label, Func<float> getValue, Action<float> setValue,
            float min, float max, float step, string section, string format) =>
            controls.Add(new MenuControl(id, label, section, () => getValue(), value => setValue(Convert.ToSingle(value)))
            {
                Min = min,
                Max = max,
                Format = format,
            });

        public void RegisterNote(string id, string text, string section) =>
            controls.Add(new MenuControl(id, text, section, null, null));

        public void RegisterToggle(string id, string label, Func<bool> getValue, Action<bool> setValue, string section) =>
            controls.Add(new MenuControl(id, label, section, () => getValue(), value => setValue((bool)value)));

        public void Dispose()
        {
            Disposed = true;
            ModMenuApi.Remove(this);
        }
    }

    /// <summary>A slider, note or toggle; a note has no value.</summary>
    public sealed class MenuControl
    {
        private readonly Func<object> getValue;
        private readonly Action<object> setValue;

        internal MenuControl(string id, string label, string section, Func<object> getValue, Action<object> setValue)
        {
            Id = id;
            Label = label;
            Section = section;
            this.getValue = getValue;
            this.setValue = setValue;
        }

        public string Id { get; }
        public string Label { get; }
        public string Section { get; }
        public float Min { get; internal set; }
        public float Max { get; internal set; }
        public string Format { get; internal set; }
        public object Value => getValue?.Invoke();

        /// <summary>Moves the control as a person would: the value goes to the setter its plugin handed in.</summary>
        public void Set(object value) => setValue(value);
    }
}
