/*
 * Holds the service and storage settings for data contract serialization, which reads them from
 * the elements TranslationService and TranslationsStorage.
 */
using System.Runtime.Serialization;

namespace Fenleno.VaultTranslate.Framework
{
    [DataContract]
    public class VaultTranslateConfiguration
    {
        [DataMember(Order = 2, Name = "TranslationService")]
        public virtual ServiceConfiguration Service { get; set; }

        [DataMember(Order = 3, Name = "TranslationsStorage")]
        public virtual StorageConfiguration Storage { get; set; }
    }
}
