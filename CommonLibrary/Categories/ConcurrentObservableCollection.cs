using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CommonLibrary.Categories
{
    /// <summary>
    /// 可由多个线程修改的 ObservableCollection（每次修改加锁）
    /// </summary>
    public class ConcurrentObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object sync = new object();

        public void AddRange(IEnumerable<T> items)
        {
            lock (sync)
            {
                foreach (T item in items)
                {
                    Add(item);
                }
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (sync)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (sync)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (sync)
            {
                base.SetItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            lock (sync)
            {
                base.ClearItems();
            }
        }
    }
}
