// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the batched scene queries of the suspension raycasts and their results.
using System;

namespace PhysX
{
    public class VehicleSceneQueryData : IDisposable
    {
        private VehicleSceneQueryData()
        {
        }

        public static VehicleSceneQueryData Allocate(int maxNumberOfWheels)
        {
            return new VehicleSceneQueryData();
        }

        public BatchQuery SetupBatchedSceneQuery(Scene scene)
        {
            return new BatchQuery();
        }

        public void Free() { }
        public void Dispose() { }
    }

    public class BatchQuery : IDisposable
    {
        internal BatchQuery()
        {
        }

        public void Dispose() { }
    }

    public class VehicleWheelQueryResultsManager
    {
        private VehicleWheelQueryResultsManager()
        {
        }

        public static VehicleWheelQueryResultsManager Allocate(int maxNumberOfWheels)
        {
            return new VehicleWheelQueryResultsManager();
        }

        /// <summary>
        /// The result slots of one vehicle's wheels.
        /// </summary>
        public WheelQueryResult[] AddVehicle(int numberOfWheels)
        {
            var results = new WheelQueryResult[numberOfWheels];
            for (int i = 0; i < numberOfWheels; i++)
                results[i] = new WheelQueryResult();
            return results;
        }

        public void Free() { }
    }

    /// <summary>
    /// The query results of one vehicle's wheels.
    /// </summary>
    public class VehicleWheelQueryResult
    {
        public int nbWheelQueryResults;
        public WheelQueryResult[] wheelQueryResults;
    }

    /// <summary>
    /// What one wheel's suspension ray hit (nothing, in the stand-in).
    /// </summary>
    public class WheelQueryResult
    {
    }
}
