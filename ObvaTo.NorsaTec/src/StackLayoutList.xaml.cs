/*
 * Renders a bindable collection as child views of a stack layout, one view per item, each built
 * from a data template. Assigning Items clears the children and builds a view for each item. When
 * the collection raises change notifications, the layout subscribes, so later adds, removes,
 * replacements, moves and resets update the children in place. Child order follows the
 * collection's order by index, so each handler edits Children at the indexes the event reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaTo.NorsaTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StackLayoutList : StackLayout
    {
        public StackLayoutList()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(StackLayoutList), null, BindingMode.TwoWay, null, ItemsChanged);

        public static readonly BindableProperty ItemDataTemplateProperty =
            BindableProperty.Create(nameof(ItemDataTemplate), typeof(DataTemplate), typeof(StackLayoutList), null, BindingMode.TwoWay);

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public DataTemplate ItemDataTemplate
        {
            get { return (DataTemplate)GetValue(ItemDataTemplateProperty); }
            set { SetValue(ItemDataTemplateProperty, value); }
        }

        /// <summary>
        /// Runs whenever Items is set; it returns early when the same reference is assigned again,
        /// so the existing views and subscription stay as they are.
        /// </summary>
        static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is StackLayoutList layout))
                return;

            if (oldValue == newValue)
                return;

            // Detaching the previous collection first stops its later events from editing children
            // that now belong to the new one.
            if (oldValue is INotifyCollectionChanged oldvalue)
                oldvalue.CollectionChanged -= layout.CollectionChanged;

            layout.Children.Clear();

            if (newValue is INotifyCollectionChanged newvalue)
                newvalue.CollectionChanged += layout.CollectionChanged;

            if (newValue != null)
                layout.CreateItems();
        }

        void CreateItems()
        {
            foreach (var item in Items)
                CreateItem(item, -1);
        }

        /// <summary>
        /// A negative index appends the view; any other index inserts it at that position. The
        /// template must yield a View, since its binding context is set directly.
        /// </summary>
        void CreateItem(object item, int index)
        {
            var v = ItemDataTemplate.CreateContent() as View;

            v.BindingContext = item;

            if (index < 0)
                Children.Add(v);
            else
                Children.Insert(index, v);
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var index = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                            CreateItem(item, index);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    {
                        Children.RemoveAt(e.OldStartingIndex);

                        CreateItem(e.NewItems[0], e.NewStartingIndex);

                        break;
                    }

                // The existing view is taken out and reinserted, so it is kept rather than rebuilt
                // from the template.
                case NotifyCollectionChangedAction.Move:
                    {
                        var item = Children[e.OldStartingIndex];

                        Children.RemoveAt(e.OldStartingIndex);

                        Children.Insert(e.NewStartingIndex, item);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    Children.RemoveAt(e.OldStartingIndex);
                    break;

                // A reset carries no item details, so every view is discarded and rebuilt from the
                // current Items.
                case NotifyCollectionChangedAction.Reset:
                    Children.Clear();
                    CreateItems();
                    break;
            }
        }
    }
}
