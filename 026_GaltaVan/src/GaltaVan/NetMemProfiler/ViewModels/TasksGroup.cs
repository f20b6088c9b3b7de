/*
 * Defines the groups and items of a task panel. Each is created through the DevExpress
 * ViewModelSource factory, whose generated POCO type can override the virtual properties. A group
 * holds a caption, its expansion state, its items and the guide it belongs to.
 */
using System.Windows.Media;

using DevExpress.Mvvm.POCO;

using GaltaVan.NetMemProfiler.Guides;

using FormattedText = GaltaVan.Presenters.FormattedText;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class TasksGroup
	{
		/// <summary>
		/// Protected, so instances come from Create rather than from direct construction.
		/// </summary>
		protected TasksGroup()
        {
        }

		internal static TasksGroup Create()
		{
			return ViewModelSource.Factory<TasksGroup>( ( ) => new TasksGroup() )();
		}

		public virtual bool IsExpanded { get; set; }

		public virtual string Caption { get; set; }

		public virtual TasksItem[] Items { get; protected internal set; }

        public virtual IProfilerGuide Guide { get; protected internal set; }
    }

	public class TasksItem
	{
		/// <summary>
		/// New items start enabled, and IsFinished and IsActive keep their default of false.
		/// </summary>
		protected TasksItem(ImageSource image, string text)
		{
            this.Image = image;
            this.Text = text;
            this.IsEnabled = true;
        }

        public ImageSource Image { get; private set; }

		public virtual string Text { get; set; }

        public virtual FormattedText Description { get; set; }        

        public FormattedText ClickMessage { get; internal set; }

        /// <summary>
        /// Reports whether ClickMessage carries content, as judged by its IsEmpty property.
        /// </summary>
        public bool HasClickMessage => !this.ClickMessage.IsEmpty;

		public virtual bool IsFinished { get; set; }

		public virtual bool IsActive { get; set; }

        public virtual bool IsEnabled { get; protected internal set; }

        public System.Windows.Input.ICommand ClickCommand { get; internal set; }

		/// <summary>
		/// Builds the item through the POCO factory, which passes the image and text on to the
		/// protected constructor.
		/// </summary>
		internal static TasksItem Create( ImageSource imageSource, string text )
		{
			return ViewModelSource.Factory( ( ImageSource i, string t ) => new TasksItem( i, t ) )( imageSource, text );
		}
	}
}
