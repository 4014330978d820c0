using System;

namespace Assets._Common
{
    /// <summary>
    /// Names an item, skill or mutagen definition. Two ids are equal when their Value strings are
    /// equal, so copies made from the same text find each other in lists and dictionaries.
    /// </summary>
    [Serializable]
    public class Id
    {
        public Id(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Id;
            return !ReferenceEquals(other, null) && Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }

        public static bool operator ==(Id a, Id b)
        {
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(Id a, Id b)
        {
            return !(a == b);
        }
    }
}
