/*
 * Holds a read-only snapshot of a unit of work's progress: its work and step descriptions, overall
 * and step percentages, the kind of progress, and whether cancelling is allowed. Instances can
 * only be built through the internal constructors, and every value is exposed through a getter
 * with no setter.
 */
using System;

namespace GaltaVan.Threading
{
    [System.Serializable]
    public sealed class ProfilerProgress
    {
        private string m_workDescr;

        private string m_stepDescr;

        private int m_progressPercentage;

        private int m_stepPercentage;

        private ProgressType m_progressType;

        private bool m_allowCancel;

        /// <summary>
        /// Both percentages stay at zero and the step description stays null, which StepDescription
        /// reports as an empty string.
        /// </summary>
        internal ProfilerProgress(string workDescr, ProgressType progressType, bool allowCancel)
        {
            m_workDescr = workDescr;
            m_progressType = progressType;
            m_allowCancel = allowCancel;
        }

        /// <summary>
        /// Giving an overall percentage with a step description marks the progress as Estimated.
        /// The constructors that take a percentage without a step description, or that also take a
        /// step percentage, mark it as Known.
        /// </summary>
        internal ProfilerProgress(string workDescr, string stepDescr, int progressPercentage, bool allowCancel)
        {
            m_workDescr = workDescr;
            m_stepDescr = stepDescr;
            m_progressPercentage = progressPercentage;
            m_progressType = ProgressType.Estimated;
            m_allowCancel = allowCancel;
        }

        internal ProfilerProgress(string workDescr, string stepDescr, ProgressType progressType, bool allowCancel)
        {
            m_workDescr = workDescr;
            m_stepDescr = stepDescr;
            m_progressType = progressType;
            m_allowCancel = allowCancel;
        }

        /// <summary>
        /// The step percentage is kept apart from the overall one, and the code does not check that
        /// either lies between 0 and 100.
        /// </summary>
        internal ProfilerProgress(string workDescr, string stepDescr, int progressPercentage, int stepPercentage, bool allowCancel)
        {
            m_workDescr = workDescr;
            m_stepDescr = stepDescr;
            m_progressPercentage = progressPercentage;
            m_stepPercentage = stepPercentage;
            m_progressType = ProgressType.Known;
            m_allowCancel = allowCancel;
        }

        /// <summary>
        /// Only the overall percentage is given, so StepPercentage reads zero and StepDescription
        /// reads empty.
        /// </summary>
        internal ProfilerProgress(string workDescr, int progressPercentage, bool allowCancel)
        {
            m_workDescr = workDescr;
            m_progressPercentage = progressPercentage;
            m_progressType = ProgressType.Known;
            m_allowCancel = allowCancel;
        }

        public string WorkDescription
        {
            get => m_workDescr;
        }

        public string StepDescription
        {
            get
            {
                return m_stepDescr ?? "";
            }
        }

        public int ProgressPercentage
        {
            get => m_progressPercentage;
        }

        public int StepPercentage
        {
            get => m_stepPercentage;
        }

        public ProgressType ProgressType
        {
            get => m_progressType;
        }

        public bool AllowCancel
        {
            get => m_allowCancel;
        }
    }
}
