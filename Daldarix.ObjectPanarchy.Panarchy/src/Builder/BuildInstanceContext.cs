/*
 * Holds the state of one instance build: the type to build, the instance once it exists and
 * whether it is to be treated as a singleton. Every member is freely settable, and the
 * parameterless constructor leaves them null and false.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
	using System;
	using Container;
	using Microsoft.Practices.ObjectBuilder;

	public class BuildInstanceContext
    {
        private object instance;
        private bool isSingleton;
        private Type typeToBuild;

        public BuildInstanceContext()
        {
        }

        public BuildInstanceContext(Type typeToBuild)
        {
            this.typeToBuild = typeToBuild;
        }

        public BuildInstanceContext(Type typeToBuild, bool isSingleton)
        {
            this.typeToBuild = typeToBuild;
            this.isSingleton = isSingleton;
        }

        public Type TypeToBuild
        {
            get { return typeToBuild; }
            set { typeToBuild = value; }
        }

        public object Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public bool IsSingleton
        {
            get { return isSingleton; }
            set { isSingleton = value; }
        }
    }
}
