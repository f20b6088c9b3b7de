/*
 * Carries progress details as public mutable fields with no validation, so any holder can change
 * them. CurrentPercentageAssigned is a separate flag stored beside the nullable CurrentPercentage.
 */
using System;

namespace GaltaVan.Threading
{
    [System.Serializable]
    public class ProgressState
    {
        public int ExpectedDuration;
        public string WorkDescr;
        public string StepDescr;
        public int StepStartPercentage;
        public System.TimeSpan TicksSinceStart;
        public int ExpectedStepEndPercentage;
        public int? CurrentPercentage;
        public bool CurrentPercentageAssigned;
        public long ExpectedTotal;
        public long CurrentProgress;
        public ProgressType ProgressType;
        public bool AllowCancel;
    }
}
