/*
 * Dispatches commands from the native profiler to handler methods on a target object. The
 * constructor uses reflection to find methods marked with the SL attribute and indexes them by the
 * attribute's Id in an array. Run then loops, reading one short command id at a time from the DP
 * pipe and invoking the matching handler with that pipe. A handler returning bool ends the loop
 * when it returns false. Stop ends the loop from outside, and an id with no handler throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace A
{
    /// <summary>
    /// Class for listening for messages from the native profiler code.
    /// </summary>
    internal class ReportListener
    {
        private static readonly ILogger Log = LoggerManager.GetLogger("A.ZL");

        internal ReportListener(object target)
        {
            RegisterHandlers(target);
        }

        private void RegisterHandlers(object target)
        {
            var handlerMap = new Dictionary<short, Delegate>();

            Type type = target.GetType();
            
            short maxId = short.MinValue;
            // The walk covers the target's type and every base type, and uses DeclaredOnly so each
            // method is seen once. Two methods sharing an Id make handlerMap.Add throw.
            for (; type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))

                {
                    // Only methods carrying exactly one SL attribute become handlers.
                    var As = method.GetCustomAttributes(typeof(SL), false);

                    if (As.Length == 1)
                    {
                        // We've got a handler...
                        SL cma = As[0] as SL;
                        if (cma != null)
                        {
                            if (cma.Id > maxId)
                                maxId = cma.Id;

                            // A bool return selects the stoppable form. Either way, the method
                            // must take a single DP parameter, or CreateDelegate throws
                            // ArgumentException.
                            if (method.ReturnType != null && method.ReturnType.Equals(typeof(bool)))
                            {
                                handlerMap.Add(cma.Id, Delegate.CreateDelegate(typeof(StoppableCommandHandler), target, method));
                            }
                            else
                            {
                                handlerMap.Add(cma.Id, Delegate.CreateDelegate(typeof(CommandHandler), target, method));
                            }
                        }
                    }
                }
            }

            // The array is sized by the highest Id, not by the handler count. For example, Ids 0,
            // 3 and 7 give length 8, with slots 1, 2, 4, 5 and 6 left null.
            this.handlers = new Delegate[maxId + 1];

            foreach (var kvp in handlerMap)
            {
                this.handlers[kvp.Key] = kvp.Value;
            }
        }

        internal void Stop()
        {
            stopped = true;
        }

        internal void Run(DP pipe)
        {
            // The flag is checked only here, so Stop takes effect after the current read and
            // handler finish.
            while (!stopped)
            {
                short command = pipe.RR();
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format(CultureInfo.InvariantCulture, "Command {0} received", command));
                }

                Delegate h = null;
                // Ids that are negative or beyond the table are treated like empty slots rather
                // than indexing out of range.
                if (command >= 0 && command < handlers.Length)
                    h = handlers[command];

                if (h != null)
                {
                    var h1 = h as CommandHandler;

                    if (h1 != null)
                    {
                        h1(pipe);
                    }
                    else
                    {
                        // Anything not a CommandHandler must be the stoppable form, since
                        // RegisterHandlers creates only these two delegate types.
                        StoppableCommandHandler h2 = (StoppableCommandHandler)h;
                        if (!h2(pipe))
                            stopped = true;
                    }
                }
                else
                {
                    Log.Error(string.Format(CultureInfo.InvariantCulture, "Unknown command: {0}", command));
                    throw new ProfilerException("Unexpected command received in ReportListener.");
                }
            }
        }

        private delegate bool StoppableCommandHandler(DP pipe);

        private delegate void CommandHandler(DP pipe);

        private Delegate[] handlers;

        /// <summary>
        /// Volatile, so a Stop call from another thread is seen by the Run loop.
        /// </summary>
        private volatile bool stopped;
    }
}
