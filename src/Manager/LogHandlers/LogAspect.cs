/*
 * Logs method calls through MethodDecorator.Fody. Applied as an attribute, Init receives the
 * intercepted method and its arguments, stores them and logs an Init line. OnEntry, OnExit and
 * OnException then reuse the stored method to build their own lines. Each event becomes a LogEntry
 * whose text goes to LogHandler.Log. Init must run before the other hooks, because
 * GetQualifiedMethodName reads _method and only Init sets it.
 */
using System;
using System.Linq;
using System.Reflection;
using MethodDecorator.Fody.Interfaces;

namespace Manager.LogHandlers
{
    public class LogAspect: Attribute, IMethodDecorator
    {
        private MethodBase _method;
        private object[] _arguments;

        public void OnEntry()
        {
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Enter", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnExit()
        {
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exit", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnException(Exception ex)
        {
            // Only the exception message is logged here, not its type or stack trace.
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exception", new object[] { ex.Message });
            LogHandler.Log(logEntry.ToString());
        }

        public void Init(object instance, MethodBase method, object[] args)
        {
            _method = method;
            _arguments = args;
            var logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Init", args);
            LogHandler.Log(logEntry.ToString());
        }

        /// <summary>
        /// Prefixes the declaring type's full name and a dot when there is one, e.g.
        /// Manager.PavoHandlers.PavoHandlers.StartPaymentAsync; otherwise it returns the bare
        /// method name.
        /// </summary>
        private string GetQualifiedMethodName()
        {
            var typeName = _method.DeclaringType != null ? _method.DeclaringType.FullName + "." : string.Empty;
            return typeName + _method.Name;
        }

        // LogEntry sınıfı, loglanacak verileri temsil eder.
        private class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public string MethodName { get; set; }
            public string Type { get; set; }
            public object[] Parameters { get; set; }

            public LogEntry(DateTime timestamp, string methodName, string type, object[] parameters)
            {
                Timestamp = timestamp;
                MethodName = methodName;
                Type = type;
                Parameters = parameters;
            }

            public override string ToString()
            {
                // string.Join calls ToString on each argument, so args {150, "x"} give "150, x". A
                // null or empty array gives the fixed "No parameters" text.
                var paramStr = (Parameters != null && Parameters.Length > 0) ? string.Join(", ", Parameters) : "No parameters";
                return $"[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Type}: {MethodName} | Params: {paramStr}";
            }
        }
    }
}
