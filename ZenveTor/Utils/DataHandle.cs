/*
 * Reflection helpers that copy data between string-keyed dictionaries and objects and merge
 * dictionaries. ChangeDicKey shortens the known top-level report field names to compact codes in
 * place. None of these helpers keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenveTor.Utils
{
    static class DataHandle
    {
        /// <summary>
        /// Adds only keys missing from source, so existing entries win on duplicates; a null
        /// collection throws ArgumentNullException.
        /// </summary>
        public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("Collection is null");
            }

            foreach (var item in collection)
            {
                if (!source.ContainsKey(item.Key))
                {
                    source.Add(item.Key, item.Value);
                }
            }
        }
        /// <summary>
        /// Builds a T by matching public property names to dictionary keys, reading each matched
        /// value as a string. An empty or null value becomes a per-type default ("", false, 0m or
        /// the default of the value type, nullable ones included). Anything else goes through
        /// Convert.ChangeType, e.g. "42" for an int property gives 42.
        /// </summary>
        public static T DicToObject<T>(Dictionary<string, object> dic) where T : new()
        {
            Type type = typeof(T);
            T t = new T();
            PropertyInfo[] propertys = type.GetProperties();
            string text = string.Empty;
            object ret = null;
            foreach (PropertyInfo p in propertys)
            {
                if (dic.ContainsKey(p.Name))
                {
                    text = (string)dic[p.Name] ?? string.Empty;
                    object defaultValue;
                    if (p.PropertyType.Name.Equals("String"))
                    {
                        defaultValue = "";
                    }
                    else if (p.PropertyType.Name.Equals("Boolean"))
                    {
                        defaultValue = new bool();
                        // Only "1" or "on" become true; "on" gives "True" and "yes" gives "False"
                        // before conversion.
                        text = (text.Equals("1") || text.Equals("on")).ToString();
                    }
                    else if (p.PropertyType.Name.Equals("Decimal"))
                    {
                        defaultValue = new decimal(0);
                    }
                    else
                    {
                        // The default of the (underlying) value type, e.g. 0L for long or long?,
                        // 0.0 for double and DateTime.MinValue for DateTime.
                        var valueType = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                        defaultValue = valueType.IsValueType ? Activator.CreateInstance(valueType) : 0;
                    }

                    if (p.PropertyType.IsGenericType == false)
                    {
                        ret = string.IsNullOrEmpty(text) ? defaultValue : Convert.ChangeType(text, p.PropertyType);
                    }
                    else if (p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        // Nullable properties convert to their underlying type, so "5" for an int?
                        // property gives 5.
                        ret = string.IsNullOrEmpty(text) ? defaultValue : Convert.ChangeType(text, Nullable.GetUnderlyingType(p.PropertyType));
                    }
                    else
                    {
                        // Other generic types (List<T> and the like) cannot be read from a string,
                        // so the property keeps its value.
                        continue;
                    }
                    p.SetValue(t, ret, null);
                }
            }
            return t;
        }


        /// <summary>
        /// Maps each public instance property that has a public getter to its value, keyed by
        /// property name. With isIgnoreNull true, properties whose value is null are left out. The
        /// getter runs twice for each entry kept.
        /// </summary>
        public static Dictionary<string, object> ObjectToMap(Object obj, bool isIgnoreNull = false)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            Type t = obj.GetType();
            PropertyInfo[] pi = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo p in pi)
            {
                MethodInfo mi = p.GetGetMethod();
                if (mi != null && mi.IsPublic)
                {
                    if (mi.Invoke(obj, new object[] { }) != null || isIgnoreNull == false)
                    {
                        map.Add(p.Name, mi.Invoke(obj, new object[] { }));
                    }
                }

            }
            return map;
          
        }


        /// <summary>
        /// Renames matching keys in place by position in the two arrays, e.g. "EventName" becomes
        /// "en" and "UserID" becomes "id"; unmatched keys stay. The key list is snapshotted with
        /// ToArray so the dictionary can change during the loop. If the short key already exists,
        /// Add throws ArgumentException.
        /// </summary>
        public static void ChangeDicKey(Dictionary<string, object> orgDic)
        {
            // orgKey and newKey must stay aligned index by index, since the rename pairs them by
            // position.
            var orgKey = new[] { "UserID", "UserInfo", "AppInfo", "ChannelName", "DeviceInfo", "SessionID", "EventName", "EventTime", "EventParam", "GeoInfo" };
            var newKey = new[] { "id", "u", "a", "c", "d", "s", "en", "et", "ep", "g" };
            foreach (var key in orgDic.Keys.ToArray())
            {
                orgDic.TryGetValue(key, out object value);
                for (int i = 0; i < orgKey.Length; i++)
                {
                    var nowKey = orgKey[i];
                    var replacekey = newKey[i];
                    if (string.Equals(key, nowKey))
                    {
                        orgDic.Add(replacekey, value);
                        orgDic.Remove(key);
                        break;
                    }
                }
            }
        }
    }
}
