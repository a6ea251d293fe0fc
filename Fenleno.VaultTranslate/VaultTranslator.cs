/*
 * Translates the entries of an XLIFF-style file through an IService, using an optional IStorage as
 * a cache read before and written after each service call. TranslateVault skips blank sources and
 * null results, writes each result into Target, flags it translated, then converts the input to
 * its simple form. Translate logs failures from storage, detection and the service rather than
 * letting them propagate.
 */
using System;
using System.Linq;
using System.IO;
using Fenleno.VaultTranslate.Models;
using Fenleno.VaultTranslate.Service;
using Fenleno.VaultTranslate.Storage;
using Serilog;

namespace Fenleno.VaultTranslate
{
  public class VaultTranslator
  {
    private readonly IStorage _storage;
    private readonly IService _service;

    public VaultTranslator(IService service, IStorage storage)
    {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _storage = storage ?? throw new ArgumentNullException(nameof(storage));
    }

    /// <summary>
    /// Without storage, _storage stays null and Translate skips both the cache lookup and the save.
    /// </summary>
    public VaultTranslator(IService service)
    {
      _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public Translations TranslateVault(ExtTranslations inputObj, bool checkLanguage)
    {
      foreach (var translation in inputObj.File.Body)
      {
        if (string.IsNullOrWhiteSpace(translation.Source)) continue;
        var newTarget = Translate(translation.Source, inputObj.File.SourceLanguage, inputObj.File.TargetLanguage, checkLanguage);
        if (newTarget == null) continue;
        translation.Target = newTarget;
        translation.Translated = 1;
      }

      return inputObj.ToSimpleTranslations();
    }

    public string Translate(string input, string srcLang, string targetLang, bool checkLanguage = false)
    {
      string translation = null;

      try
      {
        if (_storage != null)
          translation = _storage.GetTranslation(srcLang, targetLang, input);
      }
      catch (Exception e)
      {
        Log.Debug(e, "Error getting translation in {targetLang} language for input {input}. ", targetLang, input);
      }

      // A non-blank cached value wins, so the service is not called; a blank one is treated as a
      // miss.
      if (!string.IsNullOrWhiteSpace(translation))
        return translation;


      if (checkLanguage)
      {

        // check input language
        try
        {
          var detected = _service.DetectLanguages(input);
          // Rejects only when detection returns candidates and none equals srcLang exactly; e.g.
          // detected {"de","nl"} with srcLang "en" returns null and leaves that entry untouched.
          if (detected != null && detected.Any() && !detected.Contains(srcLang))
          {
            var firstDetected = detected.First();
            Log.Warning("Input {input} is not in expected language. Expected {expectedLang}, but was {actualLang}.", input, srcLang, firstDetected);
            return null;
          }
        }
        catch (Exception e)
        {
          Log.Warning(e, "Unable to detect language for input {input}.", input);
        }
      }



      try
      {
        // Same language ignoring case copies the input through unchanged; the result is still
        // saved to storage below.
        if (srcLang.ToLower() == targetLang.ToLower())
        {
          translation = input;
        }
        else
        {
          translation = _service.Translate(srcLang, targetLang, input);

        }
      }
      catch (Exception e)
      {
        Log.Warning(e, "Error translating input string {input} from {srcLang} to {targetLang}.", input, srcLang, targetLang);
        return null;
      }

      try
      {
        if (_storage != null)
          _storage.SaveTranslation(srcLang, targetLang, input, translation);
      }
      catch (Exception e)
      {
        Log.Warning(e, "Error saving translation {translation} for {targetLang} language. ", translation, targetLang);
        // A storage failure still returns the fresh translation.
        return translation;
      }

      return translation;
    }
  }
}
