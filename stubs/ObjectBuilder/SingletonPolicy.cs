// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: the plain singleton policy.
namespace Microsoft.Practices.ObjectBuilder
{
    public class SingletonPolicy : ISingletonPolicy
    {
        private readonly bool isSingleton;

        public SingletonPolicy(bool isSingleton)
        {
            this.isSingleton = isSingleton;
        }

        public bool IsSingleton
        {
            get { return isSingleton; }
        }
    }
}
