/*
 * XML-serializable process record: id, machine name, path, name, and the flags Is64Bit and
 * IsDotNet.
 */
using System;
using System.Xml.Serialization;
using System.Windows;

namespace GaltaVan.Profiler.VsIntegration.Serialization
{
	[Serializable]
	[XmlType( Namespace="http://schemas.profiler.example/memprofiler" )]
	public sealed class ProcessInfo
	{
		public int Pid;

		public string MachineName;

		public string ProcessPath;

		public string ProcessName;

		public bool Is64Bit;

		public bool IsDotNet;
	}
}
