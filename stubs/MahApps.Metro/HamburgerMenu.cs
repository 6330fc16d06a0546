// Stand-in for MahApps.Metro (HamburgerMenu / ItemClickEventArgs / SplitViewDisplayMode): a pane with a list of
// menu items beside the content; a click on an item raises ItemClick.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public enum SplitViewDisplayMode
    {
        Overlay,
        Inline,
        CompactOverlay,
        CompactInline
    }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(object clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public object ClickedItem { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs args);

    public class HamburgerMenu : ContentControl
    {
        private const double CompactPaneLength = 48;
        private const double OpenPaneLength = 240;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int),
            typeof(HamburgerMenu), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool),
            typeof(HamburgerMenu), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPaneChanged));
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register(nameof(DisplayMode), typeof(SplitViewDisplayMode),
            typeof(HamburgerMenu), new PropertyMetadata(SplitViewDisplayMode.CompactInline, OnPaneChanged));

        private FrameworkElement _pane;
        private FrameworkElement _content;

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        public event ItemClickEventHandler ItemClick;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public bool IsPaneOpen
        {
            get => (bool)GetValue(IsPaneOpenProperty);
            set => SetValue(IsPaneOpenProperty, value);
        }

        public SplitViewDisplayMode DisplayMode
        {
            get => (SplitViewDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _pane = GetTemplateChild("PART_Pane") as FrameworkElement;
            _content = GetTemplateChild("PART_Content") as FrameworkElement;
            if (GetTemplateChild("PART_ButtonsListView") is ListBox list)
            {
                list.PreviewMouseLeftButtonUp += (sender, e) =>
                {
                    if (ItemsControl.ContainerFromElement(list, (DependencyObject)e.OriginalSource) is ListBoxItem container)
                    {
                        ItemClick?.Invoke(this, new ItemClickEventArgs(list.ItemContainerGenerator.ItemFromContainer(container)));
                    }
                };
            }
            UpdatePane();
        }

        private static void OnPaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HamburgerMenu)d).UpdatePane();
        }

        /// <summary>
        /// Open: the pane is wide; closed: narrow in the compact modes, hidden otherwise. In the inline modes the
        /// content moves aside, in the overlay modes the open pane covers it.
        /// </summary>
        private void UpdatePane()
        {
            if (_pane == null || _content == null)
            {
                return;
            }

            var compact = DisplayMode == SplitViewDisplayMode.CompactOverlay || DisplayMode == SplitViewDisplayMode.CompactInline;
            var inline = DisplayMode == SplitViewDisplayMode.Inline || DisplayMode == SplitViewDisplayMode.CompactInline;
            var closedWidth = compact ? CompactPaneLength : 0;
            _pane.Width = IsPaneOpen ? OpenPaneLength : closedWidth;
            _content.Margin = new Thickness(inline ? _pane.Width : closedWidth, 0, 0, 0);
        }
    }
}
