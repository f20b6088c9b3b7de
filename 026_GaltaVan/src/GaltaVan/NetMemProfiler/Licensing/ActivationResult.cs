/*
 * Outcomes of a license activation: success, requests to change key or user, unregister or renew,
 * an invalid key, cancellation, or still in progress. The values are explicit, from 0 to 8.
 */
namespace GaltaVan.NetMemProfiler.Licensing
{
    public enum ActivationResult
    {
        None = 0,

        Activated = 1,

        ChangeKeyRequested = 2,

        ChangeUserRequested = 3,

        /// <summary>
        /// Unregister the current user. 
        /// </summary>
        UnregisterUserRequested = 4,

        RenewRequested = 5,

        InvalidRegistrationKey = 6,

        Cancelled = 7,

        InProgress = 8
    }
}
