// Stand-in for the host framework's utility classes: logging, configuration access, service
// lookup and the parameter provider, with only the members that the plug-in calls.
using System;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
    public enum MessageType { DDebug, DInfo, DExclam, DError }

    /// <summary>
    /// Each call writes one line with its level to standard error.
    /// </summary>
    public static class MsgLog
    {
        public static void LogDebugMessage(string message)
        {
            Write("DEBUG", message);
        }

        public static void LogWarningMessage(string message)
        {
            Write("WARNING", message);
        }

        public static void LogErrorMessage(string message)
        {
            Write("ERROR", message);
        }

        public static void LogExMessage(string message, Exception e, MessageType type, bool showStack)
        {
            Write(type.ToString(), showStack && e != null ? message + " " + e.StackTrace.Replace(Environment.NewLine, " ") : message);
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(level + ": " + message);
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// Typed access to a configuration storage. A Get returns the caller's default when the name
    /// is absent.
    /// </summary>
    public class ParamStg
    {
        private readonly IStructuredParameterStorage storage;

        public ParamStg(object storage)
        {
            this.storage = storage as IStructuredParameterStorage;
            if (this.storage == null)
                throw new ArgumentException("Not a structured parameter storage");
        }

        public object RAWSTG
        {
            get { return storage; }
        }

        public int GetLongValue(string name, int defaultValue)
        {
            return Get(name, defaultValue);
        }

        public void SetLongValue(string name, int value)
        {
            storage.SetValue(name, value);
        }

        public bool GetBoolValue(string name, bool defaultValue)
        {
            return Get(name, defaultValue);
        }

        public void SetBoolValue(string name, bool value)
        {
            storage.SetValue(name, value);
        }

        public double GetDoubleValue(string name, double defaultValue)
        {
            return Get(name, defaultValue);
        }

        public void SetDoubleValue(string name, double value)
        {
            storage.SetValue(name, value);
        }

        private T Get<T>(string name, T defaultValue)
        {
            object value = storage.GetValue(name);
            if (value == null)
                return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Finds the run context's service of a type, or null.
    /// </summary>
    public class ServiceLocator
    {
        private readonly object runContext;

        public ServiceLocator(object runContext)
        {
            this.runContext = runContext;
        }

        public object LocateService(Type serviceType)
        {
            IComponentIntegrator integrator = runContext as IComponentIntegrator;
            return integrator == null ? null : integrator.QueryService(serviceType);
        }

        public static T LocateService<T>(object runContext) where T : class
        {
            return new ServiceLocator(runContext).LocateService(typeof(T)) as T;
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Provider of a component's own parameters; it holds none here.
    /// </summary>
    public class ParameterProvider
    {
        public void GetParameterCount_r(out int count, out int result)
        {
            count = 0;
            result = 0;
        }
    }
}
