/*
 * Logging helpers for log4net. They turn argument values into text through a shared Dumper, and
 * they build trace lines that name the calling type, method, file and line by reading stack
 * frames.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace Daldarix.Common.Base.Diagnostics
{
    public static class DebugExtensions
    {
        /// <summary>
        /// This single static instance is shared by every helper below.
        /// </summary>
        static readonly Dumper Dumper = new Dumper();
        /// <summary>Returns dump version of specified object.</summary>
        public static string Dump(this object ob)
        {
            return Dumper.Dump(ob, 0);
        }
        /// <summary>Show debug message containing argument values.</summary>
        public static void Dump(this ILog log, params object[] args)
        {
            // If no arguments are passed, nothing is logged at all.
            if (args.Length > 0)
            {
                log.Debug(string.Join(", ", args.Select(x => Dumper.Dump(x, 0))));
            }
        }
        /// <summary>Show trace message containing call information.</summary>
        [Conditional("DEBUG")]
        public static void Tag(this ILog log, params object[] args)
        {
            if (!log.IsDebugEnabled)
            {
                return;
            }
            // Frame 0 is this method, so frame 1 is the code that called Tag. Passing true asks
            // for file and line information.
            log.Debug(GetTagMessage(new StackFrame(1, true), args));
        }
        /// <summary>Show trace message containing call information of parent method.</summary>
        [Conditional("DEBUG")]
        public static void TagCaller(this ILog log, int depth, params object[] args)
        {
            if (!log.IsDebugEnabled)
            {
                return;
            }
            // Frame 0 is TagCaller and frame 1 is its caller, so depth 0 gives frame 2, the method
            // that called that caller.
            log.Debug(GetTagMessage(new StackFrame(depth + 2, true), args));
        }
        class DummyScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
        /// <summary> Trace log scope (enter and leave).</summary>
        public static IDisposable Scope(this ILog log, params object[] args)
        {
            return new DummyScope();
        }
        class LogScope : IDisposable
        {
            ILog log;
            DateTime time;
            int id;
            static int counter;
            public LogScope(ILog log, string message)
            {
                this.log = log;
                this.time = System.DateTime.Now;
                this.id = counter++;
                log.DebugFormat("[Enter {0:X}] {1}", id, message);
            }
            public void Dispose()
            {
                var span = DateTime.Now - time;
                log.DebugFormat("[Leave {0:X}] {1} seconds later", id, span.TotalSeconds);
            }
        }

        /// <summary>
        /// With arguments, the list holds their dumped values. Without arguments, it holds the
        /// frame method's signature instead, such as "String name, Int32 count". The type is shown
        /// as "-" when the method has no declaring type.
        /// </summary>
        static string GetTagMessage(StackFrame st, params object[] args)
        {
            var type = st.GetMethod().DeclaringType;
            var list = (args.Length > 0 ?
              string.Join(", ", args.Select(x => Dumper.Dump(x, 0))) :
              string.Join(", ", st.GetMethod().GetParameters().Select(x => x.ParameterType.Name + " " + x.Name)));
            return string.Format("{0}.{1}({2})\t{3}({4})",
              type != null ? type.Name : "-", st.GetMethod().Name, list,
              st.GetFileName(), st.GetFileLineNumber());
        }
    }
}
