// Stands in for Android: java.lang.Object, the base of every bound Java type.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        // As in the bindings, strings and numbers convert to Java objects (java.lang.String, Integer).
        public static implicit operator Object(string value) => value == null ? null : new Boxed(value);
        public static implicit operator Object(int value) => new Boxed(value);

        sealed class Boxed : Object
        {
            readonly object value;
            internal Boxed(object value) { this.value = value; }
            public override string ToString() => value.ToString();
            public override bool Equals(object obj) => obj is Boxed b && value.Equals(b.value);
            public override int GetHashCode() => value.GetHashCode();
        }
    }
}
