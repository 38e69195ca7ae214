/*
 * Looks up display text by key and reports the current UI culture.
 */
namespace Framework {
    public interface ILanguageManager {
      string GetDisplayText(string key);
      string CurrentUICultureName { get; }
      bool CurrentUICultureIsGerman { get; }
      bool CurrentUICultureIsChinese { get; }

    }
}
