/*
 * The storage accounts of the library. These values point at the storage emulator on this machine
 * (Azurite): its development account, whose name and key are public.
 */
namespace Exchange
{
    public static class Constants
    {
        public const string BlobStorageConnectionString = "UseDevelopmentStorage=true";

        public const string MediaServicesAccountName = "devstoreaccount1";

        public const string MediaServicesAccountKey =
            "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    }
}
