/*
 * Models an activation event log as a list of events and reduces it either to the last error
 * message or to the features it reports. Both scans walk Events in order and compare type and
 * source without regard to case. Events must be set, since a foreach over null throws.
 */
using System.Collections.Generic;

namespace SWLicensingActivationEventLog
{
    public class EventLog
    {
        public Event[] Events { get; set; }

        public string GetLastErrorMessage()
        {
            var errMsg = string.Empty;
            foreach(var evnt in Events)
            {
                if (string.Compare(evnt.Type, "error", true) == 0)
                {
                    errMsg = evnt.Message;
                }
            }
            return errMsg;
        }

        public Feature[] GetActivatedFeatures()
        {
            var features = new List<Feature>();

            foreach(var evnt in Events)
            {
                if ((0 == string.Compare(evnt.Type, "info", true)) && (0 == string.Compare(evnt.Source, "showlic", true)))
                {
                    // Only the first three comma-separated fields are used, and none is trimmed.
                    // "A,B,C,D" gives a feature A, B, C and drops D, while "A,B" yields no
                    // feature.
                    var featureDetails = evnt.Message.Split(',');
                    if (featureDetails.Length >= 3)
                    {
                        features.Add(new Feature(featureDetails[0], featureDetails[1], featureDetails[2]));
                    }
                }
            }

            return features.ToArray();
        }
    }

    public class Event
    {
        public string TimeStamp { get; set; }
        public string ModuleName { get; set; }
        public string Type { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
    }

    public class Feature
    {
        public Feature(string name, string expiration, string maintenanceenddate)
        {
            Name = name;
            Expiration = expiration;
            MainteanceEndDate = maintenanceenddate;
        }
        
        public string Name { get; private set; }
        public string Expiration { get; private set; }
        public string MainteanceEndDate { get; private set; }
    }
}
