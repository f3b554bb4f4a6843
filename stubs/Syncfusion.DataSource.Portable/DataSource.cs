// Stand-in for Syncfusion.DataSource.Portable's DataSource: the items of a list with the filter that picks those displayed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Syncfusion.DataSource
{
    /// <summary>Source holds the items; DisplayItems those the Filter passes, refreshed by RefreshFilter.</summary>
    public class DataSource
    {
        IEnumerable cOrigem;

        public event NotifyCollectionChangedEventHandler FilterChanged;

        public IEnumerable Source
        {
            get => cOrigem;
            set
            {
                cOrigem = value;
                Filtra();
            }
        }

        public Predicate<object> Filter { get; set; }

        public IList<object> DisplayItems { get; private set; } = new List<object>();

        public void RefreshFilter()
        {
            Filtra();
            FilterChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void Filtra()
        {
            DisplayItems = (cOrigem ?? new object[0]).Cast<object>().Where(i => Filter == null || Filter(i)).ToList();
        }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    // The app imports this namespace and uses nothing from it.
    internal static class FunctionalExtensions
    {
    }
}
