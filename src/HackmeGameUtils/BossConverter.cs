/*
 * Serializes boss data objects to JSON and reads them back as the concrete class named by the
 * numeric "type" field. The read path loads the whole object first, takes "type" as an index into
 * Boss.bossDataTypes, and then maps the same JSON onto that class.
 */
using System;
using HackmeGameUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.Menu.Models;

namespace HackmeGameUtils
{
    /// <summary>
    /// Reads a BossData object as the concrete class chosen by its integer "type" field; writes
    /// every readable, non-null public property and field.
    /// </summary>
    public class BossConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jsonBossData = new JObject();
            var type = value.GetType();

            foreach (var prop in type.GetProperties())
            {
                if (!prop.CanRead) continue;
                var propVal = prop.GetValue(value, null);
                if (propVal != null)
                {
                    jsonBossData.Add(prop.Name, JToken.FromObject(propVal, serializer));
                }
            }

            foreach (var field in type.GetFields())
            {
                var fieldVal = field.GetValue(value);
                if (fieldVal != null)
                {
                    jsonBossData.Add(field.Name, JToken.FromObject(fieldVal, serializer));
                }
            }

            jsonBossData.WriteTo(writer);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(BossData) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
                return null;
            JObject jsonBossData = JObject.Load(reader);
            // The "type" field must be present and must be an index inside Boss.bossDataTypes. For
            // example, a type of 1 reads the object as bossDataTypes[1].
            var bossType = (BossType)jsonBossData["type"].Value<int>();
            var dataType = Boss.bossDataTypes[(int)bossType];
            return jsonBossData.ToObject(dataType);
        }
    }
}
