/*
 * Options around license renewal: purchase a renewal or upgrade, enter an extension, key or
 * confirmation ID, evaluate an edition, decline, or pending states. The values are explicit, from
 * 0 to 11.
 */
namespace GaltaVan.NetMemProfiler.Licensing.ViewModels
{
    public enum RenewSelection
    {
        None = 0,

        PurchaseRenewal = 1,

        PurchaseUpgrade = 2,

        EnterExtension = 3,

        EvaluateEnterprise = 4,

        EvaluateProfessional = 5,

        EvaluateStandard = 6,

        EnterRegistrationKey = 7,

        NoRenewal = 8,

        NeedExtensionLetter = 9,

        PendingPurchase = 10,

        EnterConfirmationId = 11
    }
}
