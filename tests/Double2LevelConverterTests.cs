/*
 * Tests how Double2LevelConverter maps a double to a level on linear and logarithmic scales, and
 * which constructor arguments it refuses.
 */
using System;
using Lornevia.PerformancePrediction.TdElementInfo;
using Xunit;

public class Double2LevelConverterTests
{
    [Fact]
    public void LinearLevelsTruncateAndClampAtTheLimits()
    {
        // Eleven levels over 0 to 10 are one unit wide, so 4.5 truncates to 4, 9.99 to 9, and -1
        // clamps to 0.
        Double2LevelConverter converter = new Double2LevelConverter(Double2LevelConverter.ScaleMethodType.Linear, 11, 0, 10);

        Assert.Equal(4u, converter.Level(4.5));
        Assert.Equal(0u, converter.Level(-1));
        Assert.Equal(9u, converter.Level(9.99));
        Assert.Equal(10u, converter.Level(10));
    }

    [Fact]
    public void LogarithmicLevelsFollowTheLogOfTheValue()
    {
        // Three levels over 1 to 100 are one decade each: 10 has log 1 and reaches level 1, 9.9
        // stays at 0, and 0.5, below the minimum, clamps to 0.
        Double2LevelConverter converter = new Double2LevelConverter(Double2LevelConverter.ScaleMethodType.Logarithmic, 3, 1, 100);

        Assert.Equal(1u, converter.Level(10));
        Assert.Equal(0u, converter.Level(9.9));
        Assert.Equal(0u, converter.Level(0.5));
    }

    [Fact]
    public void ConstructorRejectsTooFewLevelsAnEmptyRangeAndALogScaleFromZero()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new Double2LevelConverter(Double2LevelConverter.ScaleMethodType.Linear, 2, 0, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => new Double2LevelConverter(Double2LevelConverter.ScaleMethodType.Linear, 3, 1, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => new Double2LevelConverter(Double2LevelConverter.ScaleMethodType.Logarithmic, 3, 0, 1));
    }
}
