using System;
using System.Linq;

namespace GaltaVan.Metadata.Native
{
    /// <summary>
    /// A native function of an unmanaged module, such as a function that creates an unmanaged
    /// resource instance.
    /// </summary>
    public class NativeFunction : FunctionBase
    {
        private readonly string name;
        private readonly NativeParameterInfo[] parameters;

        internal NativeFunction(uint id, UnmanagedModule module, string name, NativeParameterInfo[] parameters)
            : base(id, module)
        {
            this.name = name;
            // A null array becomes an empty one, so the other members never see null and an empty
            // list prints as "()".
            this.parameters = parameters ?? new NativeParameterInfo[0];
        }

        public string Name
        {
            get { return this.name; }
        }

        public NativeParameterInfo[] GetParameters()
        {
            // Returns a copy, so callers cannot change the stored parameters.
            return (NativeParameterInfo[])this.parameters.Clone();
        }

        public override string GetParametersString(SyntaxLanguage language)
        {
            // The language argument has no effect here: only parameter names are listed, e.g. "(a,
            // b)".
            return "(" + string.Join(", ", this.parameters.Select(p => p.Name)) + ")";
        }

        public override string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language)
        {
            string text = this.name;
            if ((options & FunctionStringOptions.ParamList) != 0)
                text += GetParametersString(language);
            // The module prefix is added only when the option is set and Module is non-null, e.g.
            // "[m] f(a, b)".
            if ((options & FunctionStringOptions.ModuleName) != 0 && Module != null)
                text = "[" + GetDisplayName(Module) + "] " + text;
            return text;
        }
    }
}
