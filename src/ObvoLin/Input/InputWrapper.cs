/*
 * Wraps input player 0 from the input library in static state for other code to read: the
 * last-used controller family, keyboard layout, connection status and rumble playback. Awake keeps
 * the first instance and builds a table from hardware GUID to controller family. Start fetches the
 * player, subscribes to controller changes and sets the starting family. Every family change
 * raises OnControllerTypeChanged. VibrateController filters requests by group priority, registers
 * a reference and runs a coroutine on the stored instance that drives the motors from the
 * RumbleData curve, then unregisters the reference when playback ends.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Rewired;

namespace ObvoLin.Input
{
	public class InputWrapper : MonoBehaviour
	{
		/// <summary>
		/// Null until Start runs; SetKeyboardMap and VibrateController dereference it.
		/// </summary>
		public static Player player { get; private set; }
		public static bool lastUsedKeyboard { get; private set; }
		public static bool hasControllerConnected { get; private set; }
		/// <summary>
		/// These return fixed values, so the coroutine's paused branch is never taken and the
		/// vibration-off check never blocks.
		/// </summary>
		private static bool gamePaused { get { return false; } }
		private static bool vibrationOn { get { return true; } }
		public static JoystickType lastUsedControllerType { get; private set; } = JoystickType.None;

		public enum JoystickType
		{
			None,
			Keyboard,
			XBox,
			Playstation,
			Switch
		}

		public enum KeyboardLayout
		{
			QWERTY,
			AZERTY
		}

		public delegate void OnControllerTypeChangedDelegate();
		public static event OnControllerTypeChangedDelegate OnControllerTypeChanged;
		static InputWrapper m_instance = null;

		void Awake()
		{
			// Only the first instance is kept as the coroutine host, but each Awake rebuilds the
			// shared static lookup table.
			if(m_instance == null)
			{
				m_instance = this;
			}
			// Maps a joystick's hardware type GUID to its family; any GUID not listed is treated
			// as XBox in OnLastControllerChanged.
			m_controllerLookup = new Dictionary<System.Guid, JoystickType>();
			m_controllerLookup.Add(new System.Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115"), JoystickType.XBox);
			m_controllerLookup.Add(new System.Guid("19002688-7406-4f4a-8340-8d25335406c8"), JoystickType.XBox);
			m_controllerLookup.Add(new System.Guid("28e8a061-b376-4f1d-b6c6-6ca4a406059c"), JoystickType.XBox);
			m_controllerLookup.Add(new System.Guid("04c23ab3-2b99-4404-a5c4-f0df7e62938f"), JoystickType.XBox);
			m_controllerLookup.Add(new System.Guid("c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb"), JoystickType.Playstation);
			m_controllerLookup.Add(new System.Guid("c309ca09-51d6-4458-aca5-f506f5a8c1e2"), JoystickType.Playstation);
			m_controllerLookup.Add(new System.Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed"), JoystickType.Playstation);
			m_controllerLookup.Add(new System.Guid("cd9718bf-a87a-44bc-8716-60a0def28a9f"), JoystickType.Playstation);
		}
	

		void Start()
		{
			player = ReInput.players.GetPlayer(0);
			player.controllers.AddLastActiveControllerChangedDelegate(OnLastControllerChanged);

			ReInput.ControllerConnectedEvent += ControllerConnected;
			ReInput.ControllerDisconnectedEvent += ControllerDisconnected;

			// The first joystick decides the starting family, and that call also raises
			// OnControllerTypeChanged; with no joystick the family starts as Keyboard.
			lastUsedControllerType = JoystickType.None;
			hasControllerConnected = player.controllers.joystickCount > 0;

			if(hasControllerConnected)
			{
				OnLastControllerChanged(player, player.controllers.Joysticks[0]);
			}
			else
			{
				lastUsedControllerType = JoystickType.Keyboard;
			}
		}

		public static KeyboardLayout keyboardLayout { get; private set; }
		public static void SetKeyboardMap(KeyboardLayout l)
		{
			// keyboardLayout starts at QWERTY, the enum's first value, so asking for QWERTY first
			// does nothing. A change loads the chosen map, disables every keyboard map and then
			// enables only the chosen one, so a single layout stays active.
			if(keyboardLayout != l)
			{
				// QWERTY maps to the layout named "Default".
				string layoutName = l == KeyboardLayout.QWERTY ? "Default" : "AZERTY";

				player.controllers.maps.LoadMap<KeyboardMap>(0, "Default", layoutName);
				player.controllers.maps.SetAllMapsEnabled(false, ControllerType.Keyboard);
				player.controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard, "Default", layoutName);

				keyboardLayout = l;
				if(OnControllerTypeChanged != null)
					OnControllerTypeChanged();
			}
		}

		void ControllerConnected(ControllerStatusChangedEventArgs a)
		{
			// Connection state is recounted from the player's joysticks on every connect and
			// disconnect.
			hasControllerConnected = player.controllers.joystickCount > 0;
			CheckForPrimaryController();
		}
		void ControllerDisconnected(ControllerStatusChangedEventArgs a)
		{
			hasControllerConnected = player.controllers.joystickCount > 0;
			CheckForPrimaryController();
		}


		static int m_primaryControllerID = -1;

		public static int primaryControllerID { get { return m_primaryControllerID; } }
		public static void SetPrimaryController(Rewired.InputActionEventData d)
		{
			// The first joystick found among an action's input sources becomes the primary
			// controller; once the ID is set, later calls return at once.
			if(m_primaryControllerID >= 0)
				return;
			var sources = d.GetCurrentInputSources();
			for(int i = 0; i < sources.Count; i++)
			{
				if(sources[i].controllerType == ControllerType.Joystick)
				{
					m_primaryControllerID = sources[i].controller.identifier.controllerId;
					return;
				}
			}
		}

		static void SetEnabledController(int id)
		{
			for(int i = 0; i < ReInput.controllers.Controllers.Count; i++)
			{
				// Enables only the controller whose ID matches and disables every other controller
				// in the list.
				ReInput.controllers.Controllers[i].enabled = ReInput.controllers.Controllers[i].identifier.controllerId == id;
			}
		}

		static void CheckForPrimaryController()
		{
		}

		void LateUpdate()
		{
		}

		public static bool isConnectedControllerValid()
		{
			return hasControllerConnected;
		}

		static Dictionary<System.Guid,JoystickType> m_controllerLookup;

		void OnLastControllerChanged(Player player, Controller controller)
		{
			if(controller == null)
				return;
				
			// Only a keyboard sets lastUsedKeyboard. Any other non-joystick controller still maps
			// to the Keyboard family below, but leaves this false.
			lastUsedKeyboard = controller.type == ControllerType.Keyboard;

			JoystickType type;
			if(controller is Joystick)
			{
				Joystick j = controller as Joystick;
				if(m_controllerLookup.TryGetValue(j.hardwareTypeGuid, out type) == false)
				{
					type = JoystickType.XBox;
				}
			}
			else
			{
				type = JoystickType.Keyboard;
			}

			lastUsedControllerType = type;

			if(OnControllerTypeChanged != null)
				OnControllerTypeChanged();
		}

		public static void DebugCameraEnabled(bool e)
		{
			// Toggles whether input player 1 is playing, then asks the library to auto-assign
			// joysticks again.
			ReInput.players.GetPlayer(1).isPlaying = e;
			ReInput.controllers.AutoAssignJoysticks();
		}

		/// <summary>
		/// Handle for one rumble request. Setting ShouldPlay to false makes its coroutine stop the
		/// motors and unregister it after the current frame.
		/// </summary>
		public class ControllerVibrationReference
		{
			public Controller controller;
			public Joystick joystick;
			public RumbleData data;
			public bool ShouldPlay;

			private bool m_switchVib;
			public bool switchVib { get { return m_switchVib; } }
			private bool paused;

			public bool isValid()
			{
				return joystick != null;
			}
			public void SetVibration(RumbleData d)
			{
				data = d;
				// Clearing m_switchVib lets SetVibration(l, r) and StopVibration reach the
				// joystick.
				m_switchVib = false;

				StartVibration();
			}

			public void SetVibration(float l, float r)
			{
				if(m_switchVib)
					return;
				if(joystick != null)
					joystick.SetVibration(l, r);
			}
			public void StartVibration()
			{
			}
			public void PauseVibration(bool p)
			{
				// Pause state is tracked only for switchVib references; asking for the state they
				// already have is ignored.
				if(!m_switchVib)
					return;
				if(p == paused)
					return;

				paused = p;
			}

			public void StopVibration()
			{
				ShouldPlay = false;
				if(!m_switchVib && joystick != null)
				{
					joystick.StopVibration();
				}
			}
		}
		
		static List<ControllerVibrationReference> vibrationReference = new List<ControllerVibrationReference>();

		public static void StopVibrateController()
		{
			// Stopping clears ShouldPlay, so each running coroutine ends after its current frame;
			// its later Remove then finds nothing because the list was already cleared.
			for(int i = 0; i < vibrationReference.Count; i++)
			{
				vibrationReference[i].StopVibration();
			}
			vibrationReference.Clear();
		}
		public static  ControllerVibrationReference VibrateController(RumbleData data)
		{
			return VibrateController(data, data.Time);
		}

		static bool ShouldPlay(RumbleData d)
		{
			for(int i = 0; i < vibrationReference.Count; i++)
			{
				// A request is blocked only by an active one in the same group with a higher
				// Priority, and the active one keeps playing. In group 2 with priority 5 active, a
				// new priority 3 returns null, while a new priority 5 plays.
				if(d.RumbleGroup == vibrationReference[i].data.RumbleGroup
					&& d.Priority < vibrationReference[i].data.Priority)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null when vibration is off, the request is blocked or there is no active
		/// controller. For a controller that can't vibrate it returns a reference with no joystick
		/// and ShouldPlay false, and does not register it.
		/// </summary>
		public static ControllerVibrationReference VibrateController(RumbleData data, float time)
		{
			if(vibrationOn == false)
				return null;
			if(ShouldPlay(data) == false)
				return null;
			var active = player.controllers.GetLastActiveController();
			if(active == null)
				return null;
			ControllerVibrationReference cref = new ControllerVibrationReference();
			cref.controller = active;
			cref.ShouldPlay = false;
			if(active.type == ControllerType.Joystick)
			{
				Joystick j = active as Joystick;
				if(j.supportsVibration == true)
				{
					cref.joystick = j;
					cref.ShouldPlay = true;
					cref.SetVibration(data);
					vibrationReference.Add(cref);
					// The coroutine runs on the instance stored by Awake, so Awake must have run
					// first.
					m_instance.StartCoroutine(m_instance.VibrateController(cref, data, time));
				}
			}
			return cref;
		}

		/// <summary>
		/// Each frame sets the motors from the curve at elapsed time t, or to zero when paused,
		/// then waits for the end of the frame. It exits early if the joystick is gone or
		/// ShouldPlay was cleared; otherwise it runs until t reaches time, then stops the motors
		/// and unregisters the reference.
		/// </summary>
		IEnumerator VibrateController(ControllerVibrationReference cref, RumbleData data, float time)
		{
			float t = 0;
			if(cref.switchVib)
			{
				// A switchVib reference that doesn't loop is unregistered at once without driving
				// the motors.
				if(cref.data.IsLooped == false)
				{
					vibrationReference.Remove(cref);
					yield break;
				}
			}
			while(t < time)
			{
				if(cref.isValid() == false)
				{
					cref.StopVibration();
					vibrationReference.Remove(cref);
					yield break;
				}

				if(cref.data.Pausable == true && gamePaused == true)
				{
					if(cref.switchVib)
					{
						cref.PauseVibration(true);
					}
					else
					{
						cref.SetVibration(0, 0);
					}
				}
				else
				{
					if(cref.switchVib)
					{
						cref.PauseVibration(false);
					}
					else
					{
						float l, r;
						cref.data.GetIntensity(t, out l, out r);
						cref.SetVibration(l,r);
					}
				}
				yield return new WaitForEndOfFrame();
				if(cref.ShouldPlay == false)
				{
					cref.StopVibration();
					vibrationReference.Remove(cref);
					yield break;
				}
				// Pausable rumble advances on scaled time, so a time scale of 0 freezes it; other
				// rumble uses unscaled time.
				t += cref.data.Pausable ? Time.deltaTime : Time.unscaledDeltaTime;
			}
			cref.StopVibration();
			vibrationReference.Remove(cref);
		}

		/// <summary>
		/// Raises the change event without changing any state, so listeners can refresh on demand.
		/// </summary>
		public static void ForceControllerChanged()
		{
			if(OnControllerTypeChanged != null)
				OnControllerTypeChanged();
		}
	}

}
