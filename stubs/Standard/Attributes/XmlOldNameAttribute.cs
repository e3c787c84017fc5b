// Stand-in for the maker's Quarovan.Standard library: marks the name a class had in older xml files.
using System;

namespace Quarovan.Standard.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlOldNameAttribute : Attribute
    {
        public XmlOldNameAttribute(string oldName)
        {
            OldName = oldName;
        }

        public string OldName { get; }
    }
}
