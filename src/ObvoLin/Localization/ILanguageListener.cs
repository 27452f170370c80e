/*
 * Callback for objects that react when the active language changes.
 */
namespace ObvoLin.Localization {
	public interface ILanguageListener {
		void LanguageChanged();
	}
}
