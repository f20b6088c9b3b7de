using System;
using System.Windows.Input;
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The record navigator of a view: a 1-based Position (null when nothing is selected) among
    /// Count items, and the first/previous/next/last commands that move it. A presenter may replace
    /// the commands with its own; otherwise they move Position, and PositionChanged tells the
    /// presenter.
    /// </summary>
    public class NavigatorViewModel : ObservableBase
    {
        private int? position;
        private int count;
        private bool visible = true;
        private bool positionTextVisible;
        private string nullPositionText;
        private ICommand firstCommand;
        private ICommand prevCommand;
        private ICommand nextCommand;
        private ICommand lastCommand;

        public NavigatorViewModel()
        {
            // With Count 5 and Position null: First is enabled (null != 1), Prev is disabled, Next
            // goes to 1 and Last goes to 5. With Count 0, all four are disabled.
            this.firstCommand = new DelegateCommand(() => this.Position = 1, () => this.count > 0 && this.position != 1);
            // A lifted comparison with null is false, so Prev is disabled when nothing is
            // selected.
            this.prevCommand = new DelegateCommand(() => this.Position = this.position - 1, () => this.position > 1);
            this.nextCommand = new DelegateCommand(() => this.Position = (this.position ?? 0) + 1, () => (this.position ?? 0) < this.count);
            this.lastCommand = new DelegateCommand(() => this.Position = this.count, () => this.count > 0 && this.position != this.count);
        }

        /// <summary>
        /// Raised when Position changes.
        /// </summary>
        public event EventHandler PositionChanged;

        public int? Position
        {
            get { return this.position; }
            set
            {
                // Position is not checked against Count; any value, including 0 or more than
                // Count, is stored and announced.
                if (this.position != value)
                {
                    this.position = value;
                    OnPositionChanged();
                }
            }
        }

        public int Count
        {
            get { return this.count; }
            set
            {
                if (this.count != value)
                {
                    this.count = value;
                    RaisePropertyChanged(nameof(Count));
                    // Count never adjusts Position. When both change, use SetCountAndPosition.
                    UpdateCommands();
                }
            }
        }

        /// <summary>
        /// Sets both values before anything is raised, so listeners never see a position beyond
        /// the count.
        /// </summary>
        public void SetCountAndPosition(int count, int? position)
        {
            // Both flags are taken before either field is written, since the writes would change
            // the comparisons.
            bool countChanged = this.count != count;
            bool positionChanged = this.position != position;
            this.count = count;
            this.position = position;
            if (countChanged)
            {
                RaisePropertyChanged(nameof(Count));
                UpdateCommands();
            }
            if (positionChanged)
            {
                OnPositionChanged();
            }
        }

        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    RaisePropertyChanged(nameof(Visible));
                }
            }
        }

        public bool PositionTextVisible
        {
            get { return this.positionTextVisible; }
            set
            {
                if (this.positionTextVisible != value)
                {
                    this.positionTextVisible = value;
                    RaisePropertyChanged(nameof(PositionTextVisible));
                }
            }
        }

        /// <summary>
        /// The text shown in place of the position when nothing is selected.
        /// </summary>
        public string NullPositionText
        {
            get { return this.nullPositionText; }
            set
            {
                if (this.nullPositionText != value)
                {
                    this.nullPositionText = value;
                    RaisePropertyChanged(nameof(NullPositionText));
                }
            }
        }

        public ICommand FirstCommand
        {
            get { return this.firstCommand; }
            set { SetCommand(ref this.firstCommand, value, nameof(FirstCommand)); }
        }

        public ICommand PrevCommand
        {
            get { return this.prevCommand; }
            set { SetCommand(ref this.prevCommand, value, nameof(PrevCommand)); }
        }

        public ICommand NextCommand
        {
            get { return this.nextCommand; }
            set { SetCommand(ref this.nextCommand, value, nameof(NextCommand)); }
        }

        public ICommand LastCommand
        {
            get { return this.lastCommand; }
            set { SetCommand(ref this.lastCommand, value, nameof(LastCommand)); }
        }

        private void SetCommand(ref ICommand command, ICommand value, string propertyName)
        {
            if (command != value)
            {
                // Replacing a command raises only the property change. The new command's
                // CanExecute is not refreshed here.
                command = value;
                RaisePropertyChanged(propertyName);
            }
        }

        private void OnPositionChanged()
        {
            RaisePropertyChanged(nameof(Position));
            UpdateCommands();
            // The presenter is told last, after the Position change and the command state update.
            this.PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateCommands()
        {
            foreach (ICommand command in new[] { this.firstCommand, this.prevCommand, this.nextCommand, this.lastCommand })
            {
                (command as IDelegateCommand)?.RaiseCanExecuteChanged();
            }
        }
    }
}
