/*
 * Sends messages through one logger created once for the class, picking the formatted or plain
 * call by whether arguments were passed; Tag logs its caller's signature or argument values.
 */
using System.Diagnostics;
using System.Linq;

namespace Daldarix.Common.Base.Diagnostics
{
    public static class Log
    {
        static readonly ILog log = LogManager.GetLogger();
        static readonly Dumper dumper = new Dumper();

        public static void Dump(params object[] args)
        {
            log.Dump(args);
        }

        public static void Debug(string msg, params object[] args)
        {
            // With an empty args array the message goes to the plain call and is not run through
            // formatting.
            if (args.Any())
                log.DebugFormat(msg, args);
            else
                log.Debug(msg);
        }

        public static void Info(string msg, params object[] args)
        {
            if (args.Any())
                log.InfoFormat(msg, args);
            else
                log.Info(msg);
        }

        public static void Warn(string msg, params object[] args)
        {
            if (args.Any())
                log.WarnFormat(msg, args);
            else
                log.Warn(msg);
        }

        public static void Error(string msg, params object[] args)
        {
            if (args.Any())
                log.ErrorFormat(msg, args);
            else
                log.Error(msg);
        }

        /// <summary>
        /// Calls to Tag are dropped from builds that do not define DEBUG, so its stack inspection
        /// costs nothing there.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Tag(params object[] args)
        {
            // Frame 1 is Tag's caller: Foo.Bar(int id) calling Tag() logs "Foo.Bar(Int32 id)".
            var frame = new StackFrame(1);
            var method = frame.GetMethod();
            var type = method.DeclaringType;

            var parameterList = args.Any()
              ? string.Join(", ", args.Select(x => dumper.Dump(x, 0)))
              : string.Join(", ", method.GetParameters().Select(x => x.ParameterType.Name + " " + x.Name));

            // DeclaringType can be null, which falls back to "-".
            log.DebugFormat("{0}.{1}({2})", type?.Name ?? "-", method.Name, parameterList);
        }
    }
}
