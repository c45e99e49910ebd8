/*
 * Decodes one BITE datagram into the reception's shared amplitude buffer eAD or complex buffer
 * eCD. The header is validated first, then the datagram's elements are copied, and per-element
 * counters make each element count once per ping. In local mode the datagram number drives both
 * the reset at the start of a ping and the publish at its end. Datagram 1 must therefore arrive
 * first: if it is lost, the previous ping's samples stay mixed in. If the last datagram is lost,
 * the ping goes unpublished.
 */
using System;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public partial class ElementDataReception
    {
        /// <summary>
        /// Header of a BITE datagram: type, ping number, ping time (UTC ticks), datagram number
        /// from 1, datagrams in the ping, first element, elements, first element sample,
        /// decimation factor and samples per element. The float32 samples follow.
        /// </summary>
        private const int BITEHeaderLength = 44;

        /// <summary>
        /// Stores the samples of one datagram in eAD or eCD. In local mode datagram 1 starts a
        /// ping and the last datagram publishes it; in remote mode the ping status does both.
        /// </summary>
        private void ProcessMessage(byte[] message)
        {
            // Below 44 bytes the header can't be read, so the datagram is dropped before any
            // BitConverter call, which would throw past the end of the array.
            if (message == null || message.Length < BITEHeaderLength)
            {
                MsgLog.LogWarningMessage("Element data reception: BITE datagram shorter than its header dropped");
                return;
            }
            // Offsets follow the header layout: nine 4-byte ints and one 8-byte time, 9*4+8 = 44
            // bytes. BitConverter reads them in the machine's byte order.
            ElementSampleMethodType type = (ElementSampleMethodType)BitConverter.ToInt32(message, 0);
            int pingNumber = BitConverter.ToInt32(message, 4);
            long pingTime = BitConverter.ToInt64(message, 8);
            int datagramNumber = BitConverter.ToInt32(message, 16);
            int noOfDatagrams = BitConverter.ToInt32(message, 20);
            int firstElement = BitConverter.ToInt32(message, 24);
            int noOfElements = BitConverter.ToInt32(message, 28);
            int firstElementSample = BitConverter.ToInt32(message, 32);
            int decimationFactor = BitConverter.ToInt32(message, 36);
            int noOfSamples = BitConverter.ToInt32(message, 40);

            if (debugFlag != 0)
                MsgLog.LogDebugMessage("BITE datagram: type " + type + " ping " + pingNumber + " datagram " + datagramNumber + " of " + noOfDatagrams
                    + " elements " + firstElement + "+" + noOfElements + " first sample " + firstElementSample + " decimation " + decimationFactor + " samples " + noOfSamples);

            // Complex data carries a real block and an imaginary block per element, so each
            // element holds twice the values.
            bool complex = type == ElementSampleMethodType.Complex;
            int maxElements = complex ? ElementComplexData.NumberOfElements : ElementAmplitudeData.MaxNumberOfElements;
            int maxSamples = complex ? ElementComplexData.MaxNumberOfSamples : ElementAmplitudeData.MaxNumberOfSamples;
            int valuesPerElement = complex ? 2 * noOfSamples : noOfSamples;
            // Every bound is checked before any write, so a bad header can't index past eAD.f or
            // eCD.f or read past the message. Example: 10 complex elements of 300 samples need 44
            // + 4*10*600 = 24044 bytes. Extra bytes are ignored, and zero elements pass but store
            // nothing.
            if ((type != ElementSampleMethodType.Amplitude && !complex) || firstElement < 0 || noOfElements < 0 || firstElement + noOfElements > maxElements
                || noOfSamples < 0 || noOfSamples > maxSamples || message.Length < BITEHeaderLength + 4L * noOfElements * valuesPerElement)
            {
                MsgLog.LogWarningMessage("Element data reception: BITE datagram " + datagramNumber + " of ping " + pingNumber + " dropped, "
                    + message.Length + " bytes for " + noOfElements + " elements from " + firstElement + " with " + noOfSamples + " samples");
                return;
            }

            // Both buffers and both counter arrays are cleared so that ElementsReceived and the
            // samples of the previous ping don't carry over.
            if (locallyActivated && datagramNumber == 1)
            {
                eAD.Reset();
                ResetAmplitudeSamplesReception();
                eCD.Reset();
                ResetComplexSamplesReception();
            }

            int offset = BITEHeaderLength;
            if (complex)
            {
                // Each datagram overwrites these header values, so the buffer keeps those of the
                // latest datagram of the ping.
                eCD.FirstElementSample = firstElementSample;
                eCD.DecimationFactor = decimationFactor;
                eCD.NoOfSamples = noOfSamples;
                eCD.dtLast = new DateTime(pingTime, DateTimeKind.Utc);
                for (int element = firstElement; element < firstElement + noOfElements; element++)
                {
                    // Per element, all real parts come first, then all imaginary parts. With 3
                    // samples, an element's real values sit at byte offsets 0, 4 and 8 from its
                    // start, and its imaginary values at 12, 16 and 20.
                    for (int part = 0; part < 2; part++)
                        for (int sample = 0; sample < noOfSamples; sample++, offset += 4)
                            eCD.f[element, part, sample] = BitConverter.ToSingle(message, offset);
                    // An element counts once toward ElementsReceived however many datagrams carry
                    // it. Its counter entry keeps the sample count of the latest datagram.
                    if (ComplexSamplesReceived[element] == 0)
                        eCD.ElementsReceived++;
                    ComplexSamplesReceived[element] = noOfSamples;
                }
                NoOfLastComplexSamplesDatagramReceived = datagramNumber;
            }
            else
            {
                eAD.FirstElementSample = firstElementSample;
                eAD.DecimationFactor = decimationFactor;
                eAD.NoOfSamples = noOfSamples;
                eAD.dtLast = new DateTime(pingTime, DateTimeKind.Utc);
                for (int element = firstElement; element < firstElement + noOfElements; element++)
                {
                    // Amplitude data is one block of noOfSamples floats per element.
                    for (int sample = 0; sample < noOfSamples; sample++, offset += 4)
                        eAD.f[element, sample] = BitConverter.ToSingle(message, offset);
                    if (AmplitudeSamplesReceived[element] == 0)
                        eAD.ElementsReceived++;
                    AmplitudeSamplesReceived[element] = noOfSamples;
                }
                NoOfLastAmplitudeSamplesDatagramReceived = datagramNumber;
            }

            // The last datagram of a local ping publishes it, as the ping status does remotely.
            if (locallyActivated && datagramNumber == noOfDatagrams)
            {
                // Only a buffer that received an element is published, so a complex ping doesn't
                // also publish the amplitude buffer that was emptied at datagram 1.
                if (eAD.ElementsReceived > 0)
                    Publish(eAD);
                if (eCD.ElementsReceived > 0)
                    Publish(eCD);
            }
        }
    }
}
