// Stand-in for the host's parameter server: parameter values by full path, with subscriptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace HostStandIns
{
    public class ParameterServer : IParameterServerDN
    {
        public const int ParameterNotExisting = 4;

        private readonly object sync = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Dictionary<int, IParameterSubscriber2>> subscribers =
            new Dictionary<string, Dictionary<int, IParameterSubscriber2>>();
        private int lastCookie = 0;

        /// <summary>
        /// Makes a parameter with its first value; a device or the host calls this.
        /// </summary>
        public void Add(string path, object value)
        {
            lock (sync)
                values[path] = value;
        }

        public void Subscribe_r(string parameterName, object subscriber, ref int cookie, ref int error)
        {
            object value;
            IParameterSubscriber2 notified = subscriber as IParameterSubscriber2;
            lock (sync)
            {
                if (!values.TryGetValue(parameterName, out value) || notified == null)
                {
                    error = ParameterNotExisting;
                    return;
                }
                Dictionary<int, IParameterSubscriber2> list;
                if (!subscribers.TryGetValue(parameterName, out list))
                    subscribers[parameterName] = list = new Dictionary<int, IParameterSubscriber2>();
                cookie = ++lastCookie;
                list[cookie] = notified;
                error = 0;
            }
            Notify(parameterName, cookie, notified, value);
        }

        public void CloseSubscriptionNC_r(string parameterName, int cookie, ref int error)
        {
            lock (sync)
            {
                Dictionary<int, IParameterSubscriber2> list;
                error = subscribers.TryGetValue(parameterName, out list) && list.Remove(cookie) ? 0 : ParameterNotExisting;
            }
        }

        public void GetParameter_r(string parameterName, out object parameterValue, out int result)
        {
            lock (sync)
                result = values.TryGetValue(parameterName, out parameterValue) ? 0 : ParameterNotExisting;
        }

        /// <summary>
        /// A write that changes the value is logged and notified to every subscriber of the path.
        /// </summary>
        public void SetParameter_r(string parameterName, object parameterValue, out int result)
        {
            List<KeyValuePair<int, IParameterSubscriber2>> toNotify;
            lock (sync)
            {
                object old;
                if (!values.TryGetValue(parameterName, out old))
                {
                    result = ParameterNotExisting;
                    return;
                }
                result = 0;
                if (Equals(old, parameterValue))
                    return;
                values[parameterName] = parameterValue;
                Dictionary<int, IParameterSubscriber2> list;
                toNotify = subscribers.TryGetValue(parameterName, out list) ? list.ToList() : new List<KeyValuePair<int, IParameterSubscriber2>>();
            }
            MsgLog.LogDebugMessage(parameterName + " = " + Format(parameterValue));
            foreach (KeyValuePair<int, IParameterSubscriber2> entry in toNotify)
                Notify(parameterName, entry.Key, entry.Value, parameterValue);
        }

        /// <summary>
        /// The current value, or null; for the host and the devices.
        /// </summary>
        public object Get(string path)
        {
            object value;
            int result;
            GetParameter_r(path, out value, out result);
            return value;
        }

        public void Set(string path, object value)
        {
            int result;
            SetParameter_r(path, value, out result);
        }

        private static void Notify(string path, int cookie, IParameterSubscriber2 subscriber, object value)
        {
            try
            {
                subscriber.NotifyValueChanged(cookie, value, (ulong)DateTime.UtcNow.Ticks, null);
            }
            catch (Exception e)
            {
                MsgLog.LogWarningMessage("Subscriber of " + path + " failed: " + e.Message);
            }
        }

        private static string Format(object value)
        {
            IEnumerable list = value as IEnumerable;
            if (list != null && !(value is string))
                return "[" + string.Join(", ", list.Cast<object>()) + "]";
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
