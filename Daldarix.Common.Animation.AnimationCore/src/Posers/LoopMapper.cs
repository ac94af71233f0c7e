/*
 * Maps any time into the range from minTime to maxTime according to a loop mode, shifting by whole
 * cycle lengths. For LoopWithOffset, it also reports how many cycles were removed. A time exactly
 * at either bound is kept unchanged, and any mode not handled by the switch returns the time as
 * given.
 */
using Daldarix.Common.Base.Animation;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    public static class LoopMapper
    {
        public static float RemapTimeForLooping(float time, float minTime, float maxTime, AnimationLoopingEnum loopMethod, out int cycleOffsets)
        {
            cycleOffsets = 0;

            //Check if there is a zero length range, or if looping is off.
            if (maxTime - minTime <= 0.000001f || loopMethod == AnimationLoopingEnum.Clamp)
            {
                if (time < minTime) return minTime;
                if (time > maxTime) return maxTime;
                return time;
            }

            switch(loopMethod)
            {
                // For example, a range of 0 to 4 with time 9 steps to 5 and then to 1. The loops
                // run once per cycle, so the cost grows with distance from the range.
                case AnimationLoopingEnum.Loop:
                    while (time < minTime) time += maxTime - minTime;
                    while (time > maxTime) time -= maxTime - minTime;
                    break;
                case AnimationLoopingEnum.LoopWithOffset:
                {
                    while (time < minTime)
                    {
                        time += maxTime - minTime;
                        cycleOffsets--;
                    }
                    while (time > maxTime)
                    {
                        time -= maxTime - minTime;
                        cycleOffsets++;
                    }
                } break;
                // Each cycle shifted toggles the direction. For example, with a range of 0 to 4,
                // time 5 shifts once to 1 and is reflected to 4 - 1 = 3.
                case AnimationLoopingEnum.Mirror:
                {
                    var reverseTime = false;
                    while (time < minTime)
                    {
                        time += maxTime - minTime;
                        reverseTime = !reverseTime;
                    }
                    while (time > maxTime)
                    {
                        time -= maxTime - minTime;
                        reverseTime = !reverseTime;
                    }
                    if (reverseTime)
                    {
                        time = maxTime - (time - minTime);
                    }
                } break;
            }

            return time;
        }
    }
}
