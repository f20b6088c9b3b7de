/*
 * Adapts a set of WPF controls to the d.IProgressPanel interface: a progress bar passed through a
 * not-null check, plus optional message text, detail text, hyperlink and button. The explicit
 * interface members forward to public get/set and add/remove methods, so a subclass overriding the
 * virtual IsShown pair is reached through the interface as well. Visible state lives in three
 * flags, and every setter that changes one calls UpdateVisibility, which recomputes all controls
 * from the flags together. Link and button clicks are re-raised as plain events with this panel as
 * sender.
 */
namespace Magnifier {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    internal class ProgressPanel : d.IProgressPanel {
        private ProgressBar progressBar;
        private TextBlock messageText;
        private TextBlock detailText;
        private Hyperlink link;
        private Button button;
        /// <summary>
        /// Selects which of detail text and progress bar fills the shared slot; the default false
        /// shows the progress bar.
        /// </summary>
        private bool isDetailFirst;
        /// <summary>
        /// The button is visible only when this flag and isShown are both true.
        /// </summary>
        private bool isButtonVisible;
        /// <summary>
        /// Starts false, so the constructor's UpdateVisibility call collapses every supplied
        /// control.
        /// </summary>
        private bool isShown;
        /// <summary>
        /// Handler chains built with Delegate.Combine and Delegate.Remove; each is null while it
        /// has no subscribers.
        /// </summary>
        private EventHandler linkClicked;
        private EventHandler buttonClicked;

        bool d.IProgressPanel.IsShown { get => GetIsShown(); set => SetIsShown(value); }
        string d.IProgressPanel.MessageText { get => GetMessageText(); set => SetMessageText(value); }
        int? d.IProgressPanel.ProgressValue { get => GetProgressValue(); set => SetProgressValue(value); }
        bool d.IProgressPanel.IsDetailFirst { get => GetIsDetailFirst(); set => SetIsDetailFirst(value); }
        bool d.IProgressPanel.IsButtonVisible { get => GetIsButtonVisible(); set => SetIsButtonVisible(value); }
        event EventHandler d.IProgressPanel.LinkClicked { add => AddLinkClicked(value); remove => RemoveLinkClicked(value); }
        event EventHandler d.IProgressPanel.ButtonClicked { add => AddButtonClicked(value); remove => RemoveButtonClicked(value); }

        public void AddLinkClicked(EventHandler value) {
            linkClicked = (EventHandler)Delegate.Combine(linkClicked, value);
        }

        public void RemoveLinkClicked(EventHandler value) {
            linkClicked = (EventHandler)Delegate.Remove(linkClicked, value);
        }

        public void AddButtonClicked(EventHandler value) {
            buttonClicked = (EventHandler)Delegate.Combine(buttonClicked, value);
        }

        public void RemoveButtonClicked(EventHandler value) {
            buttonClicked = (EventHandler)Delegate.Remove(buttonClicked, value);
        }

        /// <summary>
        /// Controls other than the progress bar may be null, and each member checks for that before
        /// use.
        /// </summary>
        public ProgressPanel(ProgressBar progressControl, TextBlock messageControl, TextBlock detailControl, Hyperlink linkControl, Button buttonControl) {
            // UpdateVisibility reads progressBar without a null test, so a panel without a
            // progress bar cannot be shown or hidden.
            d.ArgumentChecker.CheckNotNull(progressControl, "progressControl");
            this.progressBar = progressControl;
            this.messageText = messageControl;
            this.detailText = detailControl;
            this.link = linkControl;
            this.button = buttonControl;
            if ((linkControl != null)) {
                linkControl.Click += new RoutedEventHandler(this.OnLinkClick);
            }

            if ((this.button != null)) {
                this.button.Click += new RoutedEventHandler(this.OnButtonClick);
            }

            // Fixes a 0 to 100 range, so integer progress values map directly onto the bar.
            if ((progressControl != null)) {
                progressControl.Minimum = 0;
                progressControl.Maximum = 100;
            }

            this.UpdateVisibility();
        }

        private void OnButtonClick(object sender, RoutedEventArgs e) {
            // Drops the routed sender and arguments and raises with this panel and
            // EventArgs.Empty; with no subscribers nothing happens.
            if ((this.buttonClicked != null)) {
                this.buttonClicked(this, EventArgs.Empty);
            }
        }

        private void OnLinkClick(object sender, RoutedEventArgs e) {
            if ((this.linkClicked != null)) {
                this.linkClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Derives each control's Visibility from the three flags. Example: shown, detail-first and
        /// button visible gives Visible detail text, button and message, and a Collapsed progress
        /// bar; when not shown every control is Collapsed whatever the other flags say.
        /// </summary>
        private void UpdateVisibility() {
            Visibility visibility;
            visibility = (this.isShown ? Visibility.Visible : Visibility.Collapsed);
            if ((this.detailText != null)) {
                if (this.isDetailFirst) {
                    this.detailText.Visibility = visibility;
                    // Detail text and progress bar never show together; without a detail control
                    // the bar alone follows isShown.
                    this.progressBar.Visibility = Visibility.Collapsed;
                }
                else {
                    this.detailText.Visibility = Visibility.Collapsed;
                    this.progressBar.Visibility = visibility;
                }
            }
            else {
                this.progressBar.Visibility = visibility;
            }

            if ((this.button != null)) {
                this.button.Visibility = (this.isButtonVisible ? visibility : Visibility.Collapsed);
            }

            if ((this.messageText != null)) {
                this.messageText.Visibility = visibility;
            }
        }

        public virtual bool GetIsShown() {
            return this.isShown;
        }

        /// <summary>
        /// Virtual so a subclass can toggle extra elements; setting the current value again skips
        /// the update.
        /// </summary>
        public virtual void SetIsShown(bool value) {
            if ((this.isShown != value)) {
                this.isShown = value;
                this.UpdateVisibility();
            }
        }

        public string GetMessageText() {
            // With no message control the text reads as empty and writes are ignored.
            if ((this.messageText == null)) {
                return "";
            }

            return this.messageText.Text;
        }

        public void SetMessageText(string value) {
            if ((this.messageText != null)) {
                this.messageText.Text = value;
            }
        }

        public int? GetProgressValue() {
            if ((this.progressBar != null)) {
                // Indeterminate mode reports null; otherwise the double Value is truncated toward
                // zero, so 42.9 reads back as 42.
                if (this.progressBar.IsIndeterminate) {
                    return default(System.Nullable<int>);
                }
                else {
                    return ((int)(this.progressBar.Value));
                }
            }

            return default(System.Nullable<int>);
        }

        public void SetProgressValue(int? value) {
            if ((this.progressBar != null)) {
                if (value.HasValue) {
                    // WPF coerces Value into the 0 to 100 range set in the constructor, so 150
                    // reads back as 100.
                    this.progressBar.Value = value.Value;
                    this.progressBar.IsIndeterminate = false;
                }
                else {
                    // Null switches to indeterminate mode; the stored 50 is not reported, since
                    // GetProgressValue returns null while indeterminate.
                    this.progressBar.IsIndeterminate = true;
                    this.progressBar.Value = 50;
                }
            }
        }

        public bool GetIsDetailFirst() {
            return this.isDetailFirst;
        }

        public void SetIsDetailFirst(bool value) {
            if ((this.isDetailFirst != value)) {
                this.isDetailFirst = value;
                this.UpdateVisibility();
            }
        }

        public bool GetIsButtonVisible() {
            return this.isButtonVisible;
        }

        public void SetIsButtonVisible(bool value) {
            if ((this.isButtonVisible != value)) {
                this.isButtonVisible = value;
                this.UpdateVisibility();
            }
        }
    }
}
