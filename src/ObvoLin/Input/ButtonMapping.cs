/*
 * Chooses the button-prompt mapping asset to use and turns action ids into sprite tags, sprites or
 * text. Awake copies the mappings assigned in the inspector into static fields and indexes
 * joystick mappings by hardware GUID, so the static lookups work only after an instance has
 * awakened. GetMapping picks the active mapping from a dev-mode platform override first, then from
 * player 0's last active Rewired controller, and otherwise uses the PC map for the current
 * keyboard layout. The SetForce methods change the shared override and tell InputWrapper that the
 * controller changed.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace ObvoLin.Input {
    public class ButtonMapping : MonoBehaviour {

        public enum KeyboardLayout
        {
            QWERTY, AZERTY
        }

        public enum DebugPlatformType {
            None, PC, Xbox, Switch, Playstation
        }

        public static KeyboardLayout keyboardLayout { get { return (KeyboardLayout)InputWrapper.keyboardLayout; } }
        /// <summary>
        /// Any layout value other than AZERTY gets the QWERTY map, including a value outside the
        /// enum.
        /// </summary>
        static JoystickButtonMapping GetPCMap(KeyboardLayout l) {
            switch (l) {
                default:
                case KeyboardLayout.QWERTY:
                    return defaultPCMap;
                case KeyboardLayout.AZERTY:
                    return azertyPCMap;
            }
        }

        /// <summary>
        /// Awake copies each inspector field into its static twin, so an instance that awakens
        /// later replaces them with its own assets.
        /// </summary>
        public JoystickButtonMapping DefaultPCMap;
        static JoystickButtonMapping defaultPCMap;
        public JoystickButtonMapping AzertyMap;
        static JoystickButtonMapping azertyPCMap;
        public JoystickButtonMapping[] JoystickDefs;
        /// <summary>
        /// Maps a controller's hardware type GUID to its mapping. Each GUID string of a mapping
        /// becomes a separate key.
        /// </summary>
        static Dictionary<System.Guid, JoystickButtonMapping> m_joystickDefs;
        public JoystickButtonMapping DefaultXBoxMap;
        static JoystickButtonMapping defaultXBoxMap;
        public JoystickButtonMapping DefaultSwitchMap;
        static JoystickButtonMapping defaultSwitchMap;
        public JoystickButtonMapping[] SwitchDefs;
        static Dictionary<System.Guid, JoystickButtonMapping> m_switchDefs;
        public JoystickButtonMapping DefaultPSMap;
        static JoystickButtonMapping defaultPSMap;

        /// <summary>
        /// GetMapping reads this only when RuntimeSettings.isDevMode is set. It holds one value, so
        /// forcing a platform replaces any platform forced before it.
        /// </summary>
        public static DebugPlatformType platformDebugType { get; protected set; }

        /// <summary>
        /// Passing false sets None whatever was forced, so SetForceXBox(false) also cancels a
        /// forced Playstation.
        /// </summary>
        public static void SetForceXBox(bool f) {
            platformDebugType = (f ? DebugPlatformType.Xbox : DebugPlatformType.None);
            InputWrapper.ForceControllerChanged();
        }
        public static void SetForcePS(bool f) {
            platformDebugType = (f ? DebugPlatformType.Playstation : DebugPlatformType.None);
            InputWrapper.ForceControllerChanged();
        }
        public static void SetForceSwitch(bool f) {
            platformDebugType = (f ? DebugPlatformType.Switch : DebugPlatformType.None);
            InputWrapper.ForceControllerChanged();
        }

        void Awake() {
            defaultPCMap = DefaultPCMap;
            azertyPCMap = AzertyMap;
            defaultXBoxMap = DefaultXBoxMap;
            defaultPSMap = DefaultPSMap;
            defaultSwitchMap = DefaultSwitchMap;
            ConfigureDefinitions(ref JoystickDefs, ref m_joystickDefs);
            ConfigureDefinitions(ref SwitchDefs, ref m_switchDefs);
            
            // PC Joystick
            m_joystickDefs = new Dictionary<System.Guid, JoystickButtonMapping>();
            foreach (JoystickButtonMapping mapping in JoystickDefs) {
                for (int i = 0; i < mapping.GuidStrings.Length; i++) {
                    m_joystickDefs.Add(new Guid(mapping.GuidStrings[i].GuidString), mapping);
                }
            }
        }

        /// <summary>
        /// Replaces the dictionary passed in rather than adding to it. A malformed GUID string
        /// throws FormatException and a GUID listed twice in the array throws ArgumentException,
        /// which ends Awake at that point.
        /// </summary>
        void ConfigureDefinitions(ref JoystickButtonMapping[] maps, ref Dictionary<System.Guid, JoystickButtonMapping> map) {
            map = new Dictionary<System.Guid, JoystickButtonMapping>();
            foreach (JoystickButtonMapping mapping in maps) {
                for (int i = 0; i < mapping.GuidStrings.Length; i++) {
                    map.Add(new Guid(mapping.GuidStrings[i].GuidString), mapping);
                }
            }
        }

        /// <summary>
        /// Replaces each "{n}" with the sprite tag for action n. Splitting on '}' removes every
        /// closing brace. For example, "Press {3} now" splits into "Press {3" and " now", and the
        /// first piece becomes "Press " followed by the tag. A piece whose text after '{' is not an
        /// integer is kept as it is, without its '}'.
        /// </summary>
        public static string SearchAndReplaceAllIds(string s) {
            string output = "";
            
            string[] split = s.Split('}');
            for (int i = 0; i < split.Length; i++) {
                if (split[i].Contains("{")) {
                    string temp = split[i].Substring(split[i].IndexOf("{") + 1);
                    int val;
                    if (Int32.TryParse(temp, out val)) {
                        output += split[i].Replace("{" + temp, GetSpriteTagForAction(val));
                    } else {
                        output += split[i];
                    }
                } else {
                    output += split[i];
                }
            }

            return output;
        }

        public static string GetSpriteTagForAction(int action) {
            return GetMapping().GetAction(action);
        }

        public static Sprite GetSpriteForAction(int action) {
            return GetMapping().GetActionSprite(action);
        }

        public static string GetTextRepresentationForAction(int action) {
            return GetMapping().GetTextRepresentation(action);
        }

        /// <summary>
        /// Dev-mode overrides are checked first. Otherwise a keyboard gives the PC map for the
        /// current layout, and a joystick gives the mapping registered for its hardware GUID.
        /// Everything else falls back to the PC map, including no active controller and a joystick
        /// that is not listed.
        /// </summary>
        public static JoystickButtonMapping GetMapping() {
            if (RuntimeSettings.isDevMode) {
                if(platformDebugType == DebugPlatformType.Playstation) {
                    return defaultPSMap;
                }

                if(platformDebugType == DebugPlatformType.Switch) {
                    return defaultSwitchMap;
                }

                if(platformDebugType == DebugPlatformType.Xbox) {
                    return defaultXBoxMap;
                }
            }

            Controller last = ReInput.players.GetPlayer(0).controllers.GetLastActiveController();
            if (last != null) {
                if (last.type == ControllerType.Keyboard) {
                    return GetPCMap(keyboardLayout);
                }
                if (last.type == ControllerType.Joystick) {
                    Joystick j = (last as Joystick);
                    JoystickButtonMapping val;
                    if (m_joystickDefs.TryGetValue(j.hardwareTypeGuid, out val)) {
                        return val;
                    }
                }

                return GetPCMap(keyboardLayout);
            }

            return GetPCMap(keyboardLayout);
        }


    }
}
