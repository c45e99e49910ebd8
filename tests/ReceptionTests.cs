/*
 * Tests ElementDataReception, which assembles the datagrams of one ping into a data object and
 * publishes it to its subscribers, locally from the Host's CommunicationManager or remotely over
 * UDP, where the ping is published when PingStatus goes back to 0. The class subscribes itself;
 * DataReceived keeps every published object and copies a few chosen values, so each test checks
 * them in one assertion. Local wires a reception in the order set local, acquire services, start,
 * subscribe.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lornevia.PerformancePrediction.TdElementInfo;
using Xunit;

public class ReceptionTests : IBiteCommunication
{
    private readonly List<object> received = new List<object>();
    private readonly List<float> values = new List<float>();

    void IBiteCommunication.DataReceived(object DataSource)
    {
        received.Add(DataSource);
        ElementAmplitudeData amplitude = DataSource as ElementAmplitudeData;
        if (amplitude != null)
            values.AddRange(new[] { amplitude.f[0, 0], amplitude.f[0, 1], amplitude.f[2, 1] });
        ElementComplexData complex = DataSource as ElementComplexData;
        if (complex != null)
            values.AddRange(new[] { complex.f[1, 0, 0], complex.f[1, 1, 0], complex.f[1, 0, 1], complex.f[1, 1, 1] });
    }

    private ElementDataReception Local(Host host)
    {
        ElementDataReception reception = new ElementDataReception(null);
        // Without SetLocal, as in the remote test, the reception takes its datagrams from UDP.
        reception.SetLocal();
        reception.AcquireServices(host.RunContext);
        reception.Start();
        reception.Subscribe(this);
        return reception;
    }

    private static byte[] AmplitudeDatagram(int number, int firstElement)
    {
        // One half of a two-datagram ping with two elements of two samples; firstElement shifts
        // the values, so element 0 holds 1, 2 and element 2 holds 3, 2.
        return Host.Datagram(0, number, 2, firstElement, 100, 4, 2,
            new[] { new[] { 1f + firstElement, 2f }, new[] { 3f, 4f + firstElement } });
    }

    [Fact]
    public void LocalAmplitudePingInTwoDatagramsIsPublishedOnceWithItsHeaderAndValues()
    {
        Host host = Host.Local();
        Local(host);

        host.Communication.Deliver(AmplitudeDatagram(1, 0));
        Assert.Empty(received);
        host.Communication.Deliver(AmplitudeDatagram(2, 2));

        ElementAmplitudeData data = Assert.IsType<ElementAmplitudeData>(Assert.Single(received));
        // ElementsReceived is 4: two datagrams of two elements each.
        Assert.Equal(new[] { 100, 4, 2, 4 }, new[] { data.FirstElementSample, data.DecimationFactor, data.NoOfSamples, data.ElementsReceived });
        Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), data.dtLast);
        Assert.Equal(new[] { 1f, 2f, 2f }, values);
    }

    [Fact]
    public void ANewLocalPingClearsTheElementsOfTheLastOne()
    {
        Host host = Host.Local();
        Local(host);
        host.Communication.Deliver(AmplitudeDatagram(1, 0));
        host.Communication.Deliver(AmplitudeDatagram(2, 2));

        // A new ping 1 of 1 holding element 1 only: element 0 must come back as 0 and element 1 as
        // 5.
        host.Communication.Deliver(Host.Datagram(0, 1, 1, 1, 100, 4, 2, new[] { new[] { 5f, 6f } }));

        ElementAmplitudeData data = (ElementAmplitudeData)received[1];
        Assert.Equal(1, data.ElementsReceived);
        Assert.Equal(0f, data.f[0, 0]);
        Assert.Equal(5f, data.f[1, 0]);
    }

    [Fact]
    public void LocalComplexPingGivesRealAndImaginaryParts()
    {
        Host host = Host.Local();
        Local(host);

        host.Communication.Deliver(Host.Datagram(1, 1, 1, 1, 10, 1, 2, new[] { new[] { 1f, 2f, -1f, -2f } }));

        ElementComplexData data = Assert.IsType<ElementComplexData>(Assert.Single(received));
        Assert.Equal(new[] { 10, 1, 2, 1 }, new[] { data.FirstElementSample, data.DecimationFactor, data.NoOfSamples, data.ElementsReceived });
        Assert.Equal(new[] { 1f, -1f, 2f, -2f }, values);
    }

    [Fact]
    public void ABufferSetFromAClearedOneIsClearedByTheNextReset()
    {
        ElementAmplitudeData amplitude = new ElementAmplitudeData();
        amplitude.NoOfSamples = 1;
        amplitude.ElementsReceived = 1;
        amplitude.f[0, 0] = 5f;
        // Set copies from an empty buffer; the following Reset must still clear the value and the
        // count.
        amplitude.Set(new ElementAmplitudeData());
        amplitude.Reset();
        Assert.Equal(new[] { 0f, 0f }, new[] { amplitude.f[0, 0], amplitude.ElementsReceived });

        ElementComplexData complex = new ElementComplexData();
        complex.NoOfSamples = 1;
        complex.ElementsReceived = 1;
        complex.f[0, 1, 0] = 5f;
        complex.Set(new ElementComplexData());
        complex.Reset();
        Assert.Equal(new[] { 0f, 0f }, new[] { complex.f[0, 1, 0], complex.ElementsReceived });
    }

    [Fact]
    public void DatagramsShorterThanTheirHeaderSaysOrPastTheBufferAreDropped()
    {
        Host host = Host.Local();
        Local(host);
        byte[] whole = AmplitudeDatagram(1, 0);
        byte[] truncated = new byte[whole.Length - 4];
        Array.Copy(whole, truncated, truncated.Length);

        // Four inputs: one float short of its header; elements 799 and 800, past element 799; 601
        // complex samples, past the sample buffer; and 20 bytes, shorter than the 44-byte header
        // of 4 + 4 + 8 + 7 × 4.
        host.Communication.Deliver(truncated);
        host.Communication.Deliver(Host.Datagram(0, 1, 1, 799, 100, 4, 2, new[] { new[] { 1f, 2f }, new[] { 3f, 4f } }));
        host.Communication.Deliver(Host.Datagram(1, 1, 1, 0, 100, 4, 601, new[] { new float[1202] }));
        host.Communication.Deliver(new byte[20]);

        Assert.Empty(received);
    }

    [Fact]
    public void RemotePingIsStoredFromUdpAndPublishedWhenThePingStatusEnds()
    {
        int port;
        // Binding to port 0 gets a free port, which is released for the Transceiver and the
        // reception to use.
        using (UdpClient probe = new UdpClient(0))
            port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        Host host = Host.Remote(port, "MBESTransceiver");
        ElementDataReception reception = new ElementDataReception(null);
        reception.AcquireServices(host.RunContext);
        reception.Start();
        reception.Subscribe(this);
        reception.BITEReceivePort = port;

        using (UdpClient sender = new UdpClient())
        {
            // Repeats up to 20 times until a ping arrives, since the UDP listener may not be ready
            // for the first sends; each round sets PingStatus 1, sends both halves to loopback,
            // waits, then sets 0 to end the ping.
            for (int attempt = 0; attempt < 20 && received.Count == 0; attempt++)
            {
                Thread.Sleep(100);
                host.Server.Set("R/TransceiverMgr/PingStatus", 1);
                foreach (int first in new[] { 0, 2 })
                {
                    byte[] datagram = AmplitudeDatagram(first / 2 + 1, first);
                    sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                }
                Thread.Sleep(200);
                host.Server.Set("R/TransceiverMgr/PingStatus", 0);
            }
        }
        reception.Stop();

        // Exactly one ping is expected even if several rounds ran.
        ElementAmplitudeData data = Assert.IsType<ElementAmplitudeData>(Assert.Single(received));
        Assert.Equal(4, data.ElementsReceived);
        Assert.Equal(new[] { 1f, 2f, 2f }, values);
    }
}
