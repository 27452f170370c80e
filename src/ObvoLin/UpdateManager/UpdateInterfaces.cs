/*
 * Declares the hooks an update manager calls in place of Unity's own messages: awake, start with
 * its level, update, fixed and late update, level focus changes and level unload. Every hook
 * except IRequireLevelUnload also requires isActiveAndEnabled, which a MonoBehaviour implementer
 * satisfies with its built-in property.
 */
namespace ObvoLin.UpdateManager {
	public interface IRequireAwake {
		void GameAwake();
		bool isActiveAndEnabled { get; }
	}

	public interface IRequireFixedUpdate {
		void GameFixedUpdate();
		bool isActiveAndEnabled { get; }
	}

	public interface IRequireLateUpdate {
		void GameLateUpdate();
		bool isActiveAndEnabled { get; }
	}

	public interface IRequireLevelFocus {
		void OnLevelUnfocused(ILevel level);
		void OnLevelFocused(ILevel level);
		bool isActiveAndEnabled { get; }
	}

	public interface IRequireLevelUnload {
		void LevelWillUnload();
	}

	public interface IRequireStart {
		void GameStart(ILevel level);
		bool isActiveAndEnabled { get; }
	}

	public interface IRequireUpdate {
		void GameUpdate();
		bool isActiveAndEnabled { get; }
	}
}
