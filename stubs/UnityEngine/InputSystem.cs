// Stand-in for Unity's Input System package: the devices, controls and actions the game reads.
// There are no devices; a run presses keys and actions through Press/Release/SetValue, as a device would.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        Escape = 60
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        internal TValue value;

        public TValue ReadUnprocessedValue()
        {
            return value;
        }
    }

    public class Pointer
    {
        public static Pointer current
        {
            get { return Mouse.current; }
        }

        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; internal set; } = new Mouse();

        public void WarpCursorPosition(Vector2 position)
        {
            this.position.value = position;
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.TryGetValue(key, out KeyControl k))
                {
                    k = keys[key] = new KeyControl();
                }

                return k;
            }
        }

        public void Press(Key k)
        {
            this[k].Press();
        }

        public void Release(Key k)
        {
            this[k].Release();
        }
    }

    public class InputAction
    {
        object value;
        bool pressed;
        int pressFrame = -1;

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public bool IsPressed()
        {
            return pressed;
        }

        public bool WasPressedThisFrame()
        {
            return pressFrame == Time.frameCount;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // A stored value of another type gives default here, where Unity's ReadValue throws
            // for a type that does not match. An example is the float 1 that Press stores, read
            // back as a Vector2.
            return value is TValue v ? v : default;
        }

        // Pressed from the next frame on: WasPressedThisFrame then, IsPressed until Release.
        public void Press()
        {
            pressed = true;
            pressFrame = Time.frameCount + 1;
            SetValue(1f);
        }

        public void Release()
        {
            pressed = false;
            value = null;
            canceled?.Invoke(new CallbackContext(this));
        }

        public void SetValue(object v)
        {
            value = v;
            // The event fires at once, inside this call, whether or not the action is enabled,
            // where Unity fires it only for an enabled action, during its input update.
            performed?.Invoke(new CallbackContext(this));
        }

        public struct CallbackContext
        {
            public InputAction action { get; }

            internal CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return action.ReadValue<TValue>();
            }
        }
    }

    public class InputActionAsset
    {
        Dictionary<string, InputAction> _actions;
        internal JsonArray bindingOverrides = new JsonArray();

        // Actions are made on first use of their name.
        public InputAction this[string actionNameOrId]
        {
            get
            {
                if (_actions == null)
                {
                    _actions = new Dictionary<string, InputAction>();
                }

                // An unknown name is never an error here, where Unity's asset indexer throws a
                // KeyNotFoundException.
                if (!_actions.TryGetValue(actionNameOrId, out InputAction a))
                {
                    a = _actions[actionNameOrId] = new InputAction();
                }

                return a;
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        // Keeps the overrides ({"bindings":[...]}, as Unity writes them) with the asset.
        public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                actions.bindingOverrides.Clear();
            }

            // The overrides are only stored and no action's binding changes, where Unity applies
            // each override to its matching binding.
            foreach (JsonNode b in JsonNode.Parse(json)["bindings"].AsArray())
            {
                actions.bindingOverrides.Add(b.DeepClone());
            }
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset _actions;

        public InputActionAsset actions
        {
            get
            {
                if (_actions == null)
                {
                    // An asset is made on first read here, where Unity's PlayerInput.actions stays
                    // null until an asset is assigned.
                    _actions = new InputActionAsset();
                }

                return _actions;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        int pressFrame = -1;

        public bool isPressed
        {
            get { return value > 0.5f; }
        }

        public bool wasPressedThisFrame
        {
            get { return pressFrame == Time.frameCount; }
        }

        internal void Press()
        {
            value = 1f;
            pressFrame = Time.frameCount + 1;
        }

        internal void Release()
        {
            value = 0f;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
    }
}
