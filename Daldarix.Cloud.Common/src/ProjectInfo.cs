/*
 * Holds a user name and a project name and writes them into a "project-info" document stamped with
 * version "1.0". It reads them back with QueueEngineDreamParser.GetValue, which ignores the
 * version. Equality, hashing and ToString use only the project name.
 */
using System;
using Daldarix.Common.Interfaces.System;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common
{
    public class ProjectInfo
    {
        private const string VERSION = "1.0";

        public string UserName { get; set; }
        public string ProjectName { get; set; }

        public ProjectInfo()
        {

        }

        public ProjectInfo(string userName, string projectName) : this()
        {
            UserName = userName;
            ProjectName = projectName;
        }

        public XDoc Serialize()
        {
            var doc = new XDoc("project-info");
            doc.Root.Attr("version", VERSION);
            doc.Start("user-name").Value(UserName).End();
            doc.Start("project-name").Value(ProjectName).End();
            return doc;
        }

        /// <summary>
        /// Returns null instead of throwing when GetValue raises one of the four caught exception
        /// types; any other exception still propagates.
        /// </summary>
        public static ProjectInfo Deserialize(XDoc projectDoc)
        {
            try
            {
                return new ProjectInfo()
                {
                    UserName = QueueEngineDreamParser.GetValue(projectDoc, "user-name"),
                    ProjectName = QueueEngineDreamParser.GetValue(projectDoc, "project-name"),
                };
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return $"Key: {ProjectName}";
        }

        /// <summary>
        /// Only an exact ProjectInfo type matches, and the user name is ignored, so ("a","p")
        /// equals ("b","p"). This keeps it consistent with GetHashCode, which is built from the
        /// same name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(ProjectInfo)) return false;
            return ((ProjectInfo)obj).ProjectName == ProjectName;
        }
        public override int GetHashCode()
        {
            // A null project name hashes to 0.
            return ProjectName?.GetHashCode() ?? 0;
        }
    }
}
