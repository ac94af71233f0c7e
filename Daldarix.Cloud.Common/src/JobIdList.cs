/*
 * A list of job GUIDs, saved as XML through one shared static XmlSerializer. Read and Write catch
 * and log exceptions rather than pass them on. Read then falls back to an empty list, as it also
 * does when the file does not exist.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Cloud.Common
{
    [Serializable()]
    public class JobIdList : Collection<Guid>
    {
        private static readonly XmlSerializer JobIdListSerializer = new XmlSerializer(typeof(JobIdList));

        public static JobIdList Read(string filename)
        {
            JobIdList jobs;
            try
            {
                if (File.Exists(filename))
                { 
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        jobs = (JobIdList)JobIdListSerializer.Deserialize(fileStream);
                    }
                    return jobs;
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to read job id list from {0} with following error: {1}.", filename, ex));
            }
            // Reached when the file is missing or reading failed, so callers cannot tell an absent
            // file from an unreadable one.
            return new JobIdList();
        }

        public static void Write(JobIdList jobs, string filename)
        {
            try
            {
                // StreamWriter creates the file or overwrites an existing one.
                using (StreamWriter myWriter = new StreamWriter(filename))
                {
                    JobIdListSerializer.Serialize(myWriter, jobs);
                    myWriter.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to write job id list to {0} with the following error: {1}.", filename, ex));
            }
        }
    }
}
