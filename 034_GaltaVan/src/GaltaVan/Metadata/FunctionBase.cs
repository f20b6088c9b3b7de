using System;
using System.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Managed.DebugInfo;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A function of a call stack frame: a managed method, or a reduced function standing for a
    /// module, a type or special frames. Known to the session by its id (Id).
    /// </summary>
    public abstract class FunctionBase
    {
        private readonly uint id;
        private readonly ModuleBase module;

        protected FunctionBase(uint id, ModuleBase module)
        {
            this.id = id;
            this.module = module;
        }

        /// <summary>
        /// The id of the function in the session.
        /// </summary>
        internal uint Id
        {
            get { return id; }
        }

        /// <summary>
        /// Whether this function stands for any run of frames (see SpecialFunction.SkippedFrames):
        /// matching may pass over frames while it is the function looked for.
        /// </summary>
        internal virtual bool MatchesAnyFrames
        {
            get { return false; }
        }

        /// <summary>
        /// Whether a function given in a call stack to match is to be taken as skipped frames.
        /// </summary>
        internal bool GL
        {
            get { return MatchesAnyFrames; }
        }

        public ModuleBase Module
        {
            get { return module; }
        }

        /// <summary>
        /// Where the source of the function is, or null when no symbols were found.
        /// </summary>
        public virtual MethodSourceInfo SourceInfo
        {
            get { return null; }
        }

        public virtual bool IsExternallyVisible
        {
            get { return false; }
        }

        public abstract string GetParametersString(SyntaxLanguage language);

        public abstract string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language);

        public override string ToString()
        {
            return ToString(null, FunctionStringOptions.Default, SyntaxLanguage.Default);
        }

        /// <summary>
        /// The name a module is shown by: its assembly's simple name for a managed module, else
        /// the file name of its path.
        /// </summary>
        public static string GetDisplayName(ModuleBase module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));

            ManagedModule managedModule = module as ManagedModule;
            if (managedModule != null && managedModule.Assembly != null)
                return managedModule.Assembly.AssemblyName.Name;

            return Path.GetFileName(module.FullyQualifiedName);
        }
    }
}
