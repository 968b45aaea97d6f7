/*
 * Pairs a value with a flag marking whether the queued entry is a removal; both are set once in
 * the constructor.
 */
namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class QueueItem<T>
    {
        public QueueItem(bool isRemoval, T item)
        {
            IsRemoval = isRemoval;
            Item = item;
        }

        public bool IsRemoval { get; private set; }

        public T Item { get; private set; }
    }
}
