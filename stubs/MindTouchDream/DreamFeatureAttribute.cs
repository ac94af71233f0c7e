// Stand-in for MindTouch Dream: marks a service method served at "VERB:path" below the service's mount path.
using System;

namespace MindTouch.Dream
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DreamFeatureAttribute : Attribute
    {
        public DreamFeatureAttribute(string signature, string description)
        {
            var colon = signature.IndexOf(':');
            Verb = signature.Substring(0, colon).Trim();
            Path = signature.Substring(colon + 1).Trim('/', ' ');
        }

        internal string Verb { get; }

        internal string Path { get; }
    }
}
