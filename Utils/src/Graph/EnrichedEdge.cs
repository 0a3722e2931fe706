namespace Utils.Graph
{
    /// <summary>
    /// An edge that carries a payload.
    /// </summary>
    public class EnrichedEdge<T> : Edge
    {
        public T Data { get; }

        public EnrichedEdge(int from, int to, T data) : base(from, to)
        {
            Data = data;
        }
    }
}
