using System;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// The functions of frames that stand for no code: a run of skipped frames, the end of a
    /// truncated call stack, or frames merged into one.
    /// </summary>
    public sealed class SpecialFunction : FunctionBase
    {
        public static readonly SpecialFunction SkippedFrames = new SpecialFunction(uint.MaxValue, "[Skipped frame(s)]", true);

        public static readonly SpecialFunction TruncatedFunction = new SpecialFunction(uint.MaxValue - 1, "[Truncated call stack]", false);

        public static readonly SpecialFunction MergedFunction = new SpecialFunction(uint.MaxValue - 2, "[Merged frame(s)]", false);

        private readonly string name;
        private readonly bool matchesAnyFrames;

        private SpecialFunction(uint id, string name, bool matchesAnyFrames)
            : base(id, null)
        {
            this.name = name;
            this.matchesAnyFrames = matchesAnyFrames;
        }

        internal override bool MatchesAnyFrames
        {
            get { return matchesAnyFrames; }
        }

        public override string GetParametersString(SyntaxLanguage language)
        {
            return string.Empty;
        }

        public override string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language)
        {
            return name;
        }
    }
}
