using System;
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.LicensingService
{
    /// <summary>
    /// A named user of a licence, as the licensing service reports it.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.galtavan.se/LicenseManager/")]
    public class UserInfo
    {
        [XmlElement(IsNullable = true)]
        public int? Id { get; set; }

        public string Name { get; set; }

        public string EMail { get; set; }
    }
}
