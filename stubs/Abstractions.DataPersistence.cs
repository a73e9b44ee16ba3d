// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence (served by no registry).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence
{
    public interface IRepository<T>
    {
        T[] GetAll();

        T[] GetAll(Func<T, bool> predicate);

        void AddRange(IEnumerable<T> items);

        Task AddRangeAsync(IEnumerable<T> items);

        void Update(IEnumerable<T> items);

        Task UpdateAsync(IEnumerable<T> items);

        void Delete(Func<T, bool> predicate);

        /// <summary>Deletes the items that match and returns them.</summary>
        T[] Extract(Func<T, bool> predicate);

        T GetOrAdd(object[] keys, Func<T> create);

        void AddOrUpdate(object[] keys, Func<T> create, Action<T> update);
    }
}
