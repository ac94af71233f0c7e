/*
 * Produces and checks object names so that they do not collide. The type-based CreateName and both
 * IsNamedObjectProjectUnique overloads traverse the project from the data provider, while the
 * overloads taking a list or a dictionary only look at the collection passed in. The list-based
 * and type-based overloads strip a trailing space-separated number and then append a counter that
 * starts at 2. The dictionary overload keeps a running count per name instead. Illegal characters
 * are filtered out before the list and dictionary lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Manipulate;

namespace Daldarix.Common.DataModel.Project
{
    public class ObjectNameManager : IObjectNameManager
    {
        private readonly IDataProvider _dataProvider;

        public ObjectNameManager(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// With no data provider, any method that reads the project throws a
        /// NullReferenceException, so only the list and dictionary overloads can be used.
        /// </summary>
        public ObjectNameManager()
        {
            _dataProvider = null;
        }

        /// <summary>
        /// First suffix tried, so a second "Box" becomes "Box 2" rather than "Box 1".
        /// </summary>
        private const int _startingNumber = 2;

        public string CreateName(Type objectType, string desiredName)
        {
            if (objectType.IsInterface)
            {
                throw new Exception("Use concrete types for naming, not interfaces");
            }

            // Types outside the data model hierarchy are returned unchanged without looking at the
            // project.
            if (typeof(IBaseDataModel).IsAssignableFrom(objectType))
            {
                desiredName = StripTrailingNumbers(desiredName);
                // Matches objects of the given type or a derived type whose name starts with the
                // stripped name; the query is deferred, so each Contains check below runs the
                // traversal again.
                var takenNames = (from d in _dataProvider.Project.Traverse() where objectType.IsAssignableFrom(d.GetType()) where d.Name.StartsWith(desiredName) select d.Name);

                if (!takenNames.ToList().Any())
                {
                    return desiredName;
                }
                // Example: a desired "Box 3" with "Box" and "Box 2" in the project strips to
                // "Box", finds "Box 2" taken and returns "Box 3".
                for (var attemptNumber = _startingNumber; attemptNumber < Int32.MaxValue; attemptNumber++)
                {
                    if (!takenNames.Contains(String.Format("{0} {1}", desiredName, attemptNumber)))
                    {
                        return String.Format("{0} {1}", desiredName, attemptNumber);
                    }
                }
                return desiredName;
            }
            return desiredName;
        }

        public static char[] IllegalCharacters
        {
            get
            {
                // A new array is built from the validation rule's string on each read.
                return IllegalCharValidationRule.IllegalCharacters.ToCharArray();
            }
        }

        public string CreateName(string desiredName, List<string> list, bool isFileName = false)
        {
            if (IllegalCharacters.Any(c => desiredName.Contains(c)))
            {
                desiredName = desiredName.Filter(IllegalCharacters);
            }

            // The list is only read, so the caller must add the returned name to it to reserve
            // that name.
            if (!list.Contains(desiredName))
            {
                return desiredName;
            }

            var strippedName = StripTrailingNumbers(desiredName);
            var attemptNumber = _startingNumber;
            // Example: with "Report" and "Report 2" in the list, "Report" yields "Report 3", while
            // with isFileName it would try "Report (2)" first.
            var result = isFileName ? (strippedName + " (" + attemptNumber++ + ")") : (strippedName + " " + attemptNumber++);
            while (list.Contains(result) && attemptNumber < Int32.MaxValue)
            {
                result = isFileName ? (strippedName + " (" + attemptNumber++ + ")") : (strippedName + " " + attemptNumber++);
            }
            return result;
        }

        public string CreateName(string desiredName, Dictionary<string, int> dictionary)
        {
            // The result follows the name through filtering, so a first use returns the filtered
            // name, matching the stored key.
            var result = desiredName;

            if (IllegalCharacters.Any(c => desiredName.Contains(c)))
            {
                desiredName = desiredName.Filter(IllegalCharacters);
                result = desiredName;
            }
            int attemptNumber;
            // The dictionary counts uses per filtered name: a missing key leaves attemptNumber at
            // 0, so the first call stores 1 and returns the name, the second returns "name 2" and
            // stores 2, and the third returns "name 3".
            if (dictionary.TryGetValue(desiredName, out attemptNumber))
            {
                result = desiredName + " " + (attemptNumber + 1);
            }
            dictionary[desiredName] = ++attemptNumber;
            return result;
        }

        /// <summary>
        /// Returns true at once for types outside the data model hierarchy; names are compared
        /// exactly with string.Equals, so case matters.
        /// </summary>
        public bool IsNamedObjectProjectUnique(Type objectType, string desiredName, Object excludeInstanceModel)
        {
            if (objectType.IsInterface)
            {
                throw new Exception("Use concrete types for naming, not interfaces");
            }

            // Anything that is not a BaseDataModel, including null, excludes nothing; otherwise
            // the object with the same Guid is skipped, so an object's own current name still
            // counts as unique for it.
            var baseDataModel = excludeInstanceModel as BaseDataModel;

            // When there is no exclusion model every same-named object counts against the
            // name.
            return !typeof(IBaseDataModel).IsAssignableFrom(objectType) ||
                   !(from d in _dataProvider.Project.Traverse()
                     where objectType.IsAssignableFrom(d.GetType())
                     where d.Name.Equals(desiredName)
                     where (baseDataModel == null || !d.Guid.Equals(baseDataModel.Guid))
                     select d.Name).ToList().Any();
        }

        public bool IsNamedObjectProjectUnique(string desiredName, Object excludeInstanceModel)
        {
            var baseDataModel = excludeInstanceModel as BaseDataModel;
            // Same check as the overload above, but over objects of every type.
            return !(from d in _dataProvider.Project.Traverse()
                     where d.Name.Equals(desiredName)
                     where (baseDataModel == null || !d.Guid.Equals(baseDataModel.Guid))
                     select d.Name).ToList().Any();
        }

        private string StripTrailingNumbers(string name)
        {
            var split = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int test;
            // A lone word such as "12" is kept because at least two words are needed; negative
            // numbers such as "-3" also parse and are stripped.
            if (split.Length > 1 && Int32.TryParse(split[split.Length - 1], out test))
            {
                var index = name.LastIndexOf(split[split.Length - 1], StringComparison.Ordinal);
                // Cuts at the last occurrence of the number and drops the character before it, so
                // "Box 12" gives index 4 and then "Box"; Trim removes any further spaces.
                name = name.Substring(0, index - 1).Trim();
            }
            return name;
        }
    }
}
