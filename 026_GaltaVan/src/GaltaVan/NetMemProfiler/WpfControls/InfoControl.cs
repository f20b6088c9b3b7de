/*
 * Implements a templated WPF control that shows up to four pieces of content (a header, short
 * additional info, expanded additional info and contents) in a short collapsed form, and expands
 * it when the pointer rests on it or when it is pinned. Changes to the content properties and the
 * expand state all lead to UpdateTemplateElements, which pushes values into the template parts
 * fetched in OnApplyTemplate and sets their visibility, the separators and CanExpand. IsExpanding
 * is coerced from IsPinned and CanExpand. MeasureOverride takes the collapsed and full heights
 * from the single visual child and the parts panel. ArrangeOverride then sizes the child between
 * those heights by ExpandProgress, so an unpinned control overflows its slot instead of pushing
 * siblings.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using DevExpress.Xpf.Docking;

using GaltaVan.Presenters;
using System.Windows.Interop;

#endregion

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class InfoControl : Control
    {
        /// <summary>
        /// AffectsMeasure is needed because MeasureOverride asks for the full height when pinned
        /// and for the collapsed height otherwise; re-coercing IsExpanding lets pinning force
        /// expansion on without anyone setting IsExpanding.
        /// </summary>
        public static readonly DependencyProperty IsPinnedProperty =
          DependencyProperty.Register( "IsPinned",
          typeof( bool ), typeof( InfoControl ),
          new FrameworkPropertyMetadata( false,
          FrameworkPropertyMetadataOptions.AffectsMeasure,
          ( d, e ) => ( ( InfoControl )d ).CoerceValue( IsExpandingProperty ) ) );

        /// <summary>
        /// Every change, including one caused only by coercion, rebuilds the template state through
        /// UpdateTemplateElements.
        /// </summary>
        public static readonly DependencyProperty IsExpandingProperty =
            DependencyProperty.Register( "IsExpanding",
            typeof( bool ), typeof( InfoControl ),
            new FrameworkPropertyMetadata( false,
            ( d, e ) => ( ( InfoControl )d ).UpdateTemplateElements(),
            ( d, baseValue ) => ( ( InfoControl )d ).OnCoerceIsExpanding( baseValue ) ) );

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register( "Header",
            typeof( object ), typeof( InfoControl ),
            new FrameworkPropertyMetadata( null,
            ( d, e ) => ( ( InfoControl )d ).UpdateTemplateElements() ) );

        public static readonly DependencyProperty AdditionalInfoProperty =
            DependencyProperty.Register( "AdditionalInfo",
            typeof( object ), typeof( InfoControl ),
            new FrameworkPropertyMetadata( null,
            ( d, e ) => ( ( InfoControl )d ).UpdateTemplateElements() ) );

        public static readonly DependencyProperty ExpandedAdditionalInfoProperty =
            DependencyProperty.Register( "ExpandedAdditionalInfo",
            typeof( object ), typeof( InfoControl ),
            new FrameworkPropertyMetadata( null,
            ( d, e ) => ( ( InfoControl )d ).UpdateTemplateElements() ) );

        public static readonly DependencyProperty ContentsProperty =
            DependencyProperty.Register( "Contents",
            typeof( object ), typeof( InfoControl ),
            new FrameworkPropertyMetadata( null,
            ( d, e ) => ( ( InfoControl )d ).UpdateTemplateElements() ) );

        /// <summary>
        /// Stored for bindings; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty TextBuilderFactoryProperty =
          DependencyProperty.Register( "TextBuilderFactory",
          typeof( IFormattedTextBuilderFactory ), typeof( InfoControl ) );

        /// <summary>
        /// Written by MeasureOverride as the child's height in its expanded state, and read by
        /// ArrangeOverride as the upper end of the animation.
        /// </summary>
        public static readonly DependencyProperty FullHeightProperty =
          DependencyProperty.Register( "FullHeight", typeof( double ), typeof( InfoControl ) );

        public static readonly DependencyProperty StyleAsToolTipProperty =
          DependencyProperty.Register( "StyleAsToolTip", typeof( bool ),
              typeof( InfoControl ), new PropertyMetadata( false ) );

        /// <summary>
        /// The key is private, so CanExpand can be changed only inside this class, through the
        /// private setter, which UpdateTemplateElements calls.
        /// </summary>
        private static readonly DependencyPropertyKey CanExpandPropertyKey =
                                          DependencyProperty.RegisterReadOnly( "CanExpand", typeof( bool ), typeof( InfoControl ),
                                                                               new PropertyMetadata( false ) );
        public static readonly DependencyProperty CanExpandProperty = CanExpandPropertyKey.DependencyProperty;

        public static readonly DependencyProperty PinVisibleProperty =
            DependencyProperty.Register( "PinVisible", typeof( bool ), typeof( InfoControl ),
            new PropertyMetadata( true ) );

        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register( "ExpandDirection", typeof( ExpandDirection ), typeof( InfoControl ),
            new PropertyMetadata( ExpandDirection.Down ) );

        public static readonly DependencyProperty LinkClickCommandProperty =
            DependencyProperty.Register( "LinkClickCommand", typeof( ICommand ), typeof( InfoControl ),
            new PropertyMetadata( null, ( s, e ) => ( ( InfoControl )s ).UpdateLinkClickCommand( ( ICommand )e.NewValue ) ) );

        /// <summary>
        /// AffectsMeasure makes a new value lead to a new measure and arrange, so the height
        /// interpolated in ArrangeOverride follows each animation step.
        /// </summary>
        public static readonly DependencyProperty ExpandProgressProperty =
            DependencyProperty.Register( "ExpandProgress", typeof( double ), typeof( InfoControl ),
            new FrameworkPropertyMetadata( 0.0, FrameworkPropertyMetadataOptions.AffectsMeasure,
                ( s, e ) =>
                {
                    bool oldVisible = ( ( double )e.OldValue != 0 );
                    bool newVisible = ( ( double )e.NewValue != 0 );
                    // Only crossing zero changes IsExpandVisible, so the template is rebuilt once
                    // when expansion starts or ends and not on every frame; for example 0 to 0.3
                    // updates the template, while 0.3 to 0.6 does not.
                    if( oldVisible != newVisible )
                        ( ( InfoControl )s ).UpdateTemplateElements();
                } ) );

        /// <summary>
        /// Template parts filled by OnApplyTemplate; any of them is null when the template lacks
        /// that part, and every use checks for that.
        /// </summary>
        private InfoPartsPanel partsPanel;
        private ContentPresenter headerPresenter;
        private UIElement additionalInfoSeparator;
        private ContentPresenter additionalInfoPresenter;
        private ContentPresenter expandedAdditionalInfoPresenter;
        private UIElement contentsSeparator;
        private ContentPresenter contentsPresenter;
        private bool templatesExpanded;
        /// <summary>
        /// Non-null only while the hover delay is pending; OnMouseLeave cancels it.
        /// </summary>
        private DispatcherTimer hoverTimer;

        /// <summary>
        /// Written by MeasureOverride as the child's height in its collapsed state; it is also the
        /// height the unpinned control reports to its parent.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeightProperty =
          DependencyProperty.Register( "CollapsedHeight", typeof( double ), typeof( InfoControl ) );

        public static readonly DependencyProperty HyperlinkForegroundProperty =
          DependencyProperty.Register( "HyperlinkForeground", typeof( Brush ),
              typeof( InfoControl ), new PropertyMetadata( ( PropertyChangedCallback )null ) );

        static InfoControl()
        {
            // Makes the default style keyed by this type supply the template that holds the PART_
            // elements.
            DefaultStyleKeyProperty.OverrideMetadata( typeof( InfoControl ),
              new FrameworkPropertyMetadata( typeof( InfoControl ) ) );
        }

        public InfoControl()
        {
            Loaded += InfoControl_Loaded;
        }

        public bool StyleAsToolTip
        {
            get { return ( bool )GetValue( StyleAsToolTipProperty ); }
            set { SetValue( StyleAsToolTipProperty, value ); }
        }

        public bool CanExpand
        {
            get { return ( bool )GetValue( CanExpandProperty ); }
            private set
            {
                SetValue( CanExpandPropertyKey, value );
            }
        }

        public ExpandDirection ExpandDirection
        {
            get { return ( ExpandDirection )GetValue( ExpandDirectionProperty ); }
            set { SetValue( ExpandDirectionProperty, value ); }
        }

        public double CollapsedHeight
        {
            get { return ( double )GetValue( CollapsedHeightProperty ); }
            set { SetValue( CollapsedHeightProperty, value ); }
        }

        public double FullHeight
        {
            get { return ( double )GetValue( FullHeightProperty ); }
            set { SetValue( FullHeightProperty, value ); }
        }

        public object Header
        {
            get { return GetValue( HeaderProperty ); }
            set { SetValue( HeaderProperty, value ); }
        }

        public object AdditionalInfo
        {
            get { return GetValue( AdditionalInfoProperty ); }
            set { SetValue( AdditionalInfoProperty, value ); }
        }

        public object ExpandedAdditionalInfo
        {
            get { return GetValue( ExpandedAdditionalInfoProperty ); }
            set { SetValue( ExpandedAdditionalInfoProperty, value ); }
        }

        public Brush HyperlinkForeground
        {
            get { return ( Brush )GetValue( HyperlinkForegroundProperty ); }
            set { SetValue( HyperlinkForegroundProperty, value ); }
        }

        public object Contents
        {
            get { return GetValue( ContentsProperty ); }
            set { SetValue( ContentsProperty, value ); }
        }

        public IFormattedTextBuilderFactory TextBuilderFactory
        {
            get { return ( IFormattedTextBuilderFactory )GetValue( TextBuilderFactoryProperty ); }
            set { SetValue( TextBuilderFactoryProperty, value ); }
        }

        public bool IsPinned
        {
            get { return ( bool )GetValue( IsPinnedProperty ); }
            set { SetValue( IsPinnedProperty, value ); }
        }

        public bool IsExpanding
        {
            get { return ( bool )GetValue( IsExpandingProperty ); }
            set { SetValue( IsExpandingProperty, value ); }
        }

        public ICommand LinkClickCommand
        {
            get { return ( ICommand )GetValue( LinkClickCommandProperty ); }
            set { SetValue( LinkClickCommandProperty, value ); }
        }

        public double ExpandProgress
        {
            get { return ( double )GetValue( ExpandProgressProperty ); }
            set { SetValue( ExpandProgressProperty, value ); }
        }

        public bool PinVisible
        {
            get { return ( bool )GetValue( PinVisibleProperty ); }
            set { SetValue( PinVisibleProperty, value ); }
        }

        private void InfoControl_Loaded( object sender, RoutedEventArgs e )
        {
        }

        private void UpdateLinkClickCommand( ICommand command )
        {
        }

        protected override void OnMouseEnter( MouseEventArgs e )
        {
            base.OnMouseEnter( e );
            // When unpinned, expansion waits 100 ms, so a pointer that just passes over the
            // control and leaves sooner never expands it.
            if ( !this.IsPinned )
            {
                this.hoverTimer = new DispatcherTimer();
                this.hoverTimer.Interval = TimeSpan.FromMilliseconds( 100 );
                this.hoverTimer.Tick += ( s, he ) =>
                {
                    // The timer fires once; it is stopped and dropped so that OnMouseLeave finds
                    // nothing pending.
                    hoverTimer.Stop();
                    this.hoverTimer = null;
                    this.IsExpanding = true;
                };
                this.hoverTimer.Start();
            }
            else
                this.IsExpanding = true;

        }

        protected override void OnMouseLeave( MouseEventArgs e )
        {
            base.OnMouseLeave( e );
            // A pending delay is cancelled so its tick cannot expand the control after the pointer
            // has gone.
            if( this.hoverTimer != null )
            {
                this.hoverTimer.Stop();
                this.hoverTimer = null;
            }
            // When pinned and expandable, coercion keeps IsExpanding true despite this false.
            this.IsExpanding = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Re-reading every part lets a new template replace the old parts; a part of the wrong
            // type becomes null through the as cast.
            this.partsPanel = this.GetTemplateChild( "PART_PartsPanel" ) as InfoPartsPanel;
            this.headerPresenter = this.GetTemplateChild( "PART_HeaderContent" ) as ContentPresenter;
            this.additionalInfoSeparator = this.GetTemplateChild( "PART_AdditionalInfoSeparator" ) as UIElement;
            this.additionalInfoPresenter = this.GetTemplateChild( "PART_AdditionalInfoContent" ) as ContentPresenter;
            this.expandedAdditionalInfoPresenter = this.GetTemplateChild( "PART_ExpandedAdditionalInfoContent" ) as ContentPresenter;
            this.contentsSeparator = this.GetTemplateChild( "PART_ContentsSeparator" ) as UIElement;
            this.contentsPresenter = this.GetTemplateChild( "PART_ContentsContent" ) as ContentPresenter;

            if( this.headerPresenter != null )
            {
                // The header is flagged for both states, so it shows whether collapsed or
                // expanded.
                InfoPartsPanel.SetIsCollapsedPart( this.headerPresenter, true );
                InfoPartsPanel.SetIsExpandedPart( this.headerPresenter, true );
            }
            if( this.additionalInfoSeparator != null )
            {
                InfoPartsPanel.SetIsCollapsedPart( this.additionalInfoSeparator, true );
                InfoPartsPanel.SetIsExpandedPart( this.additionalInfoSeparator, true );
                // The short additional info is flagged as fill element only when the template also
                // has its separator.
                if( this.additionalInfoPresenter != null )
                    InfoPartsPanel.SetFillElement( this.additionalInfoPresenter, true );
            }
            if( this.additionalInfoPresenter != null )
            {
                // Its expanded-part flag is left to UpdateTemplateElements, because it depends on
                // whether ExpandedAdditionalInfo is set.
                InfoPartsPanel.SetIsCollapsedPart( this.additionalInfoPresenter, true );
            }
            if( this.expandedAdditionalInfoPresenter != null )
            {
                InfoPartsPanel.SetIsExpandedPart( this.expandedAdditionalInfoPresenter, true );
                InfoPartsPanel.SetFillElement( this.expandedAdditionalInfoPresenter, true );
            }
            // The contents and their separator are flagged only as expanded parts.
            if( this.contentsSeparator != null )
                InfoPartsPanel.SetIsExpandedPart( this.contentsSeparator, true );
            if( this.contentsPresenter != null )
                InfoPartsPanel.SetIsExpandedPart( this.contentsPresenter, true );

            // Property callbacks that ran before the template existed found no parts, so the
            // current values are pushed into the new parts here.
            this.UpdateTemplateElements();
        }

        /// <summary>
        /// Returning no clip lets the child draw outside the slot, which the unpinned expansion in
        /// ArrangeOverride relies on, both below the slot and above it at a negative offset.
        /// </summary>
        protected override Geometry GetLayoutClip( Size layoutSlotSize )
        {
            return null;
        }

        protected override Size MeasureOverride( Size constraint )
        {
            var child = this.VisualChildrenCount > 0 ? this.GetVisualChild( 0 ) as FrameworkElement : null;
            if( child != null )
            {
                bool isExpandVisible = this.IsExpandVisible;

                child.Measure( new Size( constraint.Width, constraint.Height ) );

                var desiredSize = child.DesiredSize;
                double fullHeight = desiredSize.Height;
                // The height the parts panel adds when expanded; 0 when the template has no parts
                // panel.
                double extra = partsPanel != null ? partsPanel.ExpandedHeight - partsPanel.CollapsedHeight : 0;
                // The child is measured in whichever state the panel is in, so the other height is
                // derived from that by the extra. Example with extra 150: measured expanded at
                // 230, Collapsed is 80 and Full is 230; measured collapsed at 80, Collapsed is 80
                // and Full is 230.
                if( isExpandVisible )
                {
                    this.CollapsedHeight = fullHeight - extra;
                    this.FullHeight = fullHeight;
                }
                else
                {
                    this.CollapsedHeight = fullHeight;
                    this.FullHeight = fullHeight + extra;
                }

                // A pinned control reserves the full height in layout; an unpinned one reserves
                // only the collapsed height and overflows while expanding.
                if( this.IsPinned )
                    return new Size( desiredSize.Width, extra + this.CollapsedHeight );
                else
                    return new Size( desiredSize.Width, this.CollapsedHeight );
            }

            return base.MeasureOverride( constraint );
        }

        protected override Size ArrangeOverride( Size arrangeBounds )
        {
            var child = this.VisualChildrenCount > 0 ? this.GetVisualChild( 0 ) as FrameworkElement : null;
            // A pinned control was measured at full height, so the base arrange fits its child to
            // that slot with no animation.
            if( this.IsPinned || child == null )
                return base.ArrangeOverride( arrangeBounds );

            // Linear interpolation between the two heights: Collapsed 80, Full 230 and progress
            // 0.5 give 150 * 0.5 + 80 = 155.
            double actualHeight = (this.FullHeight - this.CollapsedHeight) * this.ExpandProgress + this.CollapsedHeight;

            // Expanding upward keeps the child's bottom on the slot's bottom: with an 80-high slot
            // and a height of 155, the top is placed at min(0, 80 - 155) = -75.
            if( this.ExpandDirection == ExpandDirection.Up )
                child.Arrange( new Rect( 0, Math.Min(0,arrangeBounds.Height-actualHeight), arrangeBounds.Width, actualHeight ) );
            else
                child.Arrange( new Rect( 0, 0, arrangeBounds.Width, actualHeight ) );

            // The control keeps its own collapsed slot size while the child grows past it.
            return arrangeBounds;
        }

        private bool IsExpandVisible
        {
            // ExpandProgress above zero keeps the expanded parts visible while a collapse
            // animation is still running after hover or pin has ended.
            get { return this.IsPinned || this.IsExpanding || this.ExpandProgress > 0; }
        }

        private object OnCoerceIsExpanding( object baseValue )
        {
            // Pinning forces expansion and an empty expandable area forbids it: a base value of
            // false gives true when pinned and CanExpand is true, and CanExpand false gives false
            // for any base value.
            return ((bool)baseValue || this.IsPinned) && CanExpand;
        }

        private void UpdateTemplateElements()
        {
            bool isExpandVisible = this.IsExpandVisible;

            if( this.partsPanel != null )
                this.partsPanel.IsExpanded = isExpandVisible;

            // With all four content values null, the whole child is collapsed at the end of this
            // method, so the control takes no space.
            bool hasVisibleContents = this.Header != null || this.AdditionalInfo != null || this.ExpandedAdditionalInfo != null || this.Contents != null;

            if( this.headerPresenter != null )
            {
                this.headerPresenter.Content = this.Header;
                this.headerPresenter.Visibility = this.Header != null ? Visibility.Visible : Visibility.Collapsed;
                // A presenter with no content has its DataContext cleared; the same is done for
                // the other presenters.
                if( this.Header == null )
                    this.headerPresenter.DataContext = null;
            }

            if (this.expandedAdditionalInfoPresenter != null )
            {
                // The content is set only when the reference changed, so the same object is not
                // assigned to the presenter again on every update.
                if (this.expandedAdditionalInfoPresenter.Content != this.ExpandedAdditionalInfo )
                    this.expandedAdditionalInfoPresenter.Content = this.ExpandedAdditionalInfo;
                // Hidden, unlike Collapsed, keeps the element's place in layout while it is not
                // drawn; the expanded info uses it while the control is collapsed.
                if( this.ExpandedAdditionalInfo != null )
                    this.expandedAdditionalInfoPresenter.Visibility = isExpandVisible ? Visibility.Visible : Visibility.Hidden;
                else
                {
                    this.expandedAdditionalInfoPresenter.Visibility = Visibility.Collapsed;
                    this.expandedAdditionalInfoPresenter.DataContext = null;
                }
            }

            if( this.additionalInfoPresenter != null )
            {
                this.additionalInfoPresenter.Content = this.AdditionalInfo;
                // When expanded and a longer version exists, the short info is hidden so that the
                // expanded info is shown in its place.
                if( this.AdditionalInfo != null )
                    this.additionalInfoPresenter.Visibility = !isExpandVisible || this.ExpandedAdditionalInfo == null ? Visibility.Visible : Visibility.Hidden;
                else
                {
                    this.additionalInfoPresenter.Visibility = Visibility.Collapsed;
                    this.additionalInfoPresenter.DataContext = null;
                }
                // The short info takes part in the expanded state only when there is no expanded
                // version to stand in for it.
                InfoPartsPanel.SetIsExpandedPart( this.additionalInfoPresenter, this.ExpandedAdditionalInfo == null );
            }

            if( this.contentsPresenter != null )
            {
                this.contentsPresenter.Content = this.Contents;
                if( this.Contents != null )
                    this.contentsPresenter.Visibility = isExpandVisible ? Visibility.Visible : Visibility.Hidden;
                else
                {
                    this.contentsPresenter.Visibility = Visibility.Collapsed;
                    this.contentsPresenter.DataContext = null;
                }
            }

            this.UpdateSeparators();
            // Recorded only; nothing in this class reads it.
            this.templatesExpanded = isExpandVisible;

            var child = this.VisualChildrenCount > 0 ? this.GetVisualChild( 0 ) as FrameworkElement : null;
            if( child != null )
                child.Visibility = hasVisibleContents ? Visibility.Visible : Visibility.Collapsed;

            // Only the expanded info or the contents give the control something to expand to; a
            // header or short info alone does not, and a false here turns IsExpanding false
            // through coercion the next time it is coerced.
            this.CanExpand = this.ExpandedAdditionalInfo != null || this.Contents != null;
        }

        private void UpdateSeparators()
        {
            // The header separator is needed when the header sits above any other content, and the
            // contents separator when some info sits above the contents.
            bool visibleHeaderAndContents = this.Header != null && (this.AdditionalInfo != null || this.ExpandedAdditionalInfo != null || this.Contents != null);
            bool visibleAdditionalInfoAndContents = (this.AdditionalInfo != null || this.ExpandedAdditionalInfo!=null) && this.Contents != null;

            Visibility headerSeparatorVisibility;
            Visibility contentsSeparatorVisibility;
            if( this.IsExpandVisible )
            {
                headerSeparatorVisibility = visibleHeaderAndContents ? Visibility.Visible : Visibility.Collapsed;
                contentsSeparatorVisibility = visibleAdditionalInfoAndContents ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // Collapsed, the header separator is drawn only when the short info follows the
                // header. If it would show only in the expanded state, it is Hidden so it keeps
                // its space. Example: a header and contents alone give a Hidden header separator
                // and a Collapsed contents separator.
                if( this.Header != null && this.AdditionalInfo != null )
                    headerSeparatorVisibility = Visibility.Visible;
                else
                    headerSeparatorVisibility = visibleHeaderAndContents ? Visibility.Hidden : Visibility.Collapsed;

                // The contents are not drawn in the collapsed state, so this separator at most
                // keeps its space by being Hidden.
                contentsSeparatorVisibility = visibleAdditionalInfoAndContents ? Visibility.Hidden : Visibility.Collapsed;
            }

            if( this.additionalInfoSeparator != null )
                this.additionalInfoSeparator.Visibility = headerSeparatorVisibility;
            if( this.contentsSeparator != null )
                this.contentsSeparator.Visibility = contentsSeparatorVisibility;
        }
    }
}
