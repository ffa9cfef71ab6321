// Stands in for the fastJSON library's member attributes: SerializedName gives the JSON key a
// field or property is written and read under; Transient leaves a member out.
using System;

namespace fastJSON
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializedNameAttribute : Attribute
    {
        public SerializedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TransientAttribute : Attribute
    {
    }
}
