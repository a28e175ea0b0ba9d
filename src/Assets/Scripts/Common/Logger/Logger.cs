/*
 * Formats levelled messages for one type and sends them to the Unity console, each tagged with its
 * level and the type's short name. Every public method goes through Compose, which applies
 * string.Format when arguments are given. When the last argument is an exception that the format
 * does not place, Compose appends its full text on a new line. Debug output depends on the static
 * DebugEnabled switch, which all loggers share; the other levels always write.
 */
using System;

namespace Common.Logger
{
    /// <summary>Per-type logger writing levelled messages to the Unity console.</summary>
    public class Logger
    {
        /// <summary>
        /// Process-wide switch shared by every Logger instance; IsDebugEnabled reads it, so callers
        /// can skip building costly debug arguments.
        /// </summary>
        public static bool DebugEnabled = false;

        private readonly string _name;

        private Logger(Type type)
        {
            // A null type gives the name "?" instead of throwing.
            _name = type != null ? type.Name : "?";
        }

        public static Logger get(Type type)
        {
            // Each call builds a new instance that holds only the name, so two loggers for one
            // type behave alike.
            return new Logger(type);
        }

        public bool IsDebugEnabled
        {
            get { return DebugEnabled; }
        }

        public void Debug(string format, params object[] args)
        {
            if (DebugEnabled)
            {
                UnityEngine.Debug.Log(Compose("DEBUG", format, args));
            }
        }

        public void Info(string format, params object[] args)
        {
            UnityEngine.Debug.Log(Compose("INFO", format, args));
        }

        public void Warn(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Compose("WARN", format, args));
        }

        public void Error(object message)
        {
            // Passes no arguments, so Compose skips string.Format and braces in the message stay
            // as written.
            UnityEngine.Debug.LogError(Compose("ERROR", message != null ? message.ToString() : "null", null));
        }

        public void Error(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Compose("ERROR", format, args));
        }

        public void ErrorA(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Compose("ERROR", format, args));
        }

        public void Fatal(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Compose("FATAL", format, args));
        }

        public void FatalA(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Compose("FATAL", format, args));
        }

        public void Assert(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                UnityEngine.Debug.LogError(Compose("ASSERT", format, args));
            }
        }

        private string Compose(string level, string format, object[] args)
        {
            string message = format ?? string.Empty;
            // Example: Info("x={0}", 5) on a logger for a type named Foo gives "[INFO] Foo: x=5".
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                    // A bad format, such as "{2}" with one argument, keeps the format text and
                    // appends the arguments joined by commas.
                    message = message + " " + string.Join(", ", args);
                }
                Exception exception = args[args.Length - 1] as Exception;
                // Appends the exception's ToString unless the format holds "{n" for its index;
                // with two arguments, a "{1" in the format means it was already printed.
                if (exception != null && (format == null || format.IndexOf("{" + (args.Length - 1)) < 0))
                {
                    message = message + "\n" + exception;
                }
            }
            return "[" + level + "] " + _name + ": " + message;
        }
    }
}
