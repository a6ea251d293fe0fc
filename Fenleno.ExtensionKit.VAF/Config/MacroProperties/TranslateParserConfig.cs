/*
 * Extends the per-parser switch with the settings the translation parser needs: a target language
 * and optional service and storage configurations. Equality and hashing combine the inherited
 * Enabled check with these three members, and PrimaryVaultLanguage reads a language code from a
 * vault independently of the stored settings.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    [DataContract]
    public class TranslateParserConfig : ParserConfig, IEquatable<TranslateParserConfig>
    {
        /// <summary>
        /// Orders 2 to 4 continue after the inherited Enabled member at Order 1.
        /// </summary>
        [DataMember(Order = 2, Name = "TranslationLanguage")]
        [JsonConfEditor(Label = "Translation language", HelpText = "Language to translate into")]
        public string VaultLanguage { get; set; }

        [DataMember(Order = 3, Name = "TranslationService")]
        [JsonConfEditor(Label = "Translation service", IsRequired = false, HelpText = "Translation service to use.")]
        public ServiceConfigurationExt Service { get; set; }
        
        [DataMember(Order = 4, Name = "TranslationsStorage")]
        [JsonConfEditor(Label = "Translation storage",
            IsRequired = false, HelpText = "Enable storage for caching and modification of translations.")]
        public StorageConfigurationExt Storage { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as TranslateParserConfig);
        }

        public bool Equals(TranslateParserConfig other)
        {
            // base.Equals with this typed argument resolves to ParserConfig.Equals(ParserConfig),
            // comparing Enabled; language strings compare ordinally and case-sensitively, so "en"
            // and "EN" differ.
            return other != null &&
                   base.Equals(other) &&
                   VaultLanguage == other.VaultLanguage &&
                   EqualityComparer<ServiceConfigurationExt>.Default.Equals(Service, other.Service) &&
                   EqualityComparer<StorageConfigurationExt>.Default.Equals(Storage, other.Storage);
        }

        public override int GetHashCode()
        {
            var hashCode = -69497631;
            // Mixing in the base hash of Enabled keeps hashing consistent with Equals; a null
            // VaultLanguage, Service or Storage contributes 0.
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(VaultLanguage);
            hashCode = hashCode * -1521134295 + EqualityComparer<ServiceConfigurationExt>.Default.GetHashCode(Service);
            hashCode = hashCode * -1521134295 + EqualityComparer<StorageConfigurationExt>.Default.GetHashCode(Storage);
            return hashCode;
        }

        public string PrimaryVaultLanguage(Vault vault)
        {
            // Takes the code of the first vault language; the ?. chain turns a null vault, null
            // collection or empty list into null instead of throwing, and a null or blank code
            // then falls back to "en".
            var lang = vault?.VaultLanguages?.Cast<Language>()?.FirstOrDefault()?.LanguageCode;

            if (string.IsNullOrWhiteSpace(lang))
            {
                lang = "en";
            }

            return lang;
        }

        public static bool operator ==(TranslateParserConfig left, TranslateParserConfig right)
        {
            return EqualityComparer<TranslateParserConfig>.Default.Equals(left, right);
        }
        public static bool operator !=(TranslateParserConfig left, TranslateParserConfig right)
        {
            return !(left == right);
        }
    }
}
