/*
 * An observable collection that also carries a group name of any type and an icon string, copying
 * its items in at construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObvaTo.VelneLin.Data
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public Grouping(K name, IEnumerable<T> items) : this(name, items, string.Empty)
        { }

        public Grouping(K name, IEnumerable<T> items, string icon)
        {
            this.Name = name;
            this.Icon = icon;
            foreach (T item in items)
            {
                // Items is the underlying list, so these additions raise no collection-change
                // notifications.
                this.Items.Add(item);
            }
        }

        public K Name { get; private set; }


        public string Icon { get; private set; }
    }
}
