// Stand-in for Jayrock's JSON reader and object model (Jayrock.Json.dll, which no package registry
// serves): only the members the updater (003 Actualizador) calls. It hands on to Newtonsoft.Json.
// As in Jayrock, objects are imported as JsonObject, arrays as JsonArray, strings and booleans as
// themselves, and numbers keep their JSON text.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jayrock.Json
{
    public abstract class JsonReader
    {
        public abstract bool Read();

        internal abstract JToken ReadToken();
    }

    public class JsonTextReader : JsonReader
    {
        private readonly Newtonsoft.Json.JsonTextReader reader;

        public JsonTextReader(TextReader reader)
        {
            this.reader = new Newtonsoft.Json.JsonTextReader(reader) { DateParseHandling = DateParseHandling.None };
        }

        public override bool Read()
        {
            return reader.Read();
        }

        internal override JToken ReadToken()
        {
            return JToken.ReadFrom(reader);
        }
    }

    public class JsonObject
    {
        private readonly Dictionary<string, object> members = new Dictionary<string, object>();

        public void Import(JsonReader reader)
        {
            JToken token = reader.ReadToken();
            // A failure here throws Newtonsoft.Json's JsonException, because this stub defines no
            // JsonException of its own in Jayrock.Json, so a handler written for Jayrock's
            // JsonException type does not catch it.
            if (token.Type != JTokenType.Object)
                throw new JsonException("Found " + token.Type + " where an object was expected.");
            Import((JObject)token);
        }

        private void Import(JObject token)
        {
            foreach (JProperty member in token.Properties())
                members[member.Name] = FromToken(member.Value);
        }

        public bool Contains(string name)
        {
            return members.ContainsKey(name);
        }

        public object this[string name]
        {
            get
            {
                object value;
                members.TryGetValue(name, out value);
                return value;
            }
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject obj = new JsonObject();
                    obj.Import((JObject)token);
                    return obj;
                case JTokenType.Array:
                    JsonArray array = new JsonArray();
                    foreach (JToken item in (JArray)token)
                        array.items.Add(FromToken(item));
                    return array;
                case JTokenType.Integer:
                case JTokenType.Float:
                    // A number comes back as a plain string, not as Jayrock's JsonNumber, so code
                    // that tests for that type or uses its conversions finds a string instead.
                    return token.ToString(Formatting.None);
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    public class JsonArray
    {
        internal readonly List<object> items = new List<object>();

        public int Count
        {
            get { return items.Count; }
        }

        public object this[int index]
        {
            get { return items[index]; }
        }
    }
}
