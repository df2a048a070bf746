/*
 * Holds a plain mutable pair of a string key and a value of any type.
 */
namespace AlreNor.Tools.Class {
    public class CustomField<T> {
        public string Key;
        public T Value;

        public CustomField(string key, T value) {
            Key = key;
            Value = value;
        }
    }
}
