/*
 * Contract for a backend that translates text and detects its language.
 */
using System.Collections.Generic;

namespace Fenleno.VaultTranslate.Service
{
  public interface IService
  {
    string Translate(string from, string to, string inputText);

    IEnumerable<string> DetectLanguages(string inputText);
  }
}
