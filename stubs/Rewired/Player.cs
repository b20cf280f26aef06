// Stand-in for Rewired.Player (Rewired input): buttons and axes read the values the host sets with
// the stand-in-only SetButton/SetAxis, and the controller used last is the one it sets (keyboard at
// first). A press counts as "down" in the frame it was set in and the next one, so a press set
// between frames is down during the next frame that runs.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    public sealed class Player
    {
        const int Never = int.MinValue / 2;

        sealed class ActionState
        {
            public float value;
            public int positiveDown = Never, positiveUp = Never, negativeDown = Never;
        }

        readonly Dictionary<int, ActionState> states = new Dictionary<int, ActionState>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        static int Id(string actionName) => ReInput.mapping.GetActionId(actionName);

        ActionState Get(int actionId) => states.TryGetValue(actionId, out var s) ? s : null;

        static bool Recent(int frame) => Time.frameCount == frame || Time.frameCount == frame + 1;

        public bool GetButton(int actionId) => Get(actionId)?.value > 0f;
        public bool GetButton(string actionName) => GetButton(Id(actionName));
        public bool GetButtonDown(int actionId) => Get(actionId) is ActionState s && s.value > 0f && Recent(s.positiveDown);
        public bool GetButtonDown(string actionName) => GetButtonDown(Id(actionName));
        public bool GetButtonUp(int actionId) => Get(actionId) is ActionState s && !(s.value > 0f) && Recent(s.positiveUp);
        public bool GetButtonUp(string actionName) => GetButtonUp(Id(actionName));
        public bool GetNegativeButtonDown(int actionId) => Get(actionId) is ActionState s && s.value < 0f && Recent(s.negativeDown);
        public bool GetNegativeButtonDown(string actionName) => GetNegativeButtonDown(Id(actionName));
        public float GetAxis(int actionId) => Get(actionId)?.value ?? 0f;
        public float GetAxis(string actionName) => GetAxis(Id(actionName));

        // A mouse axis is already relative (a delta); other controllers give an absolute value, made
        // relative by the sensitivity per second.
        public float GetAxisRelative(string actionName, float absoluteToRelativeSensitivity)
        {
            float value = GetAxis(actionName);
            if (controllers.GetLastActiveController().type == ControllerType.Mouse)
                return value;
            return value * absoluteToRelativeSensitivity * Time.unscaledDeltaTime;
        }

        // Stand-in only: holds (true) or releases (false) a button action; an axis reads 1 or 0.
        public void SetButton(string actionName, bool pressed) => SetAxis(Id(actionName), pressed ? 1f : 0f);

        // Stand-in only: sets an axis action; above 0 it holds the button, below 0 the negative button.
        public void SetAxis(string actionName, float value) => SetAxis(Id(actionName), value);

        public void SetAxis(int actionId, float value)
        {
            if (!states.TryGetValue(actionId, out var s))
                states[actionId] = s = new ActionState();
            int frame = Time.frameCount;
            bool wasPositive = s.value > 0f, wasNegative = s.value < 0f;
            s.value = value;
            if (!wasPositive && value > 0f)
                s.positiveDown = frame;
            if (wasPositive && !(value > 0f))
                s.positiveUp = frame;
            if (!wasNegative && value < 0f)
                s.negativeDown = frame;
        }

        // Stand-in only: releases every button and axis at once, with no "up" frame; the keyboard is used
        // last again.
        public void ResetInput()
        {
            states.Clear();
            vibrations.Clear();
            controllers.ResetLastActiveController();
        }

        readonly Dictionary<int, (float level, float until)> vibrations = new Dictionary<int, (float, float)>();

        // Runs a rumble motor of the player's controllers at a level (0..1) for a time.
        public void SetVibration(int motorIndex, float motorLevel, float duration) =>
            vibrations[motorIndex] = (Mathf.Clamp01(motorLevel), Time.unscaledTime + duration);

        public sealed class ControllerHelper
        {
            readonly Dictionary<ControllerType, Controller> byType = new Dictionary<ControllerType, Controller>();
            readonly List<PlayerActiveControllerChangedDelegate> changed = new List<PlayerActiveControllerChangedDelegate>();
            readonly Player player;
            Controller last;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                last = Of(ControllerType.Keyboard);
            }

            Controller Of(ControllerType type)
            {
                if (!byType.TryGetValue(type, out var c))
                    byType[type] = c = new Controller(type, byType.Count);
                return c;
            }

            public Controller GetLastActiveController() => last;

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
            {
                if (callback != null && !changed.Contains(callback))
                    changed.Add(callback);
            }

            public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback) => changed.Remove(callback);

            // Stand-in only: the player now uses a controller of that type; on a change the callbacks are called.
            public void SetLastActiveController(ControllerType type)
            {
                var controller = Of(type);
                if (controller == last)
                    return;
                last = controller;
                foreach (var callback in changed.ToArray())
                    callback(player, controller);
            }

            internal void ResetLastActiveController() => last = Of(ControllerType.Keyboard);
        }
    }

    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public class Controller
    {
        internal Controller(ControllerType type, int id)
        {
            this.type = type;
            this.id = id;
            name = type.ToString();
        }

        public ControllerType type { get; }
        public int id { get; }
        public string name { get; }
    }
}
