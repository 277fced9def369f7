/*
 * Tests two floor checks. FloorStrips.Spans splits the floor into strips and adds loads resting on
 * a strip to the floor's own line load over their span. VibrationInfo.Of gives frequency,
 * deflection and a utilisation ratio against VibrationLimits.
 */
using System;
using System.Linq;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using Xunit;

namespace Drawer.Tests.Analysis
{
    public class FloorChecksTests
    {
        [Fact]
        public void LoadsRestingOnAStripAddToTheFloorsOwnLoadOverTheirSpan()
        {
            // Strips 0.5 m wide; the floor carries 2 kN/m per strip, its longest span 5 m.
            var spans = FloorStrips.Spans(5, new[] { 2.0 }, 0.5, new[]
            {
                (0.1, 0.0, 4.0, 2.0, new[] { 10.0 }), (0.4, 0.0, 4.0, 1.0, new[] { 5.0 }), (0.7, 0.0, 4.0, 2.0, new[] { 10.0 }), (0.1, 4.0, 7.0, 5.5, new[] { 3.0 })
            });
            // The first span is the floor's own 5 m span; then one span follows per strip and
            // start–end pair of the resting loads: 0–4 in strip 0, 0–4 in strip 1, and 4–7 in
            // strip 0.
            Assert.Equal(new[] { 5.0, 4, 4, 3 }, spans.Select(s => s.Length));
            // The 0.1 and 0.4 loads fall in strip 0 (0 to 0.5) and share span 0–4, so 2·4 + 10 + 5
            // = 23; the 0.7 load falls in strip 1, giving 8 + 10; span 4–7 gives 2·3 + 3.
            Assert.Equal(new[] { 10.0, 8 + 15, 8 + 10, 6 + 3 }, spans.Select(s => s.Loads.Sum(l => l.V[0])).Select(v => Math.Round(v, 9)));
            Assert.Contains(spans[1].Loads, l => l.X == 1 && l.V[0] == 5);
            // Load positions are measured from the span start: 5.5 − 4 = 1.5.
            Assert.Contains(spans[3].Loads, l => l.X == 1.5 && l.V[0] == 3);
        }

        [Fact]
        public void VibrationFailsBelow8HzOrAboveTheDeflectionLimit()
        {
            // EI 2 MN m²/m along, 0.5 across, 150 kg/m², 5 m broad, 1 m strip.
            var stiff = VibrationInfo.Of(4, 5, 150, 2e6, 0.5e6, 1, new VibrationLimits());
            Assert.Equal(11.336, stiff.Frequency, 3);
            Assert.Equal(64e6 / 96e6, stiff.Deflection, 9);
            // For this stiff floor the ratio equals 8 divided by the frequency.
            Assert.Equal(8 / stiff.Frequency, stiff.Ratio, 9);

            // Lengthening the span from 4 to 6 m drops the frequency below 8 Hz, so the ratio
            // exceeds 1.
            var soft = VibrationInfo.Of(6, 5, 150, 2e6, 0.5e6, 1, new VibrationLimits { Deflection = 3, B = 100 });
            Assert.True(soft.Frequency < 8 && soft.Ratio > 1);
            // Deflection scales with the span cubed: 0.6667 × (6/4)³ = 2.25.
            Assert.Equal(2.25, soft.Deflection, 9);
            // The same stiff floor fails once the deflection limit of 0.5 falls below its 0.667
            // deflection.
            Assert.True(VibrationInfo.Of(4, 5, 150, 2e6, 0.5e6, 1, new VibrationLimits { Deflection = 0.5 }).Ratio > 1);
        }
    }
}
