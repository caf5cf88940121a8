/*
 * Keeps a ListView's selected item scrolled into view in three ways: after the list loads,
 * whenever its ItemsSource changes; whenever BringToView is set to true, after which the property
 * resets itself; and for each ListBoxItem whose ScrollToView attached property is true, when that
 * item is selected. A selected ScrollToView item also watches for lost focus, and once keyboard
 * focus has left it, the TIFDestinationIndex of its bound TIFModel is cleared. All scrolling and
 * clearing is queued at ApplicationIdle priority, so it runs after pending layout and focus
 * changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Interactivity;
using P2FModels;

namespace Print2Fax.Behaviors
{
    public class ListViewBehavior : Behavior<ListView>
    {
        #region Dependency Properties

        /// <summary>
        /// BringToView works as a one-shot trigger: setting it to true queues a scroll, and the
        /// queued work sets it back to false, so the next true assignment fires again.
        /// </summary>
        public static readonly DependencyProperty BringToViewProperty =
            DependencyProperty.Register("BringToView", typeof(bool), typeof(ListViewBehavior),
            new PropertyMetadata(false, OnBringToViewChanged));

        public bool BringToView
        {
            get { return (bool)GetValue(BringToViewProperty); }
            set { SetValue(BringToViewProperty, value); }
        }

        //Attached property used to setting from xaml
        public static readonly DependencyProperty ScrollToViewProperty =
            DependencyProperty.RegisterAttached("ScrollToView", typeof(bool), typeof(ListViewBehavior),
            new PropertyMetadata(false, ScrollToViewChanged));

        /// <summary>
        /// These are the Get/Set accessors WPF expects for an attached property, so XAML can set
        /// ScrollToView on any element.
        /// </summary>
        public static bool GetScrollToView(DependencyObject obj)
        { return (bool)obj.GetValue(ScrollToViewProperty); }

        public static void SetScrollToView(DependencyObject obj, bool value)
        { obj.SetValue(ScrollToViewProperty, value); }

        #endregion //Dependency Properties

        #region Overriden Methods

        protected override void OnAttached()
        {
            base.OnAttached();
            // The ItemsSource hook is added only once the list has loaded.
            this.AssociatedObject.Loaded += new RoutedEventHandler(OnListViewLoaded);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= new RoutedEventHandler(OnListViewLoaded);
            // The descriptor subscription is not tied to the behavior's lifetime, so it is removed
            // here explicitly.
            DependencyPropertyDescriptor.FromProperty(ListView.ItemsSourceProperty, typeof(ListView))?.RemoveValueChanged(this.AssociatedObject, OnItemsSourceChanged);
        }

        private void OnListViewLoaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor prop = DependencyPropertyDescriptor.FromProperty(ListView.ItemsSourceProperty, typeof(ListView));

            if (prop != null)
            {
                // ListView has no ItemsSource changed event, so the property descriptor supplies
                // the notification. Removing before adding keeps a single handler when the list
                // is loaded again.
                prop.RemoveValueChanged(this.AssociatedObject, OnItemsSourceChanged);
                prop.AddValueChanged(this.AssociatedObject, OnItemsSourceChanged);
            }
        }
        
        private void OnItemsSourceChanged(object sender, EventArgs e)
        {
            if (this.AssociatedObject == null)
                return;

            // Queued at idle priority so the new items exist before ScrollIntoView runs;
            // SelectedItem is read when the queued work runs, not now.
            this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    this.AssociatedObject.ScrollIntoView(this.AssociatedObject.SelectedItem);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        #endregion //Overrden Methods

        #region Private Methods
        
        // Scrolls the selected item into view and resets the BringToView property
        private static void OnBringToViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true does anything; the reset to false made below comes back
            // through this callback and stops here.
            if (System.Convert.ToBoolean(e.NewValue) == false)
                return;
            
            ListViewBehavior behavior = d as ListViewBehavior;
            
            behavior.AssociatedObject.Dispatcher.BeginInvoke(new Action(() => 
                {
                    behavior.AssociatedObject.ScrollIntoView(behavior.AssociatedObject.SelectedItem);
                    behavior.BringToView = false;
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private static void ScrollToViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ListBoxItem and its subclasses, such as ListViewItem, react; the property is
            // ignored on other elements.
            ListBoxItem item = d as ListBoxItem;
            
            if (item == null)
                return;
            
            if ((e.NewValue is bool) == false)
                return;

            // True subscribes only to Selected, because LostFocus is added on selection, while
            // false removes both handlers.
            if ((bool)e.NewValue)
            {
                item.Selected += OnListBoxItemSelected;
            }
            else
            {
                item.Selected -= OnListBoxItemSelected;
                item.LostFocus -= OnListBoxItemLostFocus;
            }
        }
        
        private static void OnListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles, so this accepts only the event raised by this item itself.
            if (sender != e.OriginalSource)
                return;

            var item = e.OriginalSource as ListBoxItem;
            // Removing before adding keeps a single LostFocus handler when the same item is
            // selected repeatedly.
            item.LostFocus -= OnListBoxItemLostFocus;
            item.LostFocus += OnListBoxItemLostFocus;
            if (item != null) 
                item.BringIntoView();
        }

        private static void OnListBoxItemLostFocus(object sender, RoutedEventArgs e)
        {
            var item = sender as ListBoxItem;
            var tifItem = item?.DataContext as TIFModel;

            // LostFocus also fires when focus moves to a child inside the item, so the
            // IsKeyboardFocusWithin check, made after focus settles, clears the index only once
            // focus has left the item entirely.
            item?.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!item.IsKeyboardFocusWithin)
                {
                    tifItem.TIFDestinationIndex = null;
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        #endregion //Private Methods
    }
}
