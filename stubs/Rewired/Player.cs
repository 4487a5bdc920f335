// Stand-in for Rewired's Player: one player's actions, controllers and maps (Guavaman Rewired, not rebuilt).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        /// <summary>
        /// These times are fixed here, where Rewired takes the short and long press times from each
        /// action's Input Behavior.
        /// </summary>
        const float ShortPressTime = 0.25f;
        const float LongPressTime = 1f;

        class ActionState
        {
            public bool down;
            public float axis;
            public bool now;
            public bool before;
            public int frame = -1;
            public float pressTime;
            public float heldFor;
        }

        readonly Dictionary<int, ActionState> actions = new Dictionary<int, ActionState>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper();
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        // Input set by the example or a test, outside Rewired's names; read back through Rewired's calls.
        public void SetButton(int actionId, bool down)
        {
            Raw(actionId).down = down;
        }

        public void SetButton(string action, bool down)
        {
            SetButton(IdOf(action), down);
        }

        public void SetAxis(int actionId, float value)
        {
            Raw(actionId).axis = value;
        }

        public void SetAxis(string action, float value)
        {
            SetAxis(IdOf(action), value);
        }

        public bool GetButton(int actionId)
        {
            return Read(actionId).now;
        }

        public bool GetButtonDown(int actionId)
        {
            var s = Read(actionId);
            return s.now && !s.before;
        }

        public bool GetButtonUp(int actionId)
        {
            var s = Read(actionId);
            return !s.now && s.before;
        }

        public bool GetButtonLongPress(int actionId)
        {
            var s = Read(actionId);
            return s.now && Time.unscaledTime - s.pressTime >= LongPressTime;
        }

        public bool GetButtonShortPressUp(int actionId)
        {
            var s = Read(actionId);
            return !s.now && s.before && s.heldFor >= ShortPressTime;
        }

        public float GetAxisRaw(int actionId)
        {
            return Read(actionId).axis;
        }

        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
        {
            // userAssignableMapsOnly is ignored, so every map added through AddMapFromXml is
            // returned, whereas Rewired leaves out maps the user can't assign when it is true.
            return new PlayerSaveData(controllers.maps.list);
        }

        static int IdOf(string action)
        {
            var found = ReInput.mapping.GetAction(action);
            if (found == null)
            {
                throw new ArgumentException("No Rewired action named " + action);
            }
            return found.id;
        }

        ActionState Raw(int actionId)
        {
            if (!actions.TryGetValue(actionId, out var s))
            {
                s = new ActionState();
                actions[actionId] = s;
            }
            return s;
        }

        // Rewired updates input once a frame: the first read in a frame takes what was set since the last read.
        ActionState Read(int actionId)
        {
            var s = Raw(actionId);
            if (s.frame != Time.frameCount)
            {
                s.frame = Time.frameCount;
                s.before = s.now;
                s.now = s.down || s.axis != 0f;
                if (s.now && !s.before)
                {
                    s.pressTime = Time.unscaledTime;
                }
                else if (!s.now && s.before)
                {
                    s.heldFor = Time.unscaledTime - s.pressTime;
                }
            }
            return s;
        }

        public class ControllerHelper
        {
            readonly List<Controller> list = new List<Controller>();
            Controller lastActive;

            public MapHelper maps { get; } = new MapHelper();
            public bool hasKeyboard { get; set; }
            public int joystickCount => Joysticks.Count;

            public IList<Joystick> Joysticks
            {
                get
                {
                    var joysticks = new List<Joystick>();
                    foreach (var c in list)
                    {
                        if (c is Joystick j)
                        {
                            joysticks.Add(j);
                        }
                    }
                    return joysticks.AsReadOnly();
                }
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (removeFromOtherPlayers)
                {
                    foreach (var p in ReInput.players.list)
                    {
                        p.controllers.RemoveController(controller);
                    }
                }
                if (!list.Contains(controller))
                {
                    list.Add(controller);
                }
                lastActive = controller;
            }

            public bool RemoveController(Controller controller)
            {
                if (lastActive == controller)
                {
                    lastActive = null;
                }
                return list.Remove(controller);
            }

            // The controller last given to this player stands for the one that last gave input.
            public Controller GetLastActiveController()
            {
                return lastActive;
            }
        }

        public class MapHelper
        {
            internal readonly List<ControllerMapSaveData> list = new List<ControllerMapSaveData>();

            public void AddMapFromXml(ControllerType controllerType, int controllerId, string xmlString)
            {
                // controllerId is ignored: the map is only kept for save data, not loaded into a
                // controller as Rewired does.
                list.Add(new ControllerMapSaveData(controllerType, new ControllerMap(xmlString)));
            }
        }
    }

    public class ControllerMap
    {
        readonly string xml;

        public ControllerMap(string xml)
        {
            this.xml = xml;
        }

        public string ToXmlString()
        {
            return xml;
        }
    }

    public class ControllerMapSaveData
    {
        public ControllerMapSaveData(ControllerType controllerType, ControllerMap map)
        {
            this.controllerType = controllerType;
            this.map = map;
        }

        public ControllerType controllerType { get; }
        public ControllerMap map { get; }
    }

    public class PlayerSaveData
    {
        readonly List<ControllerMapSaveData> maps;

        public PlayerSaveData(IEnumerable<ControllerMapSaveData> maps)
        {
            this.maps = new List<ControllerMapSaveData>(maps);
        }

        public IEnumerable<ControllerMapSaveData> AllControllerMapSaveData => maps;
    }
}
