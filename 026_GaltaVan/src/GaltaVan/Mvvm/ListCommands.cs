using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using GaltaVan.ComponentModel;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Describes a drop down list command.
    /// </summary>
    public class ListCommandData : NewCommandData
    {
        ///<summary>
        /// Initializes a new <see cref="ListCommandData"/> instance, with the
        /// specific command.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        /// <param name="canExecuteMethod">The method that determines if the commands can be executed.</param>
        public ListCommandData(Action<ListCommandData> executeMethod, Func<ListCommandData, bool> canExecuteMethod)
            : base(new DelegateCommand<ListCommandData>(executeMethod, canExecuteMethod))
        {
        }

        ///<summary>
        /// Initializes a new <see cref="ListCommandData"/> instance, with the
        /// specific command.
        ///</summary>
        /// <param name="executeMethod">The method that will be executed when the commands executed.</param>
        public ListCommandData(Action<ListCommandData> executeMethod)
            : base(new DelegateCommand<ListCommandData>(executeMethod))
        {
        }

        ///<summary>
        /// Initializes a new <see cref="ListCommandData"/> instance, with the
        /// specific command.
        ///</summary>
        /// <param name="command">The command.</param>
        public ListCommandData(System.Windows.Input.ICommand command)
            : base(command)
        {
        }

        object selectedItem;
        /// <summary>
        /// Gets or sets the selected item in the drop down list.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Value equality is used here, unlike the reference check in ListCommandState, so
                // re-selecting an equal item, such as a boxed number, raises no change.
                if(!object.Equals(selectedItem, value))
                {
                    selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        IList<object> items;
        /// <summary>
        /// Gets or sets the items in the drop down list.
        /// </summary>
        public IList<object> Items
        {
            get
            {
                return items;
            }
            set
            {
                // Compared by reference; changing the contents of the same list raises nothing.
                if(items != value)
                {
                    items = value;
                    RaisePropertyChanged("Items");
                }
            }
        }
    }

    /// <summary>
    /// Containing the list command selection and the available items of the list.
    /// </summary>
    public class ListCommandState : ObservableBase
    {
        ///<summary>
        /// Initializes a new <see cref="ListCommandState"/> instance.
        ///</summary>
        public ListCommandState()
        {
        }

        object selectedItem;
        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Compared by reference, so two equal boxed values still count as a change and
                // raise SelectedItem.
                if(selectedItem != value)
                {
                    selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        IList<object> items;
        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        public IList<object> Items
        {
            get
            {
                return items;
            }
            set
            {
                if(items != value)
                {
                    items = value;
                    RaisePropertyChanged("Items");
                }
            }
        }
    }



}
