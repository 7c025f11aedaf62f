namespace Tordadex.Sft.Utils
{
    /// <summary>
    /// Both parts are set once in the constructor and cannot be changed from outside.
    /// </summary>
    public class Pair<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }

        public Pair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
