namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Keeps the last few token kinds a lexer emitted. GetNewest(0) is the newest; a position
    /// before the first token inserted reads as the default kind.
    /// </summary>
    public class TokenBuffer<T>
    {
        private readonly T[] items;
        private int count;
        private int next;

        public TokenBuffer(int capacity)
        {
            items = new T[capacity];
        }

        public void Insert(T item)
        {
            items[next] = item;
            next = (next + 1) % items.Length;
            if (count < items.Length)
                count++;
        }

        public T GetNewest(int age)
        {
            if (age < 0 || age >= count)
                return default(T);
            return items[(next - 1 - age + items.Length) % items.Length];
        }
    }
}
