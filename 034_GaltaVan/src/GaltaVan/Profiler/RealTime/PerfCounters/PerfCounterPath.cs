using System;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    /// <summary>
    /// A performance counter path, "\\machine\category(instance)\counter", where the machine part is
    /// optional. No instance part means a single-instance counter; the instance "*" (the counter
    /// path of an instanced counter) an instanced counter with no instance chosen; the instance
    /// "__process__" the counter's instance of each profiled process.
    /// </summary>
    public class PerfCounterPath
    {
        private const string ProcessInstance = "__process__";

        private const string AnyInstance = "*";

        private readonly string machine;

        private readonly string category;

        private readonly string counter;

        private PerfCounterPath(string machine, string category, string instance, string counter, PerfCounterInstanceType instanceType)
        {
            this.machine = machine;
            this.category = category;
            this.Instance = instance;
            this.counter = counter;
            this.InstanceType = instanceType;
        }

        public PerfCounterInstanceType InstanceType { get; }

        /// <summary>
        /// The instance name; null for a single-instance counter or when no instance is chosen.
        /// </summary>
        public string Instance { get; }

        /// <summary>
        /// The path of the counter itself, without the chosen instance.
        /// </summary>
        public string CounterPath
        {
            get { return this.Format(this.InstanceType == PerfCounterInstanceType.Single ? null : AnyInstance); }
        }

        /// <summary>
        /// The path of the counter's instance.
        /// </summary>
        public string InstancePath
        {
            get
            {
                if (this.InstanceType == PerfCounterInstanceType.Single)
                    return this.Format(null);
                return this.Format(this.Instance ?? AnyInstance);
            }
        }

        public PerfCounterPath CreateInstancePath(string instance)
        {
            return new PerfCounterPath(this.machine, this.category, instance, this.counter,
                instance == ProcessInstance ? PerfCounterInstanceType.Process : PerfCounterInstanceType.Named);
        }

        /// <summary>
        /// Returns null for a malformed path, or throws a <see cref="FormatException"/> when
        /// <paramref name="throwOnError"/> is true.
        /// </summary>
        public static PerfCounterPath Parse(string path, bool throwOnError)
        {
            string machine = null;
            string rest = path ?? string.Empty;
            if (rest.StartsWith(@"\\", StringComparison.Ordinal))
            {
                int machineEnd = rest.IndexOf('\\', 2);
                if (machineEnd > 2)
                {
                    machine = rest.Substring(2, machineEnd - 2);
                    rest = rest.Substring(machineEnd);
                }
                else
                {
                    rest = string.Empty;
                }
            }

            int counterStart = rest.LastIndexOf('\\');
            if (!rest.StartsWith(@"\", StringComparison.Ordinal) || counterStart <= 1 || counterStart == rest.Length - 1)
            {
                if (throwOnError)
                    throw new FormatException("Invalid performance counter path: " + path);
                return null;
            }

            string category = rest.Substring(1, counterStart - 1);
            string counter = rest.Substring(counterStart + 1);
            string instance = null;
            var instanceType = PerfCounterInstanceType.Single;

            int instanceStart = category.IndexOf('(');
            if (instanceStart > 0 && category.EndsWith(")", StringComparison.Ordinal))
            {
                instance = category.Substring(instanceStart + 1, category.Length - instanceStart - 2);
                category = category.Substring(0, instanceStart);
                if (instance == ProcessInstance)
                {
                    instanceType = PerfCounterInstanceType.Process;
                }
                else
                {
                    instanceType = PerfCounterInstanceType.Named;
                    if (instance == AnyInstance || instance.Length == 0)
                        instance = null;
                }
            }

            return new PerfCounterPath(machine, category, instance, counter, instanceType);
        }

        private string Format(string instance)
        {
            string machinePart = this.machine != null ? @"\\" + this.machine : string.Empty;
            string instancePart = instance != null ? "(" + instance + ")" : string.Empty;
            return machinePart + @"\" + this.category + instancePart + @"\" + this.counter;
        }
    }
}
