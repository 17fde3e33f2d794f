/*
 * Reads a Unit from JSON by populating an instance with the ordinary Newtonsoft rules, then
 * recording which top-level property names the JSON contained. This lets callers tell an omitted
 * field from one set to its default. CanWrite is false, so writing falls back to the default
 * serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace CollabFab
{
    public sealed class UnitJsonConverter : JsonConverter<Unit>
    {
        public override bool CanWrite => false;

        public override Unit? ReadJson(
            JsonReader reader,
            Type objectType,
            Unit? existingValue,
            bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jObject = JObject.Load(reader);
            var unit = hasExistingValue ? existingValue! : new Unit();

            using var objectReader = jObject.CreateReader();
            // Calling serializer.Deserialize<Unit> here would select this converter again through
            // Unit's attribute. Populate fills the given instance directly and leaves properties
            // the JSON omits unchanged.
            serializer.Populate(objectReader, unit);
            // Names are recorded as written in the JSON, such as created_date, not as C# property
            // names.
            unit.SetSuppliedProperties(jObject.Properties().Select(property => property.Name));
            return unit;
        }

        public override void WriteJson(JsonWriter writer, Unit? value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
