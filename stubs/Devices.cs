// Stand-ins for the devices that answer the BITE parameters with data: the transceiver (remote
// mode, by UDP) and the beam former (local mode, through the communication manager). Each pings
// about once a second while its SpecialProcessing is not Normal, computing the data from its
// parameters, in the BITE datagram format of the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HostStandIns
{
    public abstract class BiteDevice : IDisposable
    {
        protected readonly ParameterServer server;
        private Thread thread;
        private volatile bool running;
        private int pingNumber = 0;

        protected BiteDevice(ParameterServer server)
        {
            this.server = server;
        }

        public void Start()
        {
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        public void Dispose()
        {
            running = false;
            if (thread != null)
                thread.Join();
        }

        /// <summary>
        /// One round: pings each node whose SpecialProcessing is not Normal.
        /// </summary>
        protected abstract void Ping();

        private void Run()
        {
            while (running)
            {
                Thread.Sleep(1000);
                if (running)
                    Ping();
            }
        }

        protected void AddBiteParameters(string node)
        {
            server.Add(node + "BITEFirstElementSample", 100);
            server.Add(node + "BITELastElementSample", 499);
            server.Add(node + "BITEDecimationMethod", 0);
            server.Add(node + "BITEDecimationFactor", 1);
            server.Add(node + "SpecialProcessing", 0);
            server.Add(node + "BITEType", 0);
        }

        protected void AddSignalParameters(string node, object amplitude, object frequency)
        {
            server.Add(node + "TransducerElementCountX", 20);
            server.Add(node + "TransducerElementCountY", 40);
            server.Add(node + "BITETestSignalAmplitude", amplitude);
            server.Add(node + "BITETestSignalFrequency", frequency);
            server.Add(node + "BITETxVoltageCurrent", 1);
        }

        protected bool Active(string node)
        {
            return Int(node + "SpecialProcessing") != 0;
        }

        /// <summary>
        /// The datagrams of one ping, from the window, decimation and type under node and the
        /// element counts and test signal under signalNode.
        /// </summary>
        protected List<byte[]> MakeDatagrams(string node, string signalNode)
        {
            int first = Int(node + "BITEFirstElementSample");
            int factor = Math.Max(1, Int(node + "BITEDecimationFactor"));
            int method = Int(node + "BITEDecimationMethod");
            bool complex = Int(node + "BITEType") == 1;
            int samples = Math.Min((Int(node + "BITELastElementSample") - first + 1) / factor, complex ? 600 : 1200);
            int elements = Math.Min(Int(signalNode + "TransducerElementCountX") * Int(signalNode + "TransducerElementCountY"), 800);
            double amplitude = Convert.ToDouble(server.Get(signalNode + "BITETestSignalAmplitude"));
            double frequency = Convert.ToDouble(server.Get(signalNode + "BITETestSignalFrequency"));

            List<byte[]> datagrams = new List<byte[]>();
            if (samples <= 0 || elements <= 0)
                return datagrams;
            int valuesPerElement = complex ? 2 * samples : samples;
            int perDatagram = Math.Max(1, 60000 / (4 * valuesPerElement));
            int count = (elements + perDatagram - 1) / perDatagram;
            pingNumber++;
            long ticks = DateTime.UtcNow.Ticks;
            for (int d = 0; d < count; d++)
            {
                int firstElement = d * perDatagram;
                int n = Math.Min(perDatagram, elements - firstElement);
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                foreach (int field in new[] { complex ? 1 : 0, pingNumber })
                    writer.Write(field);
                writer.Write(ticks);
                foreach (int field in new[] { d + 1, count, firstElement, n, first, factor, samples })
                    writer.Write(field);
                for (int e = firstElement; e < firstElement + n; e++)
                {
                    float[,] values = new float[2, samples];
                    for (int s = 0; s < samples; s++)
                    {
                        double re = 0, im = 0, peak = -1;
                        for (int k = 0; k < factor; k++)
                        {
                            double r, i;
                            Sample(e, first + s * factor + k, amplitude, frequency, out r, out i);
                            double magnitude = r * r + i * i;
                            if (!complex)
                            {
                                r = Math.Sqrt(magnitude);
                                i = 0;
                            }
                            if (method == 1)
                            {
                                re += r / factor;
                                im += i / factor;
                            }
                            else if ((method == 0 && k == 0) || (method == 2 && magnitude > peak))
                            {
                                re = r;
                                im = i;
                                peak = magnitude;
                            }
                        }
                        values[0, s] = (float)re;
                        values[1, s] = (float)im;
                    }
                    for (int part = 0; part < (complex ? 2 : 1); part++)
                        for (int s = 0; s < samples; s++)
                            writer.Write(values[part, s]);
                }
                datagrams.Add(stream.ToArray());
            }
            return datagrams;
        }

        /// <summary>
        /// One raw sample of an element: a noise floor that depends on the element, and the test
        /// signal scaled by the element's gain, fading with the sample index.
        /// </summary>
        private static void Sample(int element, int raw, double amplitude, double frequency, out double re, out double im)
        {
            double gain = 0.5 + ((element * 37) % 100) / 200.0;
            double magnitude = 0.001 * gain * (1.5 + Math.Sin(raw / 80.0))
                + amplitude * gain * Math.Exp(-raw / 5000.0) * (1.5 + 0.5 * Math.Sin(raw / 30.0));
            double phase = 2 * Math.PI * frequency * raw / 1.0e6 + element * 0.05;
            re = magnitude * Math.Cos(phase);
            im = magnitude * Math.Sin(phase);
        }

        protected int Int(string path)
        {
            return Convert.ToInt32(server.Get(path));
        }
    }

    /// <summary>
    /// The transceivers of a remote application: under app/TransceiverMgr/ the list of
    /// transceivers and the ping status, under app/TransceiverMgr/name/ each one's parameters.
    /// Datagrams go by UDP to the loopback address at BITEPort, between PingStatus 1 and 0.
    /// </summary>
    public class Transceiver : BiteDevice
    {
        private readonly string manager;
        private readonly string[] names;
        private readonly UdpClient sender = new UdpClient();

        public Transceiver(ParameterServer server, string app, string[] names, int port) : base(server)
        {
            this.names = names;
            manager = app + "/TransceiverMgr/";
            server.Add(manager + "Transceivers", names);
            server.Add(manager + "PingStatus", 0);
            foreach (string name in names)
            {
                AddBiteParameters(manager + name + "/");
                AddSignalParameters(manager + name + "/", 0.0, 90000.0);
                server.Add(manager + name + "/BITEPort", port);
            }
        }

        protected override void Ping()
        {
            foreach (string name in names)
            {
                string node = manager + name + "/";
                if (!Active(node))
                    continue;
                List<byte[]> datagrams = MakeDatagrams(node, node);
                server.Set(manager + "PingStatus", 1);
                IPEndPoint target = new IPEndPoint(IPAddress.Loopback, Int(node + "BITEPort"));
                foreach (byte[] datagram in datagrams)
                    sender.Send(datagram, datagram.Length, target);
                Thread.Sleep(150);
                server.Set(manager + "PingStatus", 0);
            }
        }
    }

    /// <summary>
    /// The local beam former: window, decimation and processing under local/BeamFormer/, element
    /// counts, test signal and system name under local/NtrCommunicationManager/. Datagrams go
    /// through the communication manager.
    /// </summary>
    public class BeamFormer : BiteDevice
    {
        private const string Node = "local/BeamFormer/";
        private const string SignalNode = "local/NtrCommunicationManager/";
        private readonly CommunicationManager communication;

        public BeamFormer(ParameterServer server, CommunicationManager communication) : base(server)
        {
            this.communication = communication;
            AddBiteParameters(Node);
            AddSignalParameters(SignalNode, 0.0f, 90000.0f);
            server.Add(SignalNode + "SystemName", "Local");
        }

        protected override void Ping()
        {
            if (Active(Node))
                foreach (byte[] datagram in MakeDatagrams(Node, SignalNode))
                    communication.Deliver(datagram);
        }
    }
}
