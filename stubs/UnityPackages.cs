// Stand-in for the Unity packages the game's scripts use: UI Toolkit panels built from UXML files,
// the Input System read from a .inputactions file and fed by the start program, and TextMeshPro.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public sealed class Style
    {
        public DisplayStyle display;
        public float opacity = 1f;
    }

    public class VisualElement
    {
        internal readonly List<VisualElement> children = new();
        public string name;
        public readonly Style style = new();

        public VisualElement parent { get; private set; }

        public void Add(VisualElement child)
        {
            child.parent = this;
            children.Add(child);
        }

        internal IEnumerable<VisualElement> All() => children.SelectMany(c => c.All()).Prepend(this);

        public VisualElement Q(string name) => Q<VisualElement>(name);
        public T Q<T>(string name) where T : VisualElement => All().OfType<T>().FirstOrDefault(e => e.name == name);
    }

    public class Button : VisualElement
    {
        public string text;
        public event Action clicked;

        /// <summary>Stand-in only: the start program's click.</summary>
        public void Click() => clicked?.Invoke();
    }

    public class ChangeEvent<T>
    {
        public T newValue;
    }

    public class Slider : VisualElement
    {
        float current;
        event Action<ChangeEvent<float>> changed;
        public float lowValue, highValue;

        // Clamped to the range; a change is announced to the callbacks.
        public float value
        {
            get => current;
            set
            {
                value = Mathf.Clamp(value, lowValue, highValue);
                if (value == current) return;
                current = value;
                changed?.Invoke(new ChangeEvent<float> { newValue = value });
            }
        }

        public void RegisterValueChangedCallback(Action<ChangeEvent<float>> callback) => changed += callback;
    }

    public delegate void VersionedUIReloadCallback(PanelRenderer renderer, VisualElement root, int version);

    public class PanelRenderer : Behaviour
    {
        VisualElement root;

        /// <summary>Stand-in only: the UXML file the panel is built from, set as a scene sets its asset.</summary>
        public string uxmlPath;

        public VisualElement rootVisualElement => root ??= Build(XElement.Load(uxmlPath));

        public void RegisterUIReloadCallback(VersionedUIReloadCallback callback) => callback(this, rootVisualElement, 1);

        static VisualElement Build(XElement x)
        {
            float Number(string attribute) => float.Parse((string)x.Attribute(attribute) ?? "0", CultureInfo.InvariantCulture);
            VisualElement e = x.Name.LocalName switch
            {
                "Button" => new Button { text = (string)x.Attribute("text") },
                "Slider" => new Slider { lowValue = Number("low-value"), highValue = Number("high-value") },
                _ => new VisualElement(),
            };
            if (e is Slider s) s.value = Number("value");
            e.name = (string)x.Attribute("name");
            if (((string)x.Attribute("style") ?? "").Replace(" ", "").Contains("display:none")) e.style.display = DisplayStyle.None;
            foreach (XElement child in x.Elements()) e.Add(Build(child));
            return e;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : Object
    {
        readonly List<InputActionMap> maps = new();

        /// <summary>
        /// Only map and action names are read in this stub, unlike Unity's FromJson, which also
        /// loads bindings, action types and control schemes.
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonElement m in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap { name = m.GetProperty("name").GetString() };
                foreach (JsonElement a in m.GetProperty("actions").EnumerateArray())
                {
                    var action = new InputAction(a.GetProperty("name").GetString(), map);
                    map.actions.Add(action);
                    InputSystem.all.Add(action);
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            maps.FirstOrDefault(m => m.name.Equals(nameOrId, StringComparison.OrdinalIgnoreCase)) ??
            (throwIfNotFound ? throw new ArgumentException("No action map " + nameOrId) : null);

        /// <summary>
        /// Names alone match in this stub, unlike Unity, whose FindAction also accepts an action's
        /// ID or a "map/action" path; the map's FindAction below does the same.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null) ??
            (throwIfNotFound ? throw new ArgumentException("No action " + actionNameOrId) : null);
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actions = new();
        public string name;

        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            actions.FirstOrDefault(a => a.name.Equals(actionNameOrId, StringComparison.OrdinalIgnoreCase)) ??
            (throwIfNotFound ? throw new ArgumentException("No action " + actionNameOrId) : null);
    }

    /// <summary>
    /// No device here: the start program holds an action at a value or presses it for the next frame.
    /// A disabled action reads nothing.
    /// </summary>
    public class InputAction
    {
        Vector2 held;
        int pressFrame = -1;

        public InputAction(string name, InputActionMap map) => (this.name, actionMap) = (name, map);

        public struct CallbackContext
        {
            public InputAction action;
        }

        public string name { get; }
        public InputActionMap actionMap { get; }
        public event Action<CallbackContext> performed;

        Vector2 Value => !actionMap.enabled ? Vector2.zero : held != Vector2.zero ? held : pressFrame == Time.frameCount ? new Vector2(1f, 0f) : Vector2.zero;

        public T ReadValue<T>() where T : struct => typeof(T) == typeof(float) ? (T)(object)Value.x : (T)(object)Value;
        public bool IsPressed() => Value.magnitude >= 0.5f;
        public bool WasPressedThisFrame() => actionMap.enabled && pressFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => WasPressedThisFrame();

        public void Hold(Vector2 value)
        {
            if (held == Vector2.zero && value != Vector2.zero) pressFrame = Time.frameCount + 1;
            held = value;
        }

        public void Release() => held = Vector2.zero;
        public void Press() => pressFrame = Time.frameCount + 1;

        internal void Fire()
        {
            if (WasPressedThisFrame()) performed?.Invoke(new CallbackContext { action = this });
        }
    }

    public static class InputSystem
    {
        internal static readonly List<InputAction> all = new();

        public static InputActionAsset actions { get; set; }

        // Input is read before the scripts' Update, so performed callbacks come first in a frame.
        internal static void Update()
        {
            foreach (InputAction action in all.ToArray()) action.Fire();
        }
    }

    public class ButtonControl
    {
        internal int pressFrame = -1;

        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        /// <summary>Stand-in only: pressed for the next frame.</summary>
        public void Press() => pressFrame = Time.frameCount + 1;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new();
        public ButtonControl eKey { get; } = new();
    }

    // No gamepad is connected here, so current stays null.
    public class Gamepad
    {
        public static Gamepad current => null;
        public ButtonControl buttonNorth { get; } = new();
        public ButtonControl buttonEast { get; } = new();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
