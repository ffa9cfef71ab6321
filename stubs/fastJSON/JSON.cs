// Stands in for the fastJSON library's JSON class, handing the work to Newtonsoft.Json.
// Public fields and properties are written (under their SerializedName key if they have one),
// non-public ones only when they carry SerializedName; Transient and static members are skipped.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public static class JSON
    {
        private sealed class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = base.GetSerializableMembers(objectType);
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((m is FieldInfo || m is PropertyInfo) && m.IsDefined(typeof(SerializedNameAttribute), true) && !members.Contains(m))
                            members.Add(m);
                    }
                }
                members.RemoveAll(m => m.IsDefined(typeof(TransientAttribute), true));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                SerializedNameAttribute name = member.GetCustomAttribute<SerializedNameAttribute>(true);
                if (name != null)
                {
                    property.PropertyName = name.Name;
                    PropertyInfo p = member as PropertyInfo;
                    FieldInfo f = member as FieldInfo;
                    property.Readable = f != null || p.GetGetMethod(true) != null;
                    property.Writable = f != null ? !f.IsInitOnly : p.GetSetMethod(true) != null;
                }
                return property;
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
        };

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static string ToJson<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, typeof(T), settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
