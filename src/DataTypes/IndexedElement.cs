namespace MelleVel.DataTypes
{
    /// <summary>
    /// An element together with its index in the sequence it was taken from.
    /// </summary>
    public class IndexedElement<TIndex, TElement>
    {
        public TIndex Index { get; private set; }
        public TElement Element { get; private set; }

        public IndexedElement(TIndex Index, TElement Element)
        {
            this.Index = Index;
            this.Element = Element;
        }
    }
}
