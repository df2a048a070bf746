/*
 * Wraps a value, reports every assignment to a listener with the old and new values, and converts
 * implicitly to the raw value.
 */
namespace AlreNor.Tools.Class {
    public class ObservableProperty<T> {
        private T value;
        public ObservableProperty() {}

        public ObservableProperty(T initialValue) {
            this.value = initialValue;
        }

        public delegate void OnChange(T previousValue, T currentValue);
        public OnChange OnValueChanged;
        
        public T Value {
            get => this.value;
            set {
                // The listener runs before the field changes, so reading Value inside it still
                // gives the old value; it fires even when both values are equal.
                this.NotifyChange(this.value, value);
                this.value = value;
            }
        }

        private void NotifyChange(T previousValue, T currentValue) {
            if (this.OnValueChanged != null) {
                this.OnValueChanged(previousValue, currentValue);
            }
        }
        public static implicit operator T(ObservableProperty<T> o) {
            return o.Value;
        }
    }
}
