/*
 * Turns compared call stack items into the named column values that data binding asks for. The
 * nested accessor casts each item to ComparedInstanceSetCallStack and checks whether it is a type
 * stack or a resource stack. It then returns the value for the requested property: for resources
 * this depends on ViewOptions.NM() and on whether the resource is a memory resource. Allocation
 * and generation counts may also be divided depending on ViewOptions.MG() and ViewOptions.Ml().
 * The static constructor declares the 22 property names and their types, matching the names
 * handled by GetValue.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;

namespace ProfilerUi {
	/// <summary>
	/// Presenter for browser for instance set names shown as call stacks.
	/// </summary>
	public class ComparedCallStackPresenter : ComparisonPresenterBase, IComparisonItems, IProfilerView {

        private sealed class ComparedValueAccessor : ReadOnlyBindingList {
			/// <summary>
			/// The direct cast throws InvalidCastException for an item of any other type. Each of
			/// the two as-tests gives null when the item is not that subtype.
			/// </summary>
			public override object GetValue( object instance, string propertyName ) {
                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack cStack = (GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack)instance;
                GaltaVan.Profiler.Memory.ComparedTypeCallStack cTypeStack = cStack as GaltaVan.Profiler.Memory.ComparedTypeCallStack;
                GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack cResourceStack = cStack as GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceCallStack;

                // Declared outside the switch because all switch sections share one scope.
                double? allocatedCount;
                double? allocatedBytes;
                double? gcCount;

                switch( propertyName ) {
					// True only for resource stacks; type stacks and other stacks give false.
					case "IsResource": return cResourceStack != null;
					case "Namespace": return (cTypeStack != null ? TypeNameResolver.GetNamespace( cTypeStack.Type ) : cResourceStack.Resource.SystemName);
					case "Name" : return (cTypeStack != null ? TypeNameResolver.GetNestedName( cTypeStack.Type ) : cResourceStack.Resource.ResourceName);
					// Resource stacks return the Associated* count when ViewOptions.NM() is true;
					// every other case returns the stack's own count. The Object cast gives both
					// branches of the conditional a common type.
					case "LiveInstancesCount": return (!ViewOptions.NM() || cResourceStack == null ? (Object)cStack.LiveInstancesCount : cResourceStack.AssociatedLiveInstancesCount );
					case "NewLiveInstancesCount": return (!ViewOptions.NM() || cResourceStack == null ? (Object)cStack.NewLiveInstancesCount : cResourceStack.AssociatedNewLiveInstancesCount );
					// Type stacks return their own bytes. Resource stacks return the associated
					// bytes when ViewOptions.NM() is true, otherwise their own bytes if the
					// resource is a memory resource, otherwise null.
					case "LiveBytesCount":
                        if( cResourceStack == null ) {
							return cStack.LiveBytesCount;
						} else if( ViewOptions.NM() ) {
							return cResourceStack.AssociatedLiveBytesCount;
                        } else if( cResourceStack.Resource.IsMemoryResource ) {
                            return cResourceStack.LiveBytesCount;
						} else {
							return null;
						}
					case "NewLiveBytesCount":
						if (cResourceStack == null)
						{
							return cStack.NewLiveBytesCount;
						}
						else if (ViewOptions.NM())
						{
							return cResourceStack.AssociatedNewLiveBytesCount;
                        } else if( cResourceStack.Resource.IsMemoryResource ) {
                            return cResourceStack.NewLiveBytesCount;
						} else {
							return null;
						}
					// The count comes from the stack unless this is a resource stack and
					// ViewOptions.NM() is true. The division by V applies to either source, and a
					// null count stays null.
					case "AllocatedInstancesCount":
                        if( cResourceStack == null || !ViewOptions.NM() ) {
                            allocatedCount = cStack.AllocatedInstancesCount;
                        } else {
                            allocatedCount = cResourceStack.AssociatedAllocatedInstancesCount;
						}

                        if( ViewOptions.MG() ) {
                            allocatedCount = allocatedCount / V;
						}
                        return allocatedCount;
					// The source is chosen in the same order as LiveBytesCount. A null result for
					// a non-memory resource stays null after the optional division.
					case "AllocatedBytesCount":
                        if( cResourceStack == null ) {
                            allocatedBytes = (double?)cStack.AllocatedBytesCount;
                        } else if( ViewOptions.NM() ) {
                            allocatedBytes = cResourceStack.AssociatedAllocatedBytesCount;
                        } else if( cResourceStack.Resource.IsMemoryResource ) {
                            allocatedBytes = (double?)cResourceStack.AllocatedBytesCount;
						} else {
							allocatedBytes = null;
						}

                        if( ViewOptions.MG() ) {
                            allocatedBytes = allocatedBytes / V;
						}

                        return allocatedBytes;
					// Dispose and leak counts exist only for type stacks; resource stacks return
					// null.
					case "DisposedInstancesCount": return (cTypeStack != null ? cTypeStack.DisposedInstancesCount : null);
					case "DeltaUndisposedInstancesCount": return (cTypeStack != null ? cTypeStack.DeltaUndisposedInstancesCount : null);
                    case "MemoryLeakInstancesCount": return (cTypeStack != null ? cTypeStack.MemoryLeakInstancesCount : null);
					// These four share one path. Resource stacks return null; the inner switch
					// picks the field, and then one optional scaling is applied.
					case "Gen0AllocsCount":
					case "Gen1AllocsCount":
					case "Gen2AllocsCount":
					case "LargeAllocsCount":
						if (cTypeStack == null)
						{
							return null;
						}

                        gcCount = null;

						switch (propertyName)
						{
							case "Gen0AllocsCount":
                                gcCount = cTypeStack.Gen0AllocsCount;
                                break;

							case "Gen1AllocsCount":
                                gcCount = cTypeStack.Gen1AllocsCount;
								break;

							case "Gen2AllocsCount":
                                gcCount = cTypeStack.Gen2AllocsCount;
								break;

							case "LargeAllocsCount":
                                gcCount = cTypeStack.LargeAllocsCount;
                                break;
						}

						// Ml() is checked before MG(), so only one scaling applies. The division
						// is floating point: 30 Gen0 allocations out of 120 allocated instances
						// gives 0.25. Zero allocated instances returns null instead of dividing.
						if (ViewOptions.Ml())
						{
                            if( cTypeStack.AllocatedInstancesCount == 0 )
                                return null;
                            gcCount = gcCount / cTypeStack.AllocatedInstancesCount;
						}
						else if (ViewOptions.MG())
						{
                            gcCount = gcCount / V;
						}

                        return gcCount;
					// The remaining counters exist only for type stacks; the Object cast lets the
					// value and null share one type.
					case "UnreachableInstancesCount" : return (cTypeStack != null ? (Object)cTypeStack.UnreachableInstancesCount : null);
					case "UnreachableBytesCount" : return (cTypeStack != null ? (Object)cTypeStack.UnreachableBytesCount : null);
					case "PeakInstancesCount": return (cTypeStack != null ? (Object)cTypeStack.PeakInstancesCount : null);
					case "PeakBytesCount": return (cTypeStack != null ? (Object)cTypeStack.PeakBytesCount : null);
					case "CollectedInstancesCount" : return (cTypeStack != null ? (Object)cTypeStack.CollectedInstancesCount : null);
					case "CollectedBytesCount" : return (cTypeStack != null ? (Object)cTypeStack.CollectedBytesCount : null);
				}
				// Any property name not handled above yields null.
				return null;
			}

            /// <summary>
            /// The declared types follow GetValue: the values that can be divided are declared
            /// double, and the others keep their int or long counter types.
            /// </summary>
            static ComparedValueAccessor() {
                k = new ReadOnlyBindingList.PropertyDefinition[] {
							new ReadOnlyBindingList.PropertyDefinition( "IsResource", typeof(bool) ),
							new ReadOnlyBindingList.PropertyDefinition( "Namespace", typeof(String) ),
							new ReadOnlyBindingList.PropertyDefinition( "Name", typeof(String) ),
							new ReadOnlyBindingList.PropertyDefinition( "LiveInstancesCount", typeof(int) ),
                            new ReadOnlyBindingList.PropertyDefinition( "NewLiveInstancesCount", typeof(int) ),
							new ReadOnlyBindingList.PropertyDefinition( "LiveBytesCount", typeof(long) ),
							new ReadOnlyBindingList.PropertyDefinition( "NewLiveBytesCount", typeof(long) ),
							new ReadOnlyBindingList.PropertyDefinition( "AllocatedInstancesCount", typeof(double) ),
							new ReadOnlyBindingList.PropertyDefinition( "AllocatedBytesCount", typeof(double) ),
							new ReadOnlyBindingList.PropertyDefinition( "DisposedInstancesCount", typeof(int) ),
							new ReadOnlyBindingList.PropertyDefinition( "DeltaUndisposedInstancesCount", typeof(int) ),
                            new ReadOnlyBindingList.PropertyDefinition( "MemoryLeakInstancesCount", typeof(int) ),
							new ReadOnlyBindingList.PropertyDefinition( "Gen0AllocsCount", typeof(double) ),
							new ReadOnlyBindingList.PropertyDefinition( "Gen1AllocsCount", typeof(double) ),
							new ReadOnlyBindingList.PropertyDefinition( "Gen2AllocsCount", typeof(double) ),
							new ReadOnlyBindingList.PropertyDefinition( "LargeAllocsCount", typeof(double) ),
							new ReadOnlyBindingList.PropertyDefinition( "UnreachableInstancesCount", typeof(int) ),
							new ReadOnlyBindingList.PropertyDefinition( "UnreachableBytesCount", typeof(long) ),
							new ReadOnlyBindingList.PropertyDefinition( "PeakInstancesCount", typeof(int) ),
							new ReadOnlyBindingList.PropertyDefinition( "PeakBytesCount", typeof(long) ),
							new ReadOnlyBindingList.PropertyDefinition( "CollectedInstancesCount", typeof(int) ),
							new ReadOnlyBindingList.PropertyDefinition( "CollectedBytesCount", typeof(long) )
						};
			}
		}
        
    }
	

}
