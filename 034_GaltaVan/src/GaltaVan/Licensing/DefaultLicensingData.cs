/*
 * Holds the fixed defaults that a licensing state is started or reset from: the evaluation day
 * count, the version a stored evaluation is compared with, a release date checked against
 * registration expiry, and the initial state value. The constructor sets all four values and the
 * setters are private, so an instance does not change after it is built.
 */
using System;

namespace GaltaVan.Licensing
{
    internal sealed class DefaultLicensingData
    {
        private int usageDays;
        private Version currentVersion;
        private DateTime releaseDate;
        private HJ initialState;

        internal DefaultLicensingData(int usageDays, Version version, DateTime releaseDate, HJ initialState)
        {
            DefaultEvaluationUsageDays = usageDays;
            CurrentVersion = version;
            ReleaseDate = releaseDate;
            InitialState = initialState;
        }

        internal int DefaultEvaluationUsageDays
        {
            get { return usageDays; }
            private set { usageDays = value; }
        }

        internal Version CurrentVersion
        {
            get { return currentVersion; }
            private set { currentVersion = value; }
        }

        internal DateTime ReleaseDate
        {
            get { return releaseDate; }
            private set { releaseDate = value; }
        }

        internal HJ InitialState
        {
            get { return initialState; }
            private set { initialState = value; }
        }
    }
}
