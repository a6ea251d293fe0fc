/*
 * Builds a VaultTranslator from configuration. The storage section becomes an optional IStorage
 * and the service section becomes an IService, and the storage result picks which constructor is
 * used. Storage is resolved before the service, so a bad storage type throws before the service
 * section is read.
 */
using System;
using Fenleno.VaultTranslate.Storage.SqlServer;
using Fenleno.VaultTranslate.Service.MicrosoftTranslate;
using Fenleno.VaultTranslate.Storage;
using Fenleno.VaultTranslate.Service;

namespace Fenleno.VaultTranslate.Framework
{
    public static class VaultTranslateFramework
    {
        public static VaultTranslator CreateVautTranslator(VaultTranslateConfiguration config)
        {
            var storage = CreateStorage(config.Storage);
            var service = CreateService(config.Service);

            return storage == null
                ? new VaultTranslator(service)
                : new VaultTranslator(service, storage);
        }

        private static IStorage CreateStorage(StorageConfiguration config)
        {
            // A null config makes the switch value null, which matches no case and falls through
            // to the exception.
            switch (config?.Type)
            {
                case StorageType.None:
                    // Returning null makes CreateVautTranslator use the constructor that takes
                    // only the service.
                    return null;

                case StorageType.SqlServer:
                    return new SqlServerStorage(config.ConnectionString, config.Table);

                default:
                    throw new ArgumentException(string.Format("Unrecognized storage type: {0}.", config?.Type));
            }
        }

        private static IService CreateService(ServiceConfiguration config)
        {
            switch (config?.Type)
            {
                case ServiceType.MicrosoftTranslator:
                    return new MSTranslator(config.SecurityKey, config.Endpoint);

                default:
                    throw new ArgumentException(string.Format("Unrecognized service type: {0}.", config?.Type));
            }
        }
    }
}
