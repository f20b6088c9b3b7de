/*
 * Exposes collected types and resources as rows of a read-only binding list with a fixed set of
 * columns, defined once by the static constructor. Values are read through each item's
 * GetFieldValue, with the host's include-zero option applied at each read. The only writable field
 * is "Collect": writing it updates the item and tells the controller to add or remove that type or
 * resource from collection.
 */
namespace ProfilerUi
{
    using System;

    /// <summary>
    /// Describes the fields of the collected types and resources of a real-time session.
    /// </summary>
    internal sealed partial class ProfiledObjectDescriptor : ReadOnlyBindingList
    {
        internal ProfiledObjectDescriptor(RealTimeSessionController controller)
            : base(properties)
        {
            this.controller = controller;
            // The option object is kept rather than its value, so GetValue always reads the
            // current check state.
            this.includeZeroOption = ((BrowserBase)this.controller).Host.IncludeZeroOption;
        }

        public override object GetValue(object component, string fieldName)
        {
            CollectedItemContext item = (CollectedItemContext)component;
            return item.GetFieldValue(fieldName, true, this.includeZeroOption.IsChecked());
        }

        protected override void SetFieldValue(object component, string fieldName, object value)
        {
            // "Collect" is the only field accepted; any other field throws
            // InvalidOperationException naming the field. The value is cast to bool, so a non-bool
            // value throws InvalidCastException.
            if (fieldName == "Collect")
            {
                CollectedItemContext item = (CollectedItemContext)component;
                item.Collect = value;

                if (item is TypeDeltaContext)
                {
                    if ((bool)value)
                    {
                        this.controller.AddCollectedType(((TypeDeltaContext)item).ManagedType);
                        return;
                    }

                    this.controller.RemoveCollectedType(((TypeDeltaContext)item).ManagedType);
                    return;
                }

                // A context that is neither a type nor a resource context keeps the new Collect
                // value, but the controller is not notified.
                if (item is ResourceDeltaContext)
                {
                    if ((bool)value)
                    {
                        this.controller.AddCollectedResource(((ResourceDeltaContext)item).Resource);
                        return;
                    }

                    this.controller.RemoveCollectedResource(((ResourceDeltaContext)item).Resource);
                }

                return;
            }

            throw new InvalidOperationException(string.Concat("The field '", fieldName, "' is readonly."));
        }

        /// <summary>
        /// The static constructor fills properties before any instance constructor runs, so the
        /// base constructor call always receives the populated definitions.
        /// </summary>
        static ProfiledObjectDescriptor()
        {
            properties = new ReadOnlyBindingList.PropertyDefinition[]
            {
                new ReadOnlyBindingList.PropertyDefinition("IsResource", typeof(bool)),
                new ReadOnlyBindingList.PropertyDefinition("Collect", typeof(bool), false),
                new ReadOnlyBindingList.PropertyDefinition("Namespace", typeof(string)),
                new ReadOnlyBindingList.PropertyDefinition("Name", typeof(string)),
                new ReadOnlyBindingList.PropertyDefinition("TotalInstancesCount", typeof(int)),
                new ReadOnlyBindingList.PropertyDefinition("LiveInstancesCount", typeof(int)),
                new ReadOnlyBindingList.PropertyDefinition("TotalBytesCount", typeof(long)),
                new ReadOnlyBindingList.PropertyDefinition("LiveBytesCount", typeof(long)),
                new ReadOnlyBindingList.PropertyDefinition("AllocsPerSec", typeof(double)),
                new ReadOnlyBindingList.PropertyDefinition("BytesPerSec", typeof(double)),
                new ReadOnlyBindingList.PropertyDefinition("DisposedInstancesCount", typeof(int)),
                new ReadOnlyBindingList.PropertyDefinition("UndisposedInstancesCount", typeof(int))
            };
        }
    }
}
