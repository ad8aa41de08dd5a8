// Stand-in for JsonFx 2 (JsonReader/JsonWriter and resolver strategies), implemented over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JsonFx.Serialization;
using JsonFx.Serialization.Resolvers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Serialization
{
    public interface IResolverStrategy { }

    public class SerializationException : Exception
    {
        public SerializationException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class DeserializationException : SerializationException
    {
        public DeserializationException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class DataWriterSettings
    {
        public DataWriterSettings() : this(new PocoResolverStrategy()) { }
        public DataWriterSettings(IResolverStrategy resolverStrategy) { ResolverStrategy = resolverStrategy; }
        public IResolverStrategy ResolverStrategy { get; private set; }
        public bool PrettyPrint { get; set; }
    }

    public class DataReaderSettings
    {
        public DataReaderSettings() : this(new PocoResolverStrategy()) { }
        public DataReaderSettings(IResolverStrategy resolverStrategy) { ResolverStrategy = resolverStrategy; }
        public IResolverStrategy ResolverStrategy { get; private set; }
    }

    // Maps a resolver strategy onto Newtonsoft contracts: public fields and public read/write properties.
    internal class StrategyContractResolver : DefaultContractResolver
    {
        static readonly Dictionary<Type, StrategyContractResolver> s_cache = new Dictionary<Type, StrategyContractResolver>();
        readonly PocoResolverStrategy strategy;
        readonly bool skipsValues;

        StrategyContractResolver(PocoResolverStrategy s)
        {
            strategy = s; IgnoreSerializableAttribute = true; IgnoreSerializableInterface = true;
            skipsValues = s.GetType().GetMethod("IsValueIgnored").DeclaringType != typeof(PocoResolverStrategy);
        }

        internal static JsonSerializerSettings Settings(IResolverStrategy s, bool indent)
        {
            var poco = s as PocoResolverStrategy ?? new PocoResolverStrategy();
            StrategyContractResolver r;
            lock (s_cache) if (!s_cache.TryGetValue(poco.GetType(), out r)) s_cache[poco.GetType()] = r = new StrategyContractResolver(poco);
            var set = new JsonSerializerSettings
            {
                ContractResolver = r,
                Formatting = indent ? Formatting.Indented : Formatting.None,
                DateParseHandling = DateParseHandling.None,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ReferenceLoopHandling = ReferenceLoopHandling.Error,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MaxDepth = 128,
            };
            set.Converters.Add(new StringEnumConverter());
            set.Converters.Add(new PlainObjectConverter());
            return set;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization ms)
        {
            var result = new List<JsonProperty>();
            const BindingFlags pub = BindingFlags.Public | BindingFlags.Instance;
            var seen = new HashSet<string>();
            foreach (var p in type.GetProperties(pub))
            {
                if (p.GetIndexParameters().Length > 0 || strategy.IsPropertyIgnored(p)) continue;
                bool get = p.GetGetMethod() != null, set = p.GetSetMethod() != null;
                if (!set || !seen.Add(p.Name)) continue;
                result.Add(Make(p, get, true));
            }
            foreach (var f in type.GetFields(pub))
            {
                if (strategy.IsFieldIgnored(f) || !seen.Add(f.Name)) continue;
                result.Add(Make(f, true, !f.IsInitOnly && !f.IsLiteral));
            }
            return result;
        }

        JsonProperty Make(MemberInfo m, bool readable, bool writable)
        {
            var jp = base.CreateProperty(m, MemberSerialization.OptOut);
            jp.PropertyName = m.Name;
            jp.Ignored = false;
            jp.Readable = readable;
            jp.Writable = writable;
            if (skipsValues) jp.ShouldSerialize = target => !strategy.IsValueIgnored(m, jp.ValueProvider.GetValue(target));
            return jp;
        }
    }

    // Untyped values read as JsonFx gives them: Dictionary<string,object>, object[], string, bool, int/long/double, null.
    internal class PlainObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type t) { return t == typeof(object); }
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter w, object v, JsonSerializer s) { throw new NotSupportedException(); }
        public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s) { return ToPlain(JToken.Load(r)); }

        internal static object ToPlain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in ((JObject)t).Properties()) d[p.Name] = ToPlain(p.Value);
                    return d;
                case JTokenType.Array: return t.Select(ToPlain).ToArray();
                case JTokenType.Integer:
                    var v = ((JValue)t).Value;
                    if (v is System.Numerics.BigInteger) return (double)(System.Numerics.BigInteger)v;
                    long l = Convert.ToInt64(v);
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Float: return Convert.ToDouble(((JValue)t).Value);
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return ((JValue)t).Value;
            }
        }
    }
}

namespace JsonFx.Serialization.Resolvers
{
    // Public instance fields (not [NonSerialized]) and public properties; delegates are left out.
    public class PocoResolverStrategy : IResolverStrategy
    {
        public virtual bool IsFieldIgnored(FieldInfo f)
        {
            return f.IsStatic || (f.Attributes & FieldAttributes.NotSerialized) != 0 || IsSkipped(f, f.FieldType);
        }

        public virtual bool IsPropertyIgnored(PropertyInfo p)
        {
            return IsSkipped(p, p.PropertyType);
        }

        public virtual bool IsValueIgnored(MemberInfo member, object value) { return false; }

        protected static bool IsSkipped(MemberInfo m, Type t)
        {
            return typeof(Delegate).IsAssignableFrom(t) || m.GetCustomAttributes(true).Any(a => a.GetType().Name == "JsonIgnoreAttribute");
        }
    }

    /// <summary>
    /// In this stub the class is identical to PocoResolverStrategy, so [JsonName] renames are never
    /// applied and every member keeps its C# name. In JsonFx, JsonResolverStrategy reads the JSON
    /// name attributes.
    /// </summary>
    public class JsonResolverStrategy : PocoResolverStrategy { }
}

namespace JsonFx.AddOns
{
    // Leaves members whose value is null out of the output.
    public class SkipNullJsonResolverStrategy : JsonResolverStrategy
    {
        public override bool IsValueIgnored(MemberInfo member, object value) { return value == null; }
    }
}

namespace JsonFx.Json
{
    public class JsonReader
    {
        readonly JsonSerializerSettings settings;

        public JsonReader() : this(new DataReaderSettings()) { }
        public JsonReader(DataReaderSettings settings)
        {
            this.settings = StrategyContractResolver.Settings(settings.ResolverStrategy, false);
            // A null for a value-type member leaves the member as it is.
            this.settings.Error = (o, e) => { if (e.ErrorContext.Error.Message.StartsWith("Error converting value {null}")) e.ErrorContext.Handled = true; };
        }

        public T Read<T>(string input) { return (T)Read(input, typeof(T)); }

        public object Read(string input) { return Read(input, typeof(object)); }

        public object Read(string input, Type targetType)
        {
            if (string.IsNullOrWhiteSpace(input)) return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            try
            {
                var v = JsonConvert.DeserializeObject(input, targetType, settings);
                if (v == null && targetType.IsValueType) v = Activator.CreateInstance(targetType);
                return v;
            }
            catch (JsonException e) { throw new DeserializationException(e.Message, e); }
        }
    }

    public class JsonWriter
    {
        readonly JsonSerializerSettings settings;

        public JsonWriter() : this(new DataWriterSettings()) { }
        public JsonWriter(DataWriterSettings settings) { this.settings = StrategyContractResolver.Settings(settings.ResolverStrategy, settings.PrettyPrint); }

        public string Write(object data)
        {
            try { return JsonConvert.SerializeObject(data, settings); }
            catch (JsonException e) { throw new SerializationException(e.Message, e); }
        }
    }
}
