/*
 * Serializes news items from their readable, non-null properties and reads them back as the class
 * chosen by a clamped "type" value. The chosen type is then written back onto the item.
 */
using System;
using HackmeGameUtils;
using Newtonsoft.Json.Linq;
using Screens.DarkNet.Menu.Models;

namespace HackmeGameUtils
{
    public class NewsConverter : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            var jsonNews = new JObject();
			var type = value.GetType();

            // Only properties are written, not fields, and null values are skipped.
            foreach (var prop in type.GetProperties())
            {
                if (!prop.CanRead) continue;
                var propVal = prop.GetValue(value, null);
                if (propVal != null)
                {
					jsonNews.Add(prop.Name, JToken.FromObject(propVal, serializer));
                }
            }

			jsonNews.WriteTo(writer);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(NewData) == objectType;
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                return null;
			JObject jsonNews = JObject.Load(reader);
			// Values below 2 are used as they are. Any value of 2 or more becomes Message: for
			// example, a type of 5 is read through New.newDataTypes[(int)NewType.Message].
			var newType = jsonNews["type"].Value<int>();
			var newDataType = NewType.Message;
			if (newType < 2) {
				newDataType = (NewType)newType;
			}
			Type dataType = New.newDataTypes[(int)newDataType];
			var newsData = jsonNews.ToObject(dataType);
			// The item keeps the type it is read as, which picks its cell.
			((NewData)newsData).type = newDataType;

			return newsData;
        }
    }
}
