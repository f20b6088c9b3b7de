/*
 * Start info for a Visual Studio project. The constructor fixes ProfilingType to
 * VisualStudioProject and passes a null name, so the base stores no path, then records the
 * project, the .NET Core flag and the deploy flag.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using GaltaVan.Profiler.VsIntegration.OutOfProc;

namespace GaltaVan.Profiler.VsIntegration.Serialization
{
	public class VsProjectProfileProcessStartInfo : ProfileProcessStartInfo
	{
		public VsProjectProfileProcessStartInfo()
        {
        }

        public VsProjectProfileProcessStartInfo(VsProject project, bool isDotNetCore, bool canDeploy) :
			base(ProfilingType.VisualStudioProject, null)
		{
			this.Project = project;
			this.IsDotNetCore = isDotNetCore;
			this.CanDeploy = canDeploy;
		}

		public VsProject Project { get; set; }

		[DefaultValue( null )]
		[DataMember( EmitDefaultValue = false )]
		public bool? CanDeploy { get; set; }
	}
}
