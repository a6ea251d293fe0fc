/*
 * Contract for a translation store keyed by both languages and the original text.
 */
namespace Fenleno.VaultTranslate.Storage
{
  public interface IStorage
  {
    void SaveTranslation(string originalLang, string translationLang, string originalText, string translatedText);

    string GetTranslation(string originalLang, string translationLang, string text);
  }
}
