/*
 * Buffers complex samples for 800 elements as two float planes of 600 samples each, together with
 * the sample metadata that describes them. It follows the amplitude buffer's scheme: a NoOfSamples
 * of -1 marks a cleared buffer, Reset sets that mark and zeroes every element, and Set copies the
 * source's used samples.
 */
using System;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public class ElementComplexData
    {
        public const int NumberOfElements = 800;
        public const int MaxNumberOfSamples = 600;
        public int FirstElementSample;
        public int DecimationFactor;
        public int NoOfSamples;
        public DateTime dtLast;
        public int ElementsReceived;

        public float[, ,] f;
      
        public ElementComplexData()
        {
            // The middle index selects one of the two planes of each sample.
            f = new float[NumberOfElements, 2, MaxNumberOfSamples];
            Reset();
        }

        /// <summary>
        /// Clones the whole array but copies only three metadata fields, so dtLast and
        /// ElementsReceived keep their defaults.
        /// </summary>
        public ElementComplexData(ElementComplexData a)
        {
            FirstElementSample = a.FirstElementSample;
            DecimationFactor = a.DecimationFactor;
            NoOfSamples = a.NoOfSamples;           
            f = (float[,,])a.f.Clone();
        }
	
        public void Reset()
        {
            // Skips zeroing 960,000 floats when the buffer is already cleared.
            if (NoOfSamples == -1)
                return;

            ElementsReceived = 0;
	        FirstElementSample = -1;			
            DecimationFactor = -1;			
            NoOfSamples = -1;
            
            for(int i=0;i<NumberOfElements;++i)
            {					
                for(int j=0;j<2;++j)
                {
                    for(int k=0;k<MaxNumberOfSamples;++k)
                        f[i, j, k] = 0;
                }
            }         
        }

        public void Set(ElementComplexData a)
        {
            // A cleared source clears this buffer too, so that its -1 mark stays true.
            if (a.NoOfSamples == -1)
            {
                Reset();
                return;
            }

            FirstElementSample = a.FirstElementSample;
            DecimationFactor = a.DecimationFactor;
            NoOfSamples = a.NoOfSamples;

            // Only the first a.NoOfSamples entries of each plane are copied; later entries keep
            // their old values.
            for(int i = 0; i < NumberOfElements; ++i)
                for (int j = 0; j < 2; ++j)
                    for(int k = 0; k < a.NoOfSamples; ++k)
                        f[i, j, k] = a.f[i, j, k];
        }
        
    }
}
