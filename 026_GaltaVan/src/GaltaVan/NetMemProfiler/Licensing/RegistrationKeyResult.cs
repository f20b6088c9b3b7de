/*
 * Results of applying a registration key: success, evaluation extension outcomes, name mismatch,
 * upgrade needed, unknown or revoked key, service unavailability, or other.
 */
namespace GaltaVan.NetMemProfiler.Licensing
{
    internal enum RegistrationKeyResult
    {
        Success,
        EvaluationExtended,
        EvaluationExtensionIgnored,
        RegistrationNameMismatch,
        RequiresUpgrade,
        UnknownKey,
        ServiceUnavailable,
        UpgradeServiceUnavailable,
        LicenseRevoked,
        Other
    }
}
