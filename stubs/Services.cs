// Stand-ins for the host's services: the configuration storage, the run context that holds the
// services, the data source manager with its remote application, and the communication manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.Communication;
using Lornevia.CommonAndInterfaces.Interop.NotifyCommunication;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace HostStandIns
{
    /// <summary>
    /// Keys, sub-keys and values, kept in one plain text file of lines "key/name = value".
    /// Values read from the file are strings; ParamStg converts them to the type asked for.
    /// </summary>
    public class ConfigurationStorage : IStructuredParameterStorage2
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, ConfigurationStorage> keys = new Dictionary<string, ConfigurationStorage>();
        private readonly string file;

        public ConfigurationStorage() : this(null)
        {
        }

        public ConfigurationStorage(string file)
        {
            this.file = file;
            if (file == null || !File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                int separator = line.IndexOf(" = ", StringComparison.Ordinal);
                if (separator < 0)
                    continue;
                string[] names = line.Substring(0, separator).Split('/');
                ConfigurationStorage storage = this;
                for (int i = 0; i < names.Length - 1; i++)
                    storage = (ConfigurationStorage)storage.OpenKey(names[i]);
                storage.SetValue(names[names.Length - 1], line.Substring(separator + 3));
            }
        }

        public object OpenKey(string name)
        {
            lock (keys)
            {
                ConfigurationStorage key;
                if (!keys.TryGetValue(name, out key))
                    keys[name] = key = new ConfigurationStorage();
                return key;
            }
        }

        public object GetValue(string name)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(name, out value) ? value : null;
            }
        }

        public void SetValue(string name, object value)
        {
            lock (values)
                values[name] = value;
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            Write(lines, "");
            File.WriteAllLines(file, lines);
        }

        private void Write(List<string> lines, string prefix)
        {
            foreach (KeyValuePair<string, object> value in values)
                lines.Add(prefix + value.Key + " = " + Convert.ToString(value.Value is double ? ((double)value.Value).ToString("R", CultureInfo.InvariantCulture) : value.Value, CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, ConfigurationStorage> key in keys)
                key.Value.Write(lines, prefix + key.Key + "/");
        }
    }

    /// <summary>
    /// The run context: the services by the interface they are asked for.
    /// </summary>
    public class RunContext : IComponentIntegrator
    {
        private readonly List<object> services = new List<object>();

        public RunContext(params object[] services)
        {
            this.services.AddRange(services);
        }

        public object QueryService(Type serviceType)
        {
            return services.Find(serviceType.IsInstanceOfType);
        }
    }

    public class RemoteApplication : IRemoteApplication
    {
        public RemoteApplication(string uniqueName)
        {
            UniqueName = uniqueName;
        }

        public string UniqueName { get; private set; }
    }

    public class DataSourceManager : IDataSourceManager
    {
        public DataSourceManager(object activeDataSource)
        {
            ActiveDataSource = activeDataSource;
        }

        public object ActiveDataSource { get; private set; }
    }

    /// <summary>
    /// Hands each BITE datagram from the beam former to every BITE subscriber.
    /// </summary>
    public class CommunicationManager : IWinsonCommunicationManager
    {
        private readonly Dictionary<int, ICommNotify6> subscribers = new Dictionary<int, ICommNotify6>();
        private int lastId = 0;

        public void SubscribeBITE(object subscriber, ref int id)
        {
            lock (subscribers)
            {
                id = ++lastId;
                subscribers[id] = (ICommNotify6)subscriber;
            }
        }

        public void UnsubscribeBITE(object subscriber, ref int id)
        {
            lock (subscribers)
                subscribers.Remove(id);
            id = 0;
        }

        public void Deliver(byte[] datagram)
        {
            List<ICommNotify6> list;
            lock (subscribers)
                list = new List<ICommNotify6>(subscribers.Values);
            foreach (ICommNotify6 subscriber in list)
                subscriber.DataReceivedFrom(datagram.Length, datagram, 0, 0);
        }
    }
}
