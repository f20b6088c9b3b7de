/*
 * Serializable description of a process to launch: file, arguments, working directory and
 * shell-execute flag. The DataContract serializer omits null strings and false, while
 * XmlSerializer uses DefaultValue to omit empty strings and false.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GaltaVan.Profiler.VsIntegration.Serialization
{
	[Serializable]
	[XmlType( Namespace = "http://schemas.profiler.example/memprofiler" )]
    [DataContract( Namespace="http://schemas.profiler.example/memprofiler" )]
	public class ConnectStartInfo
	{
		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string FileName { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string Arguments { get; set; }

		[DataMember( EmitDefaultValue = false )]
		[DefaultValue( "" )]
		public string WorkingDirectory { get; set; }

        [DataMember( EmitDefaultValue = false )]
		[DefaultValue( false )]
		public bool UseShellExecute { get; set; }
	}
}
