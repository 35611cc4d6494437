/*
 * Checks that a PenId built from a number, printed and parsed back, keeps that number and compares
 * equal.
 */
using Evmetix.Live.Common;
using Xunit;

namespace Evmetix.Tests
{
    public class PenIdTests
    {
        [Fact]
        public void SerialRoundTripsThroughNumber()
        {
            var id = new PenId(123456789UL);
            var again = new PenId(id.ToString());
            Assert.Equal(id.ToNumber(), again.ToNumber());
            Assert.Equal(id, again);
        }
    }
}
