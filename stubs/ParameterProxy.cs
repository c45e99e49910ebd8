// Stand-in for the host framework's parameter proxies: a proxy is bound to one parameter of the
// parameter server, follows its value and writes to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    public class ParameterProxy : IParameterSubscriber2
    {
        public enum ChangeType { VALUE_CHANGED, ATTRIBUTE_CHANGED, Delete }

        public class ValueChangeEventArgs : EventArgs
        {
            public ChangeType changeType;

            public ValueChangeEventArgs(ChangeType changeType)
            {
                this.changeType = changeType;
            }
        }

        public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);
        public event ValueChangeEventHandler ValueChangeEvent;

        private string name;
        private string path;
        private int cookie;
        private IParameterServerDN server;
        protected object value;

        /// <summary>
        /// Names the parameter, relative to the prefix that ParameterProxySet.Subscribe gives.
        /// </summary>
        public ParameterProxy Initialize(string name)
        {
            this.name = name;
            return this;
        }

        public bool IsValid()
        {
            return cookie > 0;
        }

        /// <summary>
        /// Writes the value through to the server.
        /// </summary>
        public void Set(object newValue)
        {
            int result;
            server.SetParameter_r(path, Convert(newValue), out result);
            if (result != 0)
                throw new InvalidOperationException("Parameter " + path + " not written: " + result);
        }

        /// <summary>
        /// True when the local value differs from the server's.
        /// </summary>
        public bool HasChanged()
        {
            object serverValue;
            int result;
            server.GetParameter_r(path, out serverValue, out result);
            return !Equals(serverValue, value);
        }

        /// <summary>
        /// Writes the local value to the server.
        /// </summary>
        public void AcceptChanges()
        {
            Set(value);
        }

        protected virtual object Convert(object newValue)
        {
            return newValue;
        }

        internal void Bind(IParameterServerDN parameterServer, string prefix)
        {
            server = parameterServer;
            path = prefix + "/" + name;
            int error = 0;
            server.Subscribe_r(path, this, ref cookie, ref error);
        }

        internal void Unbind()
        {
            if (cookie > 0)
            {
                int error = 0;
                server.CloseSubscriptionNC_r(path, cookie, ref error);
            }
            cookie = 0;
            ValueChangeEvent = null;
        }

        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
            Raise(ChangeType.ATTRIBUTE_CHANGED);
        }

        public void NotifyValueChanged(int lCookie, object vPar, UInt64 dwlTime, object pIUnkParam)
        {
            value = Convert(vPar);
            Raise(ChangeType.VALUE_CHANGED);
        }

        private void Raise(ChangeType changeType)
        {
            ValueChangeEventHandler handler = ValueChangeEvent;
            if (handler != null)
                handler(this, new ValueChangeEventArgs(changeType));
        }
    }

    public class IntParameterProxy : ParameterProxy
    {
        public int GetValue() { return value == null ? 0 : (int)value; }
        public void SetValue(int v) { value = v; }
        protected override object Convert(object v) { return System.Convert.ToInt32(v, CultureInfo.InvariantCulture); }
    }

    public class DoubleParameterProxy : ParameterProxy
    {
        public double GetValue() { return value == null ? 0.0 : (double)value; }
        public void SetValue(double v) { value = v; }
        protected override object Convert(object v) { return System.Convert.ToDouble(v, CultureInfo.InvariantCulture); }
    }

    public class FloatParameterProxy : ParameterProxy
    {
        public float GetValue() { return value == null ? 0.0f : (float)value; }
        public void SetValue(float v) { value = v; }
        protected override object Convert(object v) { return System.Convert.ToSingle(v, CultureInfo.InvariantCulture); }
    }

    public class StringParameterProxy : ParameterProxy
    {
        public string GetValue() { return value as string; }
        public void SetValue(string v) { value = v; }
        protected override object Convert(object v) { return v == null ? null : v.ToString(); }
    }

    /// <summary>
    /// The proxies of one component, bound and released together.
    /// </summary>
    public class ParameterProxySet
    {
        private readonly IParameterServerDN server;
        private readonly List<ParameterProxy> proxies = new List<ParameterProxy>();

        public ParameterProxySet(IParameterServerDN server)
        {
            this.server = server;
        }

        public void Add(ParameterProxy proxy)
        {
            proxies.Add(proxy);
        }

        /// <summary>
        /// Binds each proxy to prefix + "/" + its name.
        /// </summary>
        public void Subscribe(string prefix)
        {
            foreach (ParameterProxy proxy in proxies)
                proxy.Bind(server, prefix);
        }

        public void Terminate()
        {
            foreach (ParameterProxy proxy in proxies)
                proxy.Unbind();
            proxies.Clear();
        }
    }
}
