using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace GaltaVan.NetMemProfiler.LicensingService
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.galtavan.se/LicenseManager/")]
    public enum UpgradeResult
    {
        /// <remarks/>
        Success,

        /// <remarks/>
        InvalidKey,

        /// <remarks/>
        MismatchedProduct,

        /// <remarks/>
        MismatchedLicenseCount,

        /// <remarks/>
        AlreadyUpgraded,

        /// <remarks/>
        Unused,

        /// <remarks/>
        InvalidVersion,
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.galtavan.se/LicenseManager/")]
    public enum LicensingErrorCode
    {
        /// <remarks/>
        Success,

        /// <remarks/>
        InvalidRegistrationName,

        /// <remarks/>
        InvalidRegistrationKey,

        /// <remarks/>
        InvalidUser,

        /// <remarks/>
        TooManyUsers,

        /// <remarks/>
        TooRecentUserRegistration,

        /// <remarks/>
        ExtensionAlreadyUsed,

        /// <remarks/>
        ExtensionMismatch,

        /// <remarks/>
        ClientChangePrevented,

        /// <remarks/>
        Revoked,

        /// <remarks/>
        Internal,

        /// <remarks/>
        ExtensionLicenseCountMismatch,
    }

}
