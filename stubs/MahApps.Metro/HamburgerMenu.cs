// Stand-in for MahApps.Metro (HamburgerMenu / ItemClickEventArgs / SplitViewDisplayMode): a pane with a list of
// menu items over the left side of the content; a click on an item raises ItemClick.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Only the mode the views set is drawn: closed, the pane is a narrow strip beside the content; open, it covers it.
    /// </summary>
    public enum SplitViewDisplayMode
    {
        CompactOverlay
    }

    public class ItemClickEventArgs : EventArgs
    {
        public object ClickedItem { get; set; }
    }

    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu));
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(HamburgerMenu));
        public static readonly DependencyProperty IsPaneOpenProperty =
            DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool), typeof(HamburgerMenu));

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// Unlike MahApps, where DisplayMode is a dependency property, here it is a plain property,
        /// so it cannot be bound, styled or animated.
        /// </summary>
        public SplitViewDisplayMode DisplayMode { get; set; }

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

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unlike MahApps, which checks for the part, a template without PART_ButtonsListView
            // makes this throw; here ItemClick comes from a left-button release over an item.
            var list = (ListBox)GetTemplateChild("PART_ButtonsListView");
            list.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                if (ItemsControl.ContainerFromElement(list, (DependencyObject)e.OriginalSource) is ListBoxItem container)
                {
                    ItemClick?.Invoke(this, new ItemClickEventArgs { ClickedItem = container.Content });
                }
            };
        }
    }
}
