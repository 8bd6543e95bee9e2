namespace Ed.Common {
    // A value that may be absent, e.g. the result of a script that returns nothing.
    public readonly struct Option<T> {
        public bool IsSome { get; }
        public T Value { get; }

        Option(T value) {
            IsSome = true;
            Value = value;
        }

        public static Option<T> Some(T value) => new Option<T>(value);
        public static Option<T> None => default;
    }
}
