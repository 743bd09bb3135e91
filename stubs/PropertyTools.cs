// Stand-in for the PropertyTools library's data annotations (not served by NuGet here): the
// attributes the device settings carry for the host's property editor. They only mark members.
using System;

namespace PropertyTools.DataAnnotations
{
    public enum SelectorStyle { ComboBox }

    [AttributeUsage(AttributeTargets.Property)]
    public class SelectorStyleAttribute : Attribute
    {
        public SelectorStyleAttribute(SelectorStyle selectorStyle) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class InputFilePathAttribute : Attribute
    {
    }
}
