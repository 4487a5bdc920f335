// Stand-in for Rewired's ReInput, the entry of the Rewired input system (Guavaman, not rebuilt).
using System;
using System.Collections.Generic;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public class InputAction
    {
        public InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
        public string name { get; }
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();

        /// <summary>
        /// In this stub isReady turns true only when AddPlayer or AddAction runs and false again on
        /// Clear, and AddJoystick leaves it as it is; Rewired sets it once its Input Manager has
        /// initialized.
        /// </summary>
        public static bool isReady { get; private set; }

        // Set-up outside Rewired's names: what its Input Manager asset holds in a real scene.
        public static Player AddPlayer(string name)
        {
            var player = new Player(players.list.Count, name);
            players.list.Add(player);
            isReady = true;
            return player;
        }

        public static InputAction AddAction(int id, string name)
        {
            var action = new InputAction(id, name);
            mapping.list.Add(action);
            isReady = true;
            return action;
        }

        public static Joystick AddJoystick(bool supportsVibration, params ControllerExtensions.ControllerExtension[] extensions)
        {
            var joystick = new Joystick(supportsVibration, extensions);
            controllers.list.Add(joystick);
            return joystick;
        }

        public static void Clear()
        {
            players.list.Clear();
            mapping.list.Clear();
            controllers.list.Clear();
            isReady = false;
        }

        public class PlayerHelper
        {
            internal readonly List<Player> list = new List<Player>();

            public int playerCount => list.Count;
            public IList<Player> Players => list.AsReadOnly();

            public Player GetPlayer(int playerId)
            {
                return playerId >= 0 && playerId < list.Count ? list[playerId] : null;
            }

            public Player GetPlayer(string name)
            {
                return list.Find(p => p.name == name);
            }
        }

        public class MappingHelper
        {
            internal readonly List<InputAction> list = new List<InputAction>();

            public IList<InputAction> Actions => list.AsReadOnly();

            public InputAction GetAction(int actionId)
            {
                return list.Find(a => a.id == actionId);
            }

            public InputAction GetAction(string name)
            {
                return list.Find(a => a.name == name);
            }
        }

        public class ControllerHelper
        {
            internal readonly List<Joystick> list = new List<Joystick>();

            public int joystickCount => list.Count;
            public IList<Joystick> Joysticks => list.AsReadOnly();
        }
    }
}
