// Stand-in for Rewired's ReInput: the players, the connected controllers and the connect/disconnect events (the host connects joysticks).
using System;
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerHelper players { get; private set; } = new PlayerHelper();
        public static ControllerHelper controllers { get; private set; } = new ControllerHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        /// <summary>
        /// Host: back to a fresh start (player 0 with keyboard and mouse, no joysticks, no listeners).
        /// </summary>
        public static void Reset()
        {
            players = new PlayerHelper();
            controllers = new ControllerHelper();
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        public class PlayerHelper
        {
            readonly SortedDictionary<int, Player> m_players = new SortedDictionary<int, Player>();

            internal PlayerHelper()
            {
                GetPlayer(0);
            }

            internal IEnumerable<Player> All => m_players.Values;

            /// <summary>
            /// A player is made on first request.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                if (!m_players.TryGetValue(playerId, out Player p))
                {
                    m_players[playerId] = p = new Player(playerId);
                }
                return p;
            }
        }

        public class ControllerHelper
        {
            readonly List<Controller> m_controllers = new List<Controller>();
            int m_nextJoystickId;

            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();
            public IList<Controller> Controllers => m_controllers.AsReadOnly();

            internal ControllerHelper()
            {
                m_controllers.Add(Keyboard);
                m_controllers.Add(Mouse);
            }

            /// <summary>
            /// Host: plugs in a joystick, assigns it like AutoAssignJoysticks and raises ControllerConnectedEvent.
            /// </summary>
            public Joystick ConnectJoystick(Guid hardwareTypeGuid, bool supportsVibration)
            {
                var j = new Joystick(m_nextJoystickId++, hardwareTypeGuid, supportsVibration);
                m_controllers.Add(j);
                AutoAssignJoysticks();
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
                return j;
            }

            /// <summary>
            /// Host: unplugs a joystick; its player loses it (and its last active controller, if it was that one).
            /// </summary>
            public void DisconnectJoystick(Joystick j)
            {
                if (!m_controllers.Remove(j))
                {
                    return;
                }
                foreach (Player p in players.All)
                {
                    p.controllers.Remove(j);
                }
                ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
            }

            /// <summary>
            /// Each unassigned joystick goes to the first playing player without a joystick; the rest stay unassigned.
            /// </summary>
            public void AutoAssignJoysticks()
            {
                foreach (Controller c in m_controllers)
                {
                    if (c is Joystick j && !IsAssigned(j))
                    {
                        foreach (Player p in players.All)
                        {
                            if (p.isPlaying && p.controllers.joystickCount == 0)
                            {
                                p.controllers.Add(j);
                                break;
                            }
                        }
                    }
                }
            }

            static bool IsAssigned(Joystick j)
            {
                foreach (Player p in players.All)
                {
                    if (p.controllers.Joysticks.Contains(j))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
