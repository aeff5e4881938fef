// Stand-in for the Azure Mobile Apps client, written for this app: how items become JSON. Properties
// marked [UpdatedAt], [Version], [CreatedAt] get the system names, read-only properties are left out,
// DateTime and DateTimeOffset values go out as ISO 8601 UTC (as the server writes them); DateTime
// values come back as local time.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices
{
    internal static class MobileServiceSerializer
    {
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new MobileServiceContractResolver(),
            DateParseHandling = DateParseHandling.None,
            Converters = { new LocalDateTimeConverter() }
        });

        public static JObject ToJObject(object item)
        {
            return JObject.FromObject(item, Serializer);
        }

        /// <summary>
        /// Reads JSON text and keeps date strings as strings.
        /// </summary>
        public static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.Load(reader);
            }
        }

        /// <summary>
        /// Sends an item (local or server shape) through the model type, so it carries the client's property names.
        /// </summary>
        public static JObject Normalize(JObject item, Type type)
        {
            return ToJObject(item.ToObject(type, Serializer));
        }

        public static string GetId(JObject item)
        {
            return (string)item.GetValue("id", StringComparison.OrdinalIgnoreCase);
        }

        public static void SetId(object item, string id)
        {
            var contract = (JsonObjectContract)Serializer.ContractResolver.ResolveContract(item.GetType());
            contract.Properties.GetClosestMatchProperty("id").ValueProvider.SetValue(item, id);
        }
    }

    internal class MobileServiceContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member.IsDefined(typeof(UpdatedAtAttribute), true))
                property.PropertyName = "updatedAt";
            else if (member.IsDefined(typeof(VersionAttribute), true))
                property.PropertyName = "version";
            else if (member.IsDefined(typeof(CreatedAtAttribute), true))
                property.PropertyName = "createdAt";
            if (!property.Writable)
                property.Ignored = true;
            return property;
        }
    }

    internal class LocalDateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?)
                || objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var utc = value is DateTimeOffset offset ? offset.UtcDateTime : ((DateTime)value).ToUniversalTime();
            writer.WriteValue(utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?))
                return reader.Value is string text ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                    : reader.Value is DateTime date ? new DateTimeOffset(date) : reader.Value;
            switch (reader.Value)
            {
                case DateTime d:
                    return d.ToLocalTime();
                case DateTimeOffset o:
                    return o.LocalDateTime;
                case string s:
                    return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
                default:
                    return null;
            }
        }
    }
}
