/*
 * Carries the fixed facts of one release: default evaluation day count, version, release date and
 * initial SV value, all set by the constructor and not writable from outside the class.
 */
namespace A
{
    internal sealed class ReleaseInfo
    {
        internal ReleaseInfo(int evaluationUsageDays, System.Version version, System.DateTime releaseDate, SV initialState)
        {
            DefaultEvaluationUsageDays = evaluationUsageDays;
            CurrentVersion = version;
            ReleaseDate = releaseDate;
            InitialState = initialState;
        }

        internal int DefaultEvaluationUsageDays { get; private set; }

        internal System.Version CurrentVersion { get; private set; }

        internal System.DateTime ReleaseDate { get; private set; }

        internal SV InitialState { get; private set; }
    }
}
