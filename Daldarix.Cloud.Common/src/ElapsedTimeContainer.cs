/*
 * Pairs a job's elapsed time with its remaining time. Empty gives both as TimeSpan.Zero, which is
 * QueueServiceProxy's fallback when no timing document arrives.
 */
using System;
using Daldarix.Common.Base.General;
using MindTouch.Dream;
using MindTouch.Tasking;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common {
    public struct ElapsedTimeContainer {
        public TimeSpan ElapsedTime { get; set; }
        public TimeSpan TimeRemaining { get; set; }

        public static ElapsedTimeContainer Empty {
            get {
                return new ElapsedTimeContainer {ElapsedTime = TimeSpan.Zero, TimeRemaining = TimeSpan.Zero};
            }
        }
    }
}
