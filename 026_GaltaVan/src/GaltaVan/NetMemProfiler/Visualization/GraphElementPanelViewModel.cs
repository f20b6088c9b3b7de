/*
 * View-model types for a panel that shows details of a graph element. GraphElementPanelPage is a
 * base for one page of that panel: it tracks the element the page shows and tells subclasses of
 * every switch through OnActiveElementChanged. GraphElementPanelViewModel holds the panel's title,
 * pages, commands, placement and mouse state, and raises property-change notices for most of them.
 * GraphElementPanelButtonArgs carries an element's container bounds and hover point, with a
 * settable slot for the button bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GraphElementPanelPage : ObservableBase, IDisposable
    {
        private VisualGraphElement m_activeElement;

        protected GraphElementPanelPage()
        {
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }
        string title;
        /// <summary>
        /// The setter has no equality check. Assigning the same element again still calls
        /// OnActiveElementChanged, with new and old being the same object.
        /// </summary>
        public VisualGraphElement ActiveElement
        {
            get
            {
                return m_activeElement;
            }
            set
            {
                VisualGraphElement oldElement = m_activeElement;
                m_activeElement = value;
                
                // Called after the field is updated, so an override that reads ActiveElement sees
                // the new value.
                OnActiveElementChanged(m_activeElement, oldElement);
            }
        }

        protected virtual void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
        }


        /// <summary>
        /// Clearing ActiveElement gives subclasses one last OnActiveElementChanged call, with null
        /// as the new element and the previous one as old, where they can detach from it.
        /// </summary>
        public virtual void Dispose()
        {
            ActiveElement = null;
        }
    }

    public class GraphElementPanelViewModel : ObservableBase
    {
        public GraphElementPanelViewModel()
        {
        }
        public FormattedText Title
        {
            get
            {
                return title;
            }
            set
            {
                // Compares with Equals on the stored value rather than by reference, so an equal
                // but distinct text raises no notice.
                if (!title.Equals(value))
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        public IList<GraphElementPanelPage> ActivePages
        {
            get
            {
                return activePages;
            }
            set
            {
                // Reference comparison. A new list raises ActivePages, but adding or removing
                // pages in the current list raises nothing.
                if (activePages != value)
                {
                    activePages = value;
                    RaisePropertyChanged("ActivePages");
                }
            }
        }

        public IList<NewCommandData> Commands
        {
            get
            {
                return commands;
            }
            set
            {
                if (commands != value)
                {
                    commands = value;
                    RaisePropertyChanged("Commands");
                }
            }
        }

        /// <summary>
        /// This property, ClosingCommand and PanelPlacement are auto-properties that raise no
        /// change notice, so bindings do not see later writes.
        /// </summary>
        public Rect PanelButtonBounds { get; set; }

        public DevExpress.Mvvm.DelegateCommand<System.ComponentModel.CancelEventArgs> ClosingCommand
        {
            get;
            set;
        }
        public Rect HoverBounds
        {
            get
            {
                return hoverBounds;
            }
            set
            {
                // Rect is compared by value, so reassigning an equal rectangle raises nothing.
                if (hoverBounds != value)
                {
                    hoverBounds = value;
                    RaisePropertyChanged("HoverBounds");
                }
            }
        }

        public GraphElementPanelLocation PanelPlacement { get; set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public bool MouseEntered
        {
            get
            {
                return mouseEntered;
            }
            set
            {
                if (mouseEntered != value)
                {
                    mouseEntered = value;
                    RaisePropertyChanged("MouseEntered");
                }
            }
        }
        FormattedText title;
       IList<GraphElementPanelPage> activePages;
       IList<NewCommandData> commands;
        bool isVisible;
        Rect hoverBounds;
        bool mouseEntered;
    }

    public class GraphElementPanelButtonArgs
    {
        public GraphElementPanelButtonArgs(RectangleD elementContainerBounds, PointD hoverContainerLocation)
        {
            ElementContainerBounds = elementContainerBounds;
            HoverContainerLocation = hoverContainerLocation;
        }

        public RectangleD ElementContainerBounds { get; private set; }

        public PointD HoverContainerLocation { get; private set; }

        /// <summary>
        /// The only member writable after construction; the other two are fixed by the constructor.
        /// </summary>
        public RectangleD PanelButtonContainerBounds { get; set; }
    }
}
