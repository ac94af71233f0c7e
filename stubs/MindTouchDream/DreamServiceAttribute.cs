// Stand-in for MindTouch Dream: names a service class.
using System;

namespace MindTouch.Dream
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DreamServiceAttribute : Attribute
    {
        public DreamServiceAttribute(string name, string copyright)
        {
        }

        public string[] SID { get; set; }
    }
}
