namespace ObvoLin.UpdateManager {
	/// <summary>
	/// The level passed to the start and focus hooks.
	/// </summary>
	public interface ILevel {
	}
}
