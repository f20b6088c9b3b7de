using System;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Managed.DebugInfo;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A function that stands for more than one method (all the code of a module, ...), shown by
    /// a name made when it is created.
    /// </summary>
    public abstract class ReducedFunction : FunctionBase
    {
        private readonly FunctionType functionType;
        private string fullName;
        private MethodSourceInfo sourceInfo;

        internal ReducedFunction(MetadataImporter importer, FunctionType functionType, ModuleBase module, int token)
            : base((uint)token, module)
        {
            this.functionType = functionType;
        }

        protected void Initialize(string fullName, MethodSourceInfo sourceInfo)
        {
            this.fullName = fullName ?? string.Empty;
            this.sourceInfo = sourceInfo;
        }

        public FunctionType FunctionType
        {
            get { return functionType; }
        }

        public string FullName
        {
            get { return fullName; }
        }

        public override MethodSourceInfo SourceInfo
        {
            get { return sourceInfo; }
        }
    }
}
