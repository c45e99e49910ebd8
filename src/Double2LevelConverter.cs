/*
 * Maps a double onto one of a fixed number of integer levels, scaling linearly or by natural
 * logarithm between a minimum and a maximum, and counts how many inputs land in each level. The
 * constructor picks the scaling function, checks the range for it and precomputes the function at
 * both ends. Level then clamps or scales each input and increments that level's counter in the
 * statistics array.
 */
using System;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    public class Double2LevelConverter
    {
        public enum ScaleMethodType { Logarithmic, Linear };

        private int levels;
        private double minimum;
        private double maximum;
        private double fminimum;
        private double fmaximum;
        private double fdiff;
        private ScaleMethodType scaleMethod;

        private delegate double function(double d);
        private function f;

        private long[] statistics;
        
        /// <summary>
        /// Converts an amplitude ratio to decibels, so 10 gives 20 and 1 gives 0; Level does not
        /// use it.
        /// </summary>
        public static double dB(double d)
        {
            return 20 * Math.Log10(d);
        }

        public Double2LevelConverter(ScaleMethodType ScaleMethod, int Levels, double Min, double Max)
        {
            if (Levels < 3 || Min >= Max)
                throw new System.ArgumentOutOfRangeException();
            scaleMethod = ScaleMethod;
            if (scaleMethod == ScaleMethodType.Logarithmic)
                f = new function(LogarithmicFunction);
            else
                f = new function(LinearFunction);
            // Logarithmic scaling needs Min above zero, because the natural log of zero or a
            // negative number is not finite.
            if (scaleMethod == ScaleMethodType.Logarithmic && Min <= 0)
                throw new System.ArgumentOutOfRangeException();
            levels = Levels;
            minimum = Min;
            maximum = Max;
            fminimum = f(minimum);
            fmaximum = f(maximum);
            fdiff = fmaximum - fminimum;
            statistics = new long[levels];
            for (int i = 0; i < levels; i++)
                statistics[i] = 0;
        }
        public uint Level(double d)
        {
            // Inputs below Min fall into level 0 and inputs at or above Max into the top level, so
            // the index used below always stays inside the statistics array.
            if (d < minimum)
            {
                statistics[0]++;
                return 0;
            }
            if (d >= maximum)
            {
                statistics[levels - 1]++;
                return (uint)levels - 1;
            }
            double fd = f(d) - fminimum;
            // The fraction is truncated toward zero. With Linear, 5 levels, Min 0, Max 10 and d
            // 7.5, fd is 7.5, so 0.75 times 4 gives level 3. The top level is reached only through
            // the d >= Max branch.
            uint level = (uint)((fd / fdiff) * (levels - 1));
            statistics[level]++;
            return level;
        }
        private double LogarithmicFunction(double x)
        {
            return Math.Log(x);
        }
        private double LinearFunction(double x)
        {
            return x;
        }
    }
}
