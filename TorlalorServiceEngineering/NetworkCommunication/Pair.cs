/*
 * Read-only pair compared by value: Equals requires the other object to be a Pair<T1, T2> and
 * matches each component with its default equality comparer. GetHashCode combines the two
 * component hashes as first * 31 + second, so equal pairs hash alike and a pair can key a
 * dictionary.
 */
using System.Collections.Generic;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// Two values, equal when both values are equal.
    /// </summary>
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }

        public override bool Equals(object obj)
        {
            Pair<T1, T2> other = obj as Pair<T1, T2>;
            return other != null && EqualityComparer<T1>.Default.Equals(First, other.First)
                && EqualityComparer<T2>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            // Null components hash to 0 through the default comparer; the multiplication can
            // overflow, which wraps in the default unchecked context.
            return EqualityComparer<T1>.Default.GetHashCode(First) * 31 + EqualityComparer<T2>.Default.GetHashCode(Second);
        }
    }
}
