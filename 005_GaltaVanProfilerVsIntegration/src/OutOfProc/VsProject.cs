/*
 * Serializable pair of a project name and a project item name, both set by the constructor and
 * exposed as public fields.
 */
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	[DataContract]
	public class VsProject
	{
		public VsProject(string projectName, string projectItemName)
		{
			this.ProjectName = projectName;
			this.ProjectItemName = projectItemName;
		}

		[DataMember]
		public string ProjectName;

		[DataMember]
		public string ProjectItemName;
	}
}
