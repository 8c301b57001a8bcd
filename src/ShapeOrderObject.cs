using System;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// A body picture with its index in its own collection and its place in the text. Sorting a
    /// list of these orders the pictures by Start.
    /// </summary>
    public class ShapeOrderObject : IComparable<ShapeOrderObject>
    {
        public bool InlineSHape = false;
        public int ShapeNr = -1;
        public int Start = -1;

        public int CompareTo(ShapeOrderObject other)
        {
            return Start.CompareTo(other.Start);
        }
    }
}
