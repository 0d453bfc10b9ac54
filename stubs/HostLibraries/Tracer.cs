// Stand-in for the desktop client's logging library: each trace is written to standard error
// as one line.
using System;

namespace Dazzle.Logger
{
    public class Tracer
    {
        public static readonly Tracer CEB = new Tracer("CEB");

        private readonly string _category;

        private Tracer(string category)
        {
            _category = category;
        }

        public void Trace(string format, params object[] args)
        {
            Write("TRACE", Format(format, args));
        }

        public void Error(Exception exception, string format, params object[] args)
        {
            Write("ERROR", Format(format, args) + ": " + exception);
        }

        public void AOLogUserActivityInfo(string format, params object[] args)
        {
            Write("ACTIVITY", Format(format, args));
        }

        // Several callers pass text that is already interpolated, so it is formatted only when
        // arguments come with it.
        private static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(string level, string line)
        {
            Console.Error.WriteLine("[{0}] {1} {2}", _category, level, line);
        }
    }
}
