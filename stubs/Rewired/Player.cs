// Stand-in for Rewired's Player: per-action button and axis state set by the host, assigned joysticks, last active controller, keyboard maps.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    public class Player
    {
        const float ButtonThreshold = 0.5f;

        /// <summary>
        /// The value takes effect in the frame after it is set (frame "changed"); until then the
        /// frames see the value before.
        /// </summary>
        class ActionState
        {
            public float value, before;
            public int changed;
            public List<InputActionSourceData> sources = new List<InputActionSourceData>();

            public float At(int frame)
            {
                return frame >= changed ? value : before;
            }
        }

        readonly Dictionary<int, ActionState> m_actions = new Dictionary<int, ActionState>();

        public int id { get; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }

        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        /// <summary>
        /// Host: sets an action's value (a button is 1 or 0) and the controllers it comes from. Reads see it from the next frame.
        /// </summary>
        public void SetAxis(int actionId, float value, params Controller[] sources)
        {
            ActionState s = State(actionId);
            int next = UnityEngine.Time.frameCount + 1;
            if (s.changed != next)
            {
                s.before = s.value;
                s.changed = next;
            }
            s.value = value;
            s.sources.Clear();
            if (value != 0)
            {
                foreach (Controller c in sources)
                {
                    s.sources.Add(new InputActionSourceData { controller = c });
                }
            }
        }

        public void SetButton(int actionId, bool pressed, params Controller[] sources)
        {
            SetAxis(actionId, pressed ? 1 : 0, sources);
        }

        /// <summary>
        /// True in the frame the action's value first reaches the positive button threshold.
        /// </summary>
        public bool GetButtonDown(int actionId)
        {
            ActionState s = State(actionId);
            int frame = UnityEngine.Time.frameCount;
            return s.At(frame) >= ButtonThreshold && s.At(frame - 1) < ButtonThreshold;
        }

        public bool GetNegativeButtonDown(int actionId)
        {
            ActionState s = State(actionId);
            int frame = UnityEngine.Time.frameCount;
            return s.At(frame) <= -ButtonThreshold && s.At(frame - 1) > -ButtonThreshold;
        }

        internal IList<InputActionSourceData> GetSources(int actionId)
        {
            return State(actionId).sources;
        }

        ActionState State(int actionId)
        {
            if (!m_actions.TryGetValue(actionId, out ActionState s))
            {
                m_actions[actionId] = s = new ActionState();
            }
            return s;
        }

        public class ControllerHelper
        {
            readonly Player m_player;
            readonly List<Joystick> m_joysticks = new List<Joystick>();
            readonly List<PlayerActiveControllerChangedDelegate> m_lastActiveChanged = new List<PlayerActiveControllerChangedDelegate>();
            Controller m_lastActive;

            public MapHelper maps { get; } = new MapHelper();
            public int joystickCount => m_joysticks.Count;
            public IList<Joystick> Joysticks => m_joysticks.AsReadOnly();

            internal ControllerHelper(Player player)
            {
                m_player = player;
            }

            internal void Add(Joystick j)
            {
                m_joysticks.Add(j);
            }

            internal void Remove(Joystick j)
            {
                m_joysticks.Remove(j);
                if (m_lastActive == j)
                {
                    SetLastActiveController(null);
                }
            }

            public Controller GetLastActiveController()
            {
                return m_lastActive;
            }

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate d)
            {
                m_lastActiveChanged.Add(d);
            }

            /// <summary>
            /// Host: the controller the player used last; the change delegates are told when it changes.
            /// </summary>
            public void SetLastActiveController(Controller c)
            {
                if (m_lastActive == c)
                {
                    return;
                }
                m_lastActive = c;
                foreach (var d in m_lastActiveChanged.ToArray())
                {
                    d(m_player, c);
                }
            }

            /// <summary>
            /// Keyboard maps by category and layout; a player starts with the "Default" layout of the "Default" category, enabled.
            /// </summary>
            public class MapHelper
            {
                readonly List<ControllerMap> m_maps = new List<ControllerMap> { new KeyboardMap { categoryName = "Default", layoutName = "Default" } };

                /// <summary>
                /// Loads an enabled map, replacing a loaded one of the same controller, category and layout.
                /// </summary>
                public void LoadMap<T>(int controllerId, string categoryName, string layoutName) where T : ControllerMap, new()
                {
                    var map = new T { controllerId = controllerId, categoryName = categoryName, layoutName = layoutName };
                    m_maps.RemoveAll(m => m.controllerType == map.controllerType && m.controllerId == controllerId && m.categoryName == categoryName && m.layoutName == layoutName);
                    m_maps.Add(map);
                }

                public void SetAllMapsEnabled(bool state, ControllerType controllerType)
                {
                    foreach (ControllerMap m in m_maps)
                    {
                        if (m.controllerType == controllerType)
                        {
                            m.enabled = state;
                        }
                    }
                }

                public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName, string layoutName)
                {
                    foreach (ControllerMap m in m_maps)
                    {
                        if (m.controllerType == controllerType && m.categoryName == categoryName && m.layoutName == layoutName)
                        {
                            m.enabled = state;
                        }
                    }
                }

                /// <summary>
                /// Host: the loaded maps of a controller type, to read back which are enabled.
                /// </summary>
                public IList<ControllerMap> GetMaps(ControllerType controllerType)
                {
                    return m_maps.FindAll(m => m.controllerType == controllerType);
                }
            }
        }
    }

    public struct InputActionSourceData
    {
        public Controller controller;
        public ControllerType controllerType => controller.type;
    }

    /// <summary>
    /// What an input event delivers: the player and action it is about.
    /// </summary>
    public struct InputActionEventData
    {
        public readonly int playerId;
        public readonly int actionId;

        public InputActionEventData(int playerId, int actionId)
        {
            this.playerId = playerId;
            this.actionId = actionId;
        }

        public IList<InputActionSourceData> GetCurrentInputSources()
        {
            return ReInput.players.GetPlayer(playerId).GetSources(actionId);
        }
    }
}
