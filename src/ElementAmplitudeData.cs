/*
 * Buffers float amplitudes for up to 800 elements by 1200 samples, together with the sample
 * metadata that describes them. A NoOfSamples of -1 marks the buffer as cleared: Reset sets that
 * mark and zeroes the used rows, and it skips the work when the mark is already set. Set copies a
 * source buffer into this one, and ResetEx zeroes a chosen range of rows without touching the
 * metadata.
 */
using System;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public class ElementAmplitudeData
    {
        public const int MaxNumberOfElements = 800;
        public const int MaxNumberOfSamples = 1200;
        public int FirstElementSample;
        public int DecimationFactor;
        public int NoOfSamples;
        public DateTime dtLast;
        public int ElementsReceived;

        public float[,] f;
        
        private int numberOfElements = MaxNumberOfElements;
        /// <summary>
        /// The setter caps the row count at 800, so setting 1000 stores 800. A negative value is
        /// stored as given, and the row loops then do nothing.
        /// </summary>
        public int NumberOfElements
        {
            get
            {
                return numberOfElements;
            }
            set
            {
                if (value <= MaxNumberOfElements)
                    numberOfElements = value;
                else
                    numberOfElements = MaxNumberOfElements;
            }
        }

        /// <summary>
        /// The array is allocated before Reset, which writes into it. NoOfSamples starts at 0, so
        /// this first Reset runs and sets the -1 marks.
        /// </summary>
        public ElementAmplitudeData()
        {
            f = new float[MaxNumberOfElements, MaxNumberOfSamples];
            Reset();
        }

        /// <summary>
        /// Clones the whole array and copies three metadata fields. dtLast and ElementsReceived
        /// keep their defaults, and NumberOfElements goes back to 800.
        /// </summary>
        public ElementAmplitudeData(ElementAmplitudeData a)
        {
            FirstElementSample = a.FirstElementSample;
            DecimationFactor = a.DecimationFactor;
            NoOfSamples = a.NoOfSamples;
            f = (float[,])a.f.Clone();
        }
	
        public void Reset()
        {
            // Avoids zeroing up to 960,000 floats again when the buffer is already cleared.
            if (NoOfSamples == -1)
                return;

            ElementsReceived = 0;
	        FirstElementSample = -1;			
            DecimationFactor = -1;			
            NoOfSamples = -1;

            for(int i = 0;i < NumberOfElements;++i)
                for (int j = 0; j < MaxNumberOfSamples; ++j)
                    f[i, j] = 0;                    
        }

        /// <summary>
        /// Zeroes rows from start up to but excluding stop, clipped to NumberOfElements, so start
        /// 10 and stop 20 clears rows 10 to 19.
        /// </summary>
        public void ResetEx(int start, int stop)
        {
            for(int i = start; i < NumberOfElements && i < stop; ++i)
                for (int j = 0; j < MaxNumberOfSamples; ++j)
                    f[i, j] = 0;                    
        }

        public void Set(ElementAmplitudeData a)
        {
            // A cleared source clears this buffer too, so that its -1 mark stays true.
            if (a.NoOfSamples == -1)
            {
                Reset();
                return;
            }

            // The rows copied are limited by this buffer's NumberOfElements, not by the source's.
            FirstElementSample = a.FirstElementSample;
            DecimationFactor = a.DecimationFactor;
            NoOfSamples = a.NoOfSamples;

            // Copies only the first NoOfSamples columns. Later columns keep their old values.
            for(int i = 0; i < NumberOfElements; ++i)
                for(int j = 0; j < NoOfSamples; ++j)
                    f[i, j] = a.f[i, j];
        }
    }
}
