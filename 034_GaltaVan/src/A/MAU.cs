/*
 * Defines an instance filter tied to one analysis issue, created from an issue and type or rebuilt
 * from a hierarchical reader. It reports itself as persistable. When combined with an ASP summary
 * filter that shares its single issue id, it returns itself rather than a merged filter.
 */
using System;

using GaltaVan.Serialization;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan;
using GaltaVan.Profiler.Memory;

using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler;
using GaltaVan.Serialization;

using A;
using S=System.String;
namespace A
    {
    internal class MAU:AnalysisInstancesFilterDefinition
        {
        #region Nested types
        
        

            
        #endregion Nested types
        
        /// <summary>
        /// The issue is cast to AnalysisIssue for the base constructor.
        /// </summary>
        internal MAU(OAU issue,PersistableType persistableType):base((AnalysisIssue)issue,persistableType) {}
        #region Constructors
        
        internal MAU(HierarchicalReader reader):base(reader){}
        #endregion Constructors
    
        #region Overridden properties
        
        public override Boolean IsPersistable{get{return true;}}
        #endregion Overridden properties
    
        #region Overridden methods
        
        protected override TypeInstancesFilterDefinition CombineWith(TypeInstancesFilterDefinition other,String combinedName)
            {
            AspSummaryFilterDefinition aspOther=other as AspSummaryFilterDefinition;
            if (aspOther!=null)
                {
                AnalysisIssueId[]issues=GetIssueIds();
                if (issues.Length==1)
                    {
                    // A match on either the key or the value issue returns this filter unchanged,
                    // so combinedName is ignored on this path.
                    if (issues[0]==aspOther.KeyIssueId||issues[0]==aspOther.ValueIssueId)
                        return this;                
                    }
                }
            // Other filter types, zero or several issue ids, or no match fall back to the base
            // combination.
            return base.CombineWith(other,combinedName);
            }
        #endregion Overridden methods
    
        }
    }
