/*
 * Xunit tests for ParameterFactory parameters and their value domains, and for Unit parsing and
 * conversion. Each parameter test builds its own parameter or domain, changes one property, and
 * asserts the resulting values, flags or exceptions. Both classes belong to the "Parameters and
 * units" collection, so xUnit runs them one after another rather than in parallel. This matters
 * because UnitsTests changes the static UnitFactory.Modes and restores it afterwards.
 */
using System;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Platform
{
    /// <summary>Parameters: value domains, limits, access, undefined values.</summary>
    [Collection("Parameters and units")]
    public class ParametersTests
    {
        [Fact]
        public void IntervalLimitsRejectValuesOutsideTheDomain()
        {
            // The flags after each bound mark it as included or excluded. The asserts below show
            // 0.0 is accepted and 10.0 is refused, so the domain here is [0, 10).
            IParameter gain = ParameterFactory.Create<double>("Gain", 5.0,
                new ParameterIntervalValidation<double>(0.0, true, 10.0, false));

            Assert.True(gain.Validate(0.0));
            Assert.False(gain.Validate(10.0));
            Assert.False(gain.Validate(-0.1));
            // A refused assignment throws and keeps the old value, which the next line checks with
            // 5.0 still in place.
            Assert.Throws<ArgumentOutOfRangeException>(() => gain.Value = 12.0);
            Assert.Equal(5.0, gain.Value);
        }

        [Fact]
        public void ScheduledChangesAreStillDeliveredAfterAHandlerFailed()
        {
            IParameter level = ParameterFactory.Create<double>("Level", 1.0);
            // With this scheduler the AfterChange handler runs inside the setter, so the handler's
            // exception reaches the assignment on the next lines.
            level.EventScheduler = PRIROLOR.Platform.Data.ExecuteImmediatelyScheduler.TheScheduler;
            int calls = 0;
            level.AfterChange += delegate (object sender, ParameterEventArgs e)
            {
                // Only Value changes are counted, and only the first delivery throws; the second
                // one must run normally for calls to reach 2.
                if (e.Part == ParameterChange.Value && ++calls == 1)
                    throw new InvalidOperationException("first delivery fails");
            };

            Assert.ThrowsAny<Exception>(() => level.Value = 2.0);
            // The second change runs on a task with a 5 s wait, so a setter that blocks behind the
            // failed delivery fails the test instead of hanging the test run.
            var next = System.Threading.Tasks.Task.Run(() => level.Value = 3.0);
            Assert.True(next.Wait(5000), "the next change waits forever for the failed delivery");
            Assert.Equal(2, calls);
        }

        [Fact]
        public void DefaultValueIsMovedIntoTheDomain()
        {
            // No default is passed, and the domain is [5, 9] with both bounds included. The test
            // expects the default to be 5, the lower bound.
            IParameter count = ParameterFactory.Create<int>("Count", new ParameterIntervalValidation<int>(5, true, 9, true));

            Assert.Equal(5, count.DefaultValue);
        }

        [Fact]
        public void ReadOnlyParameterRefusesANewValue()
        {
            IParameter level = ParameterFactory.Create<double>("Level", 1.0);
            // Read access makes the setter throw InvalidOperationException, and the stored value
            // stays 1.0.
            level.Access = ParameterAccess.Read;

            Assert.Throws<InvalidOperationException>(() => level.Value = 2.0);
            Assert.Equal(1.0, level.Value);
        }

        [Fact]
        public void UndefinedParameterShowsItsUndefinedValueUntilAValueIsSet()
        {
            IParameter level = ParameterFactory.Create<double>("Level", 1.0,
                new ParameterIntervalValidation<double>(0.0, true, 10.0, true));
            // -99.0 lies outside the [0, 10] domain, yet it is what Value returns while Undefined
            // is set.
            level.UndefinedValue = -99.0;
            level.Undefined = true;

            Assert.Equal(-99.0, level.Value);
            // Assigning a value clears Undefined, and Value then returns the assigned number.
            level.Value = 3.0;
            Assert.False(level.Undefined);
            Assert.Equal(3.0, level.Value);
        }

        [Fact]
        public void SteppedListAdjustsToANeighbourStep()
        {
            // Up takes the step at or below the value, Down the step at or above it (as the explicit list does).
            var domain = new ValueDomain(ParameterDataType.Double);
            // The steps are 0, 2.5, 5, 7.5 and 10. For 3.0, Nearest picks 2.5 (0.5 away rather
            // than 2.0). None returns null because 3.0 is not itself a step.
            var steps = new ValueDomainSteppedList(domain, "Stepped", ParameterSteppedList.Linear, 0.0, 10.0, 2.5);

            Assert.Equal(2.5, steps.Find(3.0, ParameterAdjust.Up));
            Assert.Equal(5.0, steps.Find(3.0, ParameterAdjust.Down));
            Assert.Equal(2.5, steps.Find(3.0, ParameterAdjust.Nearest));
            Assert.Null(steps.Find(3.0, ParameterAdjust.None));
        }

        [Fact]
        public void MarkerHistoryWithAnUndefinedEntryCanBeCopied()
        {
            IParameterTimeHistory markers = ParameterFactory.CreateScalarTimeHistoryParameter("Markers", ParameterDataType.Marker, 4);
            var second = new DateTimeZone(new DateTime(2020, 1, 1, 0, 0, 2, DateTimeKind.Utc));
            // This entry at 2 s carries marker data with both start and end at 2 s.
            markers.Create(second, new ParameterMarkerData(second, second), false, null);
            // This entry at 1 s gets no value, so it is undefined. It is created after the 2 s
            // entry, yet it is expected at index 0 once copied.
            markers.Create(new DateTimeZone(new DateTime(2020, 1, 1, 0, 0, 1, DateTimeKind.Utc)), false, null);

            // The clone must copy the undefined entry as well as the defined one: both entries
            // survive, and the undefined one is still flagged.
            IParameterTimeHistory copy = (IParameterTimeHistory)((ICloneable)markers).Clone();

            Assert.Equal(2, copy.NumberEntries);
            Assert.True(copy.Values(0).Undefined);
        }

        [Fact]
        public void MarkerHistoryTakesAnUndefinedEntry()
        {
            IParameterTimeHistory markers = ParameterFactory.CreateScalarTimeHistoryParameter("Markers", ParameterDataType.Marker, 4);
            // Add with no value stores an undefined entry instead of refusing it.
            markers.Add(new DateTimeZone(new DateTime(2020, 1, 1, 0, 0, 1, DateTimeKind.Utc)), false, null);

            Assert.Equal(1, markers.NumberEntries);
            Assert.True(markers.Values(0).Undefined);
        }

        [Fact]
        public void IntervalSizeFollowsABoundThatIsClearedAgain()
        {
            // Both bounds are included, so the integers 1 to 5 give a Size of 5.
            var interval = new ValueDomainInterval(new ValueDomain(ParameterDataType.Int32), "Range", 1, true, 5, true);
            Assert.Equal(5, interval.Size);

            // Clearing Max leaves the interval open at the top. Size then reports -1 instead of
            // the stale 5.
            interval.Max = null;

            Assert.Equal(-1, interval.Size);
        }

        [Fact]
        public void AVetoedLongerListLeavesTheOldListInPlace()
        {
            IParameter mode = ParameterFactory.Create<int>("Mode", 1, new ParameterExplicitListValidation<int>(1, 2));
            var list = (IValueDomainExplicitList)mode.ValueDomain.Elements[0];
            // The handler vetoes only changes of the value domain, so the list assignment below is
            // refused without an exception.
            mode.BeforeChange += (sender, e) => e.Fail = e.Part == ParameterChange.ValueDomain;

            list.ListValues = new object[] { 1, 2, 3 };

            Assert.Equal(2, list.List.Count);
        }

        [Fact]
        public void AListWithAValueOfTheWrongTypeLeavesTheOldListInPlace()
        {
            IParameter mode = ParameterFactory.Create<int>("Mode", 1, new ParameterExplicitListValidation<int>(1, 2));
            var list = (IValueDomainExplicitList)mode.ValueDomain.Elements[0];

            // The string "x" does not match the Int32 list, so the assignment throws. The asserts
            // below check that neither the list nor its Max of 2 was partly updated.
            Assert.Throws<ArgumentOutOfRangeException>(() => list.ListValues = new object[] { 1, "x", 3 });

            Assert.Equal(2, list.List.Count);
            Assert.Equal(2, list.Max);
        }

        [Fact]
        public void MovingAMarkerWithAnOpenEndKeepsTheEndOpen()
        {
            IParameterTimeHistory markers = ParameterFactory.CreateScalarTimeHistoryParameter("Markers", ParameterDataType.Marker, 4);
            var first = new DateTimeZone(new DateTime(2020, 1, 1, 0, 0, 1, DateTimeKind.Utc));
            // The marker starts at 1 s and has no end time (null).
            markers.Create(first, new ParameterMarkerData(first, null), false, null);

            // The entry is moved from 1 s to 3 s. A null end must stay null and not be shifted by
            // the 2 s move.
            markers.Move(0, new DateTimeZone(new DateTime(2020, 1, 1, 0, 0, 3, DateTimeKind.Utc)));

            Assert.Null(((IParameterMarkerData)markers.Values(0).Value).EndTime);
        }

        [Fact]
        public void IntervalsMeetingOnlyInAPointOneExcludesHaveAnEmptyIntersection()
        {
            var domain = new ValueDomain(ParameterDataType.Int32);
            // Low is [1, 3] with both bounds included.
            var low = new ValueDomainInterval(domain, "Low", 1, true, 3, true);
            // High is (3, 5], which excludes 3. The only shared point is therefore outside High,
            // and the intersection is ValueDomainElementNone.
            var high = new ValueDomainInterval(domain, "High", 3, false, 5, true);

            Assert.IsType<ValueDomainElementNone>(ValueDomainUtil.ValueDomainElementsIntersect(domain, low, high));
        }
    }

    /// <summary>Units: parsing, conversion, levels, factory modes.</summary>
    [Collection("Parameters and units")]
    public class UnitsTests
    {
        [Fact]
        public void LinearUnitsConvertThroughSI()
        {
            // 1.5 km is converted to metres: 1.5 × 1000 = 1500, compared to 6 decimals.
            IUnit metres = new Unit("1.5 km").Convert(new Unit("m"));

            Assert.Equal(1500.0, metres.Number, 6);
            Assert.Equal(2000.0, new Unit("km").ToSI(2.0), 6);
            Assert.False(new Unit("m").IsCompatible(new Unit("s")));
        }

        [Fact]
        public void SoundPressureLevelConvertsWithTwentyLog()
        {
            // The level is converted as 20 µPa × 10^(94/20) = 20e-6 × 50118.7 ≈ 1.0024 Pa,
            // compared to 3 decimals.
            IUnit pascal = new Unit("94 dB re 20 µPa").Convert(new Unit("Pa"));

            Assert.Equal(20e-6 * Math.Pow(10, 94.0 / 20), pascal.Number, 3);
        }

        [Fact]
        public void AnUnknownReferenceUnitIsReportedAsInvalid()
        {
            Assert.Throws<InvalidOperationException>(() => new Unit("dB re 20 xyz"));
        }

        [Fact]
        public void AReferenceUnitWithAMissingPowerIsReportedAsInvalid()
        {
            Assert.Throws<InvalidOperationException>(() => new Unit("dB re^ µPa"));
        }

        [Fact]
        public void FactoryModesRejectUnknownFlagsAndSwitchTheMeaningOfG()
        {
            // Modes is static and shared by every test in the process, so it is saved here and
            // restored in finally.
            UnitModes old = UnitFactory.Modes;
            try
            {
                // A flag value the enum does not define is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => UnitFactory.Modes = (UnitModes)0x1000);

                // Units.g is read after each change, so its physical quantity follows the current
                // mode: mass without GIsAcceleration, acceleration with it.
                UnitFactory.Modes = old & ~UnitModes.GIsAcceleration;
                Assert.Same(PhysicalQuantities.Mass, Units.g.PhysicalQuantity);
                UnitFactory.Modes = old | UnitModes.GIsAcceleration;
                Assert.Same(PhysicalQuantities.Acceleration, Units.g.PhysicalQuantity);
            }
            finally
            {
                UnitFactory.Modes = old;
            }
        }
    }
}
