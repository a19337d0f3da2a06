/*
 * Builds a 96 by 72 three-channel picture, paints it with the first two racks, and checks that
 * each painting differs from the picture, and the two from each other, by more than a set count of
 * channel bytes.
 */
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using Xunit;

namespace WellaRen.Tests
{
    public class PainterDataTests
    {
        /// <summary>
        /// Counts differing channel bytes over a's size and three channels, so b must be at least
        /// as large as a.
        /// </summary>
        static int Differs(CoreBitmapLayer a, CoreBitmapLayer b)
        {
            int n = 0;
            for (int y = 0; y < a.SizeY; y++) for (int x = 0; x < a.SizeX; x++) for (int l = 0; l < 3; l++)
                if (a.Bitmap[a.GetIndex(x, y, l)] != b.Bitmap[b.GetIndex(x, y, l)]) n++;
            return n;
        }

        // What the program does at start and on a paint: the embedded data into the cache, the
        // sixteen painters into the rack, a picture as the motif, two racks painted.
        [Fact]
        public void TwoPaintersPaintTheSamePictureDifferently()
        {
            var app = new AppVp6Desktop();
            app.InstallSlot();
            app.SetupVpCache("WellaRen.Assets");
            app.LayerMotif.Setup(96, 72, 3, false);
            var picture = app.LayerMotif;
            for (int y = 0; y < 72; y++) for (int x = 0; x < 96; x++)
            {
                // A disk centred at (60, 30) with squared radius under 300; the background ramps
                // stay in byte range, red 220-y falling from 220 to 149 and green 120+x rising to
                // 215.
                bool disk = (x - 60) * (x - 60) + (y - 30) * (y - 30) < 300;
                picture.Bitmap[picture.GetIndex(x, y, 0)] = (byte)(disk ? 40 : 220 - y);
                picture.Bitmap[picture.GetIndex(x, y, 1)] = (byte)(disk ? 60 : 120 + x);
                picture.Bitmap[picture.GetIndex(x, y, 2)] = (byte)(disk ? 210 : 60 + y);
            }
            var paintings = new CoreBitmapLayer[2];
            for (int rack = 0; rack < 2; rack++)
            {
                app.ExeVp(rack, true);
                Assert.True(app.IsFinishPaint);
                paintings[rack] = new CoreBitmapLayer(10);
                paintings[rack].Setup(app.LayerPaint);
                // 96 * 72 is 6912 of the 20736 channel bytes, so more than a third must change.
                Assert.True(Differs(picture, paintings[rack]) > 96 * 72);
            }
            Assert.True(Differs(paintings[0], paintings[1]) > 96 * 72);
        }
    }
}
