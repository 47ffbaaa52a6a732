/*
 * Checks, on fixed numbers, the pure conversions that measurement parsing rests on: Device's
 * distance, tick and point maths and its error texts, GetInfoCommand's version strings,
 * CalibrationCommand's validity rule, and the Point and Geometry helpers. No test here calls
 * Connect, so the port name COM9 is never opened.
 */
using System;
using System.Collections.Generic;
using SoldeVel.Models;
using SoldeVel.Models.Devices.LANRITOR5x;
using SoldeVel.Models.Devices.LANRITOR5x.Commands;
using Xunit;

namespace SoldeVel.Tests
{
    public class ConversionTests
    {
        private readonly Device _device = new("COM9");

        [Fact]
        public void LaserDistanceIsTenthsOfAMillimetre()
        {
            // A raw 12345 is 1234.5 mm, that is 123.45 cm, and a raw 0 gives exactly 0, which pins
            // the offset of a new Device at zero.
            Assert.Equal(123.45, _device.ConvertLaserDistanceToCmWithOffset(12345), 9);
            Assert.Equal(0, _device.ConvertLaserDistanceToCmWithOffset(0));
        }

        [Fact]
        public void TicksTurnTheOtherWayAndWrapIntoOneTurn()
        {
            // Ticks count against the angle, so 1000 ticks give a full turn minus 1000 steps of
            // the constant. With the second argument true, 65000 gives 536 steps, which is 65536 −
            // 65000. Both 0 and 32768 come out as zero.
            Assert.Equal(Geometry.TwoPI - 1000 * Device.CwEncoderTickPerRadian, _device.ConvertTicksToRadians(1000), 9);
            Assert.Equal(536 * Device.CwEncoderTickPerRadian, _device.ConvertTicksToRadians(65000, true), 9);
            Assert.Equal(0, _device.ConvertTicksToRadians(0));
            Assert.Equal(0, _device.ConvertTicksToRadians(32768));
        }

        [Fact]
        public void Create3DPointAddsTheEncoderOffset()
        {
            // At azimuth and altitude zero, a reading of 100 lies along Y and is moved −7.174
            // along X by the encoder offset, with no height.
            var point = _device.Create3DPoint(0, 0, 100);
            Assert.Equal(-7.174, point.X, 6);
            Assert.Equal(100, point.Y, 6);
            Assert.Equal(0, point.Z, 6);

            // Raising the altitude to π/2 sends the same reading of 100 straight to Z = −100.
            var raised = _device.Create3DPoint(0, Math.PI / 2, 100);
            Assert.Equal(-100, raised.Z, 6);
        }

        [Fact]
        public void ErrorTextForKnownAndUnknownCodes()
        {
            // A known code reads as "code: text" and 0 reads as "No error". An unknown code gets
            // no colon and a fixed support message instead.
            Assert.Equal("No error", _device.GetFailedMeasurementError(0));
            Assert.Equal("257: Signal to Noise (SNR) too low (Background light too strong)", _device.GetFailedMeasurementError(257));
            Assert.Equal("999 Error (unknown), please contact support", _device.GetFailedMeasurementError(999));
        }

        [Fact]
        public void VersionTextAndBytes()
        {
            // Each of the three parts becomes one byte. A string with only two parts throws, and
            // so does a part above 255.
            Assert.Equal(new byte[] { 1, 20, 255 }, GetInfoCommand.ConvertMajorMinorPatchToBytes("1.20.255"));
            Assert.Equal("1.20.255", GetInfoCommand.ConvertMajorMinorPatchToString(new byte[] { 1, 20, 255 }));
            Assert.ThrowsAny<Exception>(() => GetInfoCommand.ConvertMajorMinorPatchToBytes("1.2"));
            Assert.ThrowsAny<Exception>(() => GetInfoCommand.ConvertMajorMinorPatchToBytes("1.2.256"));
        }

        [Fact]
        public void CalibrationIsValidOnlyWithAPulseOffset()
        {
            // Validity turns on EncoderYOffsetFromPulse alone, so a laser offset set without a
            // pulse offset is still invalid.
            Assert.False(new CalibrationCommand { LaserOffsetLocation = 5 }.IsCalibrationValid());
            Assert.True(new CalibrationCommand { EncoderYOffsetFromPulse = 12 }.IsCalibrationValid());
        }
    }

    public class GeometryTests
    {
        [Fact]
        public void RotateTurnsCounterclockwiseAboutTheOrigin()
        {
            // (2,1) sits at (1,0) from the centre (1,1). A quarter turn counterclockwise makes
            // that (0,1), so the point lands on (1,2).
            var point = new Point(2, 1);
            point.Rotate(new Point(1, 1), Math.PI / 2);
            Assert.True(point.Equals(new Point(1, 2)));

            // The one-argument overload turns about the origin, so a half turn takes (1,2) to
            // (−1,−2).
            point.Rotate(Math.PI);
            Assert.True(point.Equals(new Point(-1, -2)));
        }

        [Fact]
        public void DistanceIsPlanarAndMaxForInvalidPoints()
        {
            // This is a 3-4-5 triangle. A NaN coordinate yields double.MaxValue, not NaN. CloseTo
            // treats null as never close, while points about 0.14 apart count as close.
            Assert.Equal(5, Geometry.Distance(new Point(0, 0), new Point(3, 4)));
            Assert.Equal(double.MaxValue, Geometry.Distance(new Point(double.NaN, 0), new Point(3, 4)));
            Assert.False(new Point(0, 0).CloseTo(null));
            Assert.True(new Point(0, 0).CloseTo(new Point(0.1, 0.1)));
        }

        [Fact]
        public void EqualsComparesWithinTolerance()
        {
            // The default tolerance accepts a gap of 0.00005 and rejects 0.001, and an explicit
            // tolerance of 0.01 accepts 0.001.
            Assert.True(new Point(1, 1).Equals(new Point(1.00005, 1)));
            Assert.False(new Point(1, 1).Equals(new Point(1.001, 1)));
            Assert.True(new Point(1, 1).Equals(new Point(1.001, 1), 0.01));
            // Normalising adds or removes whole turns: 2π comes within tolerance of 0, and −3π/2
            // becomes π/2.
            Assert.True(Geometry.IsEqual(Geometry.NormalizeAngleRadians(Geometry.TwoPI), 0));
            Assert.Equal(Math.PI / 2, Geometry.NormalizeAngleRadians(-3 * Math.PI / 2), 9);
        }

        [Fact]
        public void PointsAreEqualTreatsTwoInvalidPointsAsEqual()
        {
            // A null and a point with a NaN coordinate count as equal because both are invalid.
            // Null against a valid point is unequal, whichever side it is on.
            Assert.True(Point.PointsAreEqual(null, new Point(double.NaN, 1)));
            Assert.False(Point.PointsAreEqual(null, new Point(1, 1)));
            Assert.False(Point.PointsAreEqual(new Point(1, 1), null));
            Assert.True(Point.PointsAreEqual(new Point(1, 1), new Point(1, 1)));
        }

        [Fact]
        public void AverageOfPoints()
        {
            // (0+2+4)/3 = 2 and (0+4+2)/3 = 2, which gives (2,2). An empty list has no average and
            // throws.
            var average = Point.Average(new List<Point> { new(0, 0), new(2, 4), new(4, 2) });
            Assert.True(average.Equals(new Point(2, 2)));
            Assert.ThrowsAny<InvalidOperationException>(() => Point.Average(new List<Point>()));
        }
    }
}
