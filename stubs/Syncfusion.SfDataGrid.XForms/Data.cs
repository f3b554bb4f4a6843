// Stand-in for Syncfusion.Data's collection view: the grid's records, filtered and ordered by group.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.Data
{
    public class RecordEntry
    {
        public object Data { get; internal set; }
    }

    public class Group
    {
        public object Key { get; internal set; }

        internal List<RecordEntry> Registros;
        internal bool Expandido = true;
    }

    /// <summary>The items that pass Filter, grouped by the grid's first group column; RefreshFilter applies a new Filter.</summary>
    public class CollectionViewAdv
    {
        readonly IEnumerable cOrigem;
        readonly Func<object, object> cChave;
        internal List<Group> Grupos = new List<Group>();
        internal event Action Mudou;

        internal CollectionViewAdv(IEnumerable origem, Func<object, object> chave)
        {
            cOrigem = origem;
            cChave = chave;
            Filtra();
        }

        public Predicate<object> Filter { get; set; }

        public List<RecordEntry> Records { get; private set; }

        public void RefreshFilter(bool ignoreFilter)
        {
            Filtra();
            Mudou?.Invoke();
        }

        void Filtra()
        {
            var cItens = (cOrigem ?? new object[0]).Cast<object>().Where(i => Filter == null || Filter(i));
            Grupos = cItens.GroupBy(i => cChave == null ? null : cChave(i))
                .Select(g => new Group { Key = g.Key, Registros = g.Select(i => new RecordEntry { Data = i }).ToList() }).ToList();
            Records = Grupos.SelectMany(g => g.Registros).ToList();
        }
    }
}

namespace Syncfusion.Data.Extensions
{
    // The app imports this namespace and uses nothing from it.
    internal static class FunctionalExtensions
    {
    }
}
