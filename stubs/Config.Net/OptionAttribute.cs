// Stand-in for Config.Net's OptionAttribute: declares the default value of a setting.
using System;

namespace Config.Net
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public object DefaultValue { get; set; }
    }
}
