using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    /// <summary>
    /// Чтение данных сервера: узлы JSON по ключу и по пути, атрибуты и узлы XML
    /// </summary>
    public static class JObjectExtensions
    {
        /// <summary>
        /// Value of the key as T; a missing key or a value that does not convert gives def, an explicit
        /// null gives null where T can hold it.
        /// </summary>
        public static T GetOrDefault<T>(this JObject src, string key, T def = default(T))
        {
            if (src == null || !src.TryGetValue(key, out var token))
                return def;

            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return default(T) == null ? default(T) : def;

            try
            {
                return token.ToObject<T>();
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// Object at a dotted path ("Data.InnerData.Data.0.Properties", "$." allowed in front);
        /// null when any part is missing or is not an object.
        /// </summary>
        public static JObject SelectObject(this JObject src, string path)
        {
            return SelectToken(src, path) as JObject;
        }

        /// <summary>
        /// Objects of the list at a dotted path: an array, or an object keyed "0", "1"…; null when absent.
        /// </summary>
        public static IEnumerable<JObject> SelectObjects(this JObject src, string path)
        {
            var token = SelectToken(src, path);
            if (token is JArray array)
                return array.OfType<JObject>().ToList();

            if (token is JObject obj)
            {
                var list = new List<JObject>();
                for (int i = 0; obj[i.ToString()] is JObject child; i++)
                    list.Add(child);
                return list;
            }

            return null;
        }

        private static JToken SelectToken(JObject src, string path)
        {
            if (src == null || path == null)
                return null;

            if (path.StartsWith("$"))
                path = path.TrimStart('$').TrimStart('.');

            JToken current = src;
            foreach (var part in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!(current is JObject obj) || !obj.TryGetValue(part, out current))
                    return null;
            }

            return current;
        }

        /// <summary>
        /// Значение атрибута, пустая строка при его отсутствии
        /// </summary>
        public static string GetAttributeValue(this XmlNode node, string name)
        {
            return node?.Attributes?[name]?.Value ?? string.Empty;
        }

        /// <summary>
        /// Текст узла по пути xpath, пустая строка при его отсутствии
        /// </summary>
        public static string GetNodeValue(this XmlNode node, string xpath, XmlNamespaceManager namespaceManager)
        {
            return node?.SelectSingleNode(xpath, namespaceManager)?.InnerText ?? string.Empty;
        }
    }
}
