// Stand-in for UniRx (legacy flavour): ReactiveProperty<T>, its typed kin, and plain-value JSON for them.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UniRx
{
    internal interface IBoxedReactive { object BoxedValue { get; set; } Type ValueType { get; } }

    /// <summary>
    /// UniRx has no Json.NET converter, so with the real library Json.NET would not write these
    /// properties as their bare inner value.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyJsonConverter))]
    public class ReactiveProperty<T> : IObservable<T>, IDisposable, IBoxedReactive
    {
        /// <summary>
        /// Fixed to the default comparer; UniRx instead reads a virtual EqualityComparer property
        /// that subclasses can override.
        /// </summary>
        static readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        T value;
        bool disposed;

        public ReactiveProperty() : this(default(T)) { }
        // Like UniRx, the constructor goes through the virtual SetValue.
        public ReactiveProperty(T initialValue) { SetValue(initialValue); }

        public T Value
        {
            get => value;
            set
            {
                if (comparer.Equals(this.value, value)) return;
                SetValue(value);
                Publish();
            }
        }

        public bool HasValue => true;

        protected virtual void SetValue(T value) { this.value = value; }

        public void SetValueAndForceNotify(T value)
        {
            SetValue(value);
            Publish();
        }

        void Publish()
        {
            if (disposed) return;
            foreach (var o in observers.ToArray()) o.OnNext(value);
        }

        // Subscribers get the current value at once, then every change.
        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) { observer.OnCompleted(); return Disposable.Empty; }
            observers.Add(observer);
            observer.OnNext(value);
            return Disposable.Create(() => observers.Remove(observer));
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            foreach (var o in observers.ToArray()) o.OnCompleted();
            observers.Clear();
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();

        object IBoxedReactive.BoxedValue { get => Value; set => Value = (T)value; }
        Type IBoxedReactive.ValueType => typeof(T);
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    public class DoubleReactiveProperty : ReactiveProperty<double>
    {
        public DoubleReactiveProperty() { }
        public DoubleReactiveProperty(double initialValue) : base(initialValue) { }
    }

    // Writes a reactive property as its plain inner value and reads it back the same way.
    internal sealed class ReactivePropertyJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IBoxedReactive).IsAssignableFrom(objectType);

        static Type Inner(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ReactiveProperty<>)) return t.GetGenericArguments()[0];
            return typeof(object);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var inner = Inner(objectType);
            var value = serializer.Deserialize(reader, inner);
            if (existingValue is IBoxedReactive existing && existingValue.GetType() == objectType) { existing.BoxedValue = value; return existing; }
            var ctor = objectType.GetConstructor(new[] { inner });
            if (ctor != null) return ctor.Invoke(new[] { value });
            var created = (IBoxedReactive)Activator.CreateInstance(objectType, true);
            created.BoxedValue = value;
            return created;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var r = (IBoxedReactive)value;
            serializer.Serialize(writer, r.BoxedValue, r.ValueType);
        }
    }
}
