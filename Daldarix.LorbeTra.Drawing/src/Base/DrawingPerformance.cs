/*
 * Collects drawing timings: a list of PassTiming entries plus overall times for pass generation,
 * support pass builds, loading and present. Callers size the list with the Append, Prepend and
 * Insert methods, then fill in each entry's phase times.
 */
#region Uses

using System.Collections.Generic;

#endregion  

namespace Daldarix.LorbeTra.Drawing.Base
{
    public class DrawingPerformance
    {
        public List<PassTiming> PassesTiming
        {
            get
            { return passesTiming; }
            set
            { passesTiming = value; }
        }

        private List<PassTiming> passesTiming = new List<PassTiming>();
        private float passGenerationTime = 0;
        private float supportPassBuildTime = 0;
        private float loadTime = 0;
        private float presentTime = 0;

        public float TotalTime
        {
            get
            {
                float timing = 0.0f;

                foreach (var pass in passesTiming)
                {
                    timing += pass.TotalTime;
                }

                // PresentTime is left out of the sum. For example, two passes totalling 3 and 4
                // with PassGenerationTime 1 and LoadTime 2 give 10.
                return timing + passGenerationTime + supportPassBuildTime + loadTime;
            }
        }

        public float PassGenerationTime
        {
            get { return passGenerationTime; }
            set { passGenerationTime = value; }
        }

        public float LoadTime
        {
            get { return loadTime; }
            set { loadTime = value; }
        }

        public float SupportPassBuildTime
        {
            get { return supportPassBuildTime; }
            set { supportPassBuildTime = value; }
        }

        public float PresentTime
        {
            get { return presentTime; }
            set { presentTime = value; }
        }

        public void AppendPasses(int numToCreate)
        {
            for (int i = 0; i < numToCreate; ++i)
            {
                var passTiming = new PassTiming();

                passesTiming.Add(passTiming);
            }
        }
        /// <summary>
        /// Each insert at index 0 shifts the whole list, so prepending n entries to m existing ones
        /// moves about n times m items.
        /// </summary>
        public void PrependPasses(int numToCreate)
        {
            for (int i = 0; i < numToCreate; ++i)
            {
                var passTiming = new PassTiming();

                passesTiming.Insert(0, passTiming);
            }
        }
        public void InsertPasses(int firstslot, int numToCreate)
        {
            for (int i = 0; i < numToCreate; ++i)
            {
                var passTiming = new PassTiming();

                // Repeated inserts at the same index push the earlier new entries up, leaving
                // numToCreate blank entries starting at firstslot. If firstslot is above the list
                // count, List.Insert throws ArgumentOutOfRangeException.
                passesTiming.Insert(firstslot, passTiming);
            }
        }
    }


    public class PassTiming
    {
        public DrawingPassTypes DrawingPassType { get; set; } = DrawingPassTypes.Count;

        public float DrawTime { get; set; } = 0;
        public float PostDrawTime { get; set; } = 0;
        public float SetupTime { get; set; } = 0;
        public float ShaderBuildTime { get; set; } = 0;
        /// <summary>
        /// Sum of the four phase times of one pass; DrawingPerformance.TotalTime adds these up.
        /// </summary>
        public float TotalTime { get { return DrawTime + PostDrawTime + SetupTime + ShaderBuildTime; } }
    }
}
