/*
 * Command state returned by UpdateCommand: the command's ids plus optional checked, enabled,
 * visible and text values.
 */
using System;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	[DataContract]
	public class RemoteCommandData
	{
        [DataMember]
        public int CmdId;

        [DataMember]
        public Guid CmdSetId;

        [DataMember( EmitDefaultValue = false )]
        public bool? IsChecked;

        /// <summary>
        /// With EmitDefaultValue false, a false value is omitted, and the receiver reads the
        /// missing member as false.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public bool IsEnabled;

        [DataMember( EmitDefaultValue = false )]
        public bool IsVisible;

        [DataMember( EmitDefaultValue = false )]
        public string Text;
    }
}
