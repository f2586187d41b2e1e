/*
 * Internal helper types for the LitJson serializer: delegates for custom exporters, importers and
 * wrapper factories, a nesting condition enum, and metadata that pairs a reflected member with its
 * type.
 */
using System;
using System.Reflection;

namespace LitJson {

    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }

    internal delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    internal delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    internal struct PropertyMetadata {
        public MemberInfo Info;
        public bool IsField;
        public Type Type;
    }

    public delegate IJsonWrapper WrapperFactory();
}
