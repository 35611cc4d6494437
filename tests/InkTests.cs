/*
 * Round-trips a single stroke through Stf2Writer and Stf2Reader and checks that page address,
 * forces, Y to one decimal place and the time gaps between samples come back. Also checks that
 * InsideRectInkFilter accepts a stroke only when every sample lies within the rectangle.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Evmetix.Live.Common;
using Evmetix.Live.Ink;
using Evmetix.Live.Ink.DocumentModel;
using Xunit;

namespace Evmetix.Tests
{
    public class InkTests
    {
        [Fact]
        public void StrokesSurviveWritingAndReadingStf()
        {
            var ink = new InkData { PenId = new PenId(21474836490UL) };
            var stroke = new Stroke(ink) { PageAddress = new PageAddress("1.2.3.4") };
            stroke.Samples.Add(new Coordinate(10.5, 20.25, 64, 1000));
            stroke.Samples.Add(new Coordinate(11.0, 21.0, 80, 1013));
            // The assertions compare each sample's time with the first one, giving gaps of 13 and
            // 40013, so they hold whatever absolute base time the reader gives back.
            stroke.Samples.Add(new Coordinate(11.5, 21.5, 80, 41013));
            ink.InkItems.Add(stroke);

            var stf = new MemoryStream();
            Stf2Writer.Write(ink, stf);
            InkData read = Stf2Reader.Open(stf);

            Stroke readStroke = read.InkItems.OfType<Stroke>().Single();
            Assert.Equal(stroke.PageAddress.Value, readStroke.PageAddress.Value);
            Assert.Equal(stroke.Samples.Cast<Coordinate>().Select(c => c.Force), readStroke.Samples.Cast<Coordinate>().Select(c => c.Force));
            // Y is compared only to one decimal place, so a reader returning 20.2 or 20.3 would
            // still pass.
            Assert.Equal(20.25, ((Coordinate)readStroke.Samples[0]).Y, 1);
            Assert.Equal(1013UL - 1000UL, ((Coordinate)readStroke.Samples[1]).Time - ((Coordinate)readStroke.Samples[0]).Time);
            Assert.Equal(41013UL - 1000UL, ((Coordinate)readStroke.Samples[2]).Time - ((Coordinate)readStroke.Samples[0]).Time);
        }

        [Fact]
        public void InsideRectFilterKeepsOnlyStrokesWhollyInside()
        {
            var stroke = new Stroke(new InkData());
            stroke.Samples.Add(new Coordinate((ushort)100, (ushort)100, 64, 1000));
            stroke.Samples.Add(new Coordinate((ushort)200, (ushort)200, 64, 1010));

            // Both samples, at 100 and 200, lie inside a rectangle spanning 50 to 250, but 200
            // lies outside one spanning 50 to 150, so the first filter accepts and the second
            // refuses.
            Assert.True(new InsideRectInkFilter(new Rectangle(50, 50, 200, 200)).AcceptStroke(stroke));
            Assert.False(new InsideRectInkFilter(new Rectangle(50, 50, 100, 100)).AcceptStroke(stroke));
        }
    }
}
