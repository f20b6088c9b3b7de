/*
 * A check-style command item carrying a level number; its callbacks take a NonShortestCommandData
 * argument, so a handler can read Level from it.
 */
using DevExpress.Mvvm;
using GaltaVan.Mvvm;
using System;

namespace GaltaVan.NetMemProfiler.Visualization.ViewModels
{
    public class NonShortestCommandData : CheckCommandData
    {
        internal NonShortestCommandData(int level, Action<NonShortestCommandData> executeMethod, Func<NonShortestCommandData, bool> canExecuteMethod)
            :base(new DelegateCommand<NonShortestCommandData>(executeMethod, canExecuteMethod))
        {
            this.Level = level;
        }

        public int Level { get; private set; }
    }
}
