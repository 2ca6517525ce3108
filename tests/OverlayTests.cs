/*
 * Tests DirectRendererOverlay on an opened camera: showing and hiding, semi-transparency, size,
 * position, key colour, loading an image file, clearing, and drawing through a Graphics or a
 * device context. Where two overloads exist, such as a Size<UInt32> or a width and height, or a
 * Color or separate red, green and blue values, the tests check that both succeed and read back
 * the same values. The refusal tests check three cases. A camera that was never opened gets zero
 * or null outputs. A size over the largest one leaves the old size. A missing file fails to load.
 */
namespace uEye.Tests
{
    using System;
    using System.Drawing;
    using System.IO;
    using uEye.Defines;
    using uEye.Types;
    using Xunit;

    public class OverlayTests
    {
        private static DirectRendererOverlay Open()
        {
            Camera camera = new Camera();
            // Built before Init. This works only because the handle is read from the camera at
            // each call.
            DirectRendererOverlay overlay = new DirectRendererOverlay(camera);
            Assert.Equal(Status.SUCCESS, camera.Init());
            return overlay;
        }

        [Fact]
        public void ShowsAndHides()
        {
            DirectRendererOverlay overlay = Open();

            Assert.Equal(Status.SUCCESS, overlay.Show());
            Assert.Equal(Status.SUCCESS, overlay.Hide());
            Assert.Equal(Status.SUCCESS, overlay.SetVisible(true));
            Assert.Equal(Status.SUCCESS, overlay.SetVisible(false));
        }

        [Fact]
        public void TurnsSemiTransparencyOnAndOff()
        {
            DirectRendererOverlay overlay = Open();

            Assert.Equal(Status.SUCCESS, overlay.EnableSemiTransparent());
            Assert.Equal(Status.SUCCESS, overlay.DisableSemiTransparent());
            Assert.Equal(Status.SUCCESS, overlay.SetSemiTransparent(true));
            Assert.Equal(Status.SUCCESS, overlay.SetSemiTransparent(false));
        }

        [Fact]
        public void SetsAndReadsTheSize()
        {
            DirectRendererOverlay overlay = Open();

            Assert.Equal(Status.SUCCESS, overlay.SetSize(new Size<UInt32> { Width = 640, Height = 480 }));
            Assert.Equal(Status.SUCCESS, overlay.GetSize(out Size<UInt32> size));
            // Tuples compare both values at once, so a swapped width and height would fail the
            // test.
            Assert.Equal((640u, 480u), (size.Width, size.Height));

            Assert.Equal(Status.SUCCESS, overlay.SetSize(320, 240));
            Assert.Equal(Status.SUCCESS, overlay.GetSize(out UInt32 u32Width, out UInt32 u32Height));
            Assert.Equal((320u, 240u), (u32Width, u32Height));
        }

        [Fact]
        public void ReadsTheLargestSize()
        {
            DirectRendererOverlay overlay = Open();

            Assert.Equal(Status.SUCCESS, overlay.GetMaxSize(out Size<UInt32> maxSize));
            Assert.Equal(Status.SUCCESS, overlay.GetMaxSize(out UInt32 u32MaxWidth, out UInt32 u32MaxHeight));
            // The Size<UInt32> overload and the two-value overload must report the same largest
            // size.
            Assert.Equal((u32MaxWidth, u32MaxHeight), (maxSize.Width, maxSize.Height));
            Assert.True(u32MaxWidth > 0 && u32MaxHeight > 0);

            // The overlay starts at the largest size.
            overlay.GetSize(out Size<UInt32> size);
            // Size<T> is a struct, so Equal compares Width and Height field by field.
            Assert.Equal(maxSize, size);
        }

        [Fact]
        public void PlacesTheOverlay()
        {
            DirectRendererOverlay overlay = Open();

            Assert.Equal(Status.SUCCESS, overlay.SetPosition(new Point<UInt32> { X = 10, Y = 20 }));
            // Only the status is checked, since no call here reads the position back.
            Assert.Equal(Status.SUCCESS, overlay.SetPosition(30, 40));
        }

        [Fact]
        public void SetsAndReadsTheKeyColor()
        {
            DirectRendererOverlay overlay = Open();

            Assert.Equal(Status.SUCCESS, overlay.SetKeyColor(Color.FromArgb(10, 20, 30)));
            Assert.Equal(Status.SUCCESS, overlay.GetKeyColor(out Color color));
            Assert.Equal(Color.FromArgb(10, 20, 30), color);

            // The int overload and the Color overload set the same key colour, read back here as
            // separate channels.
            Assert.Equal(Status.SUCCESS, overlay.SetKeyColor(1, 2, 3));
            Assert.Equal(Status.SUCCESS, overlay.GetKeyColor(out Int32 s32Red, out Int32 s32Green, out Int32 s32Blue));
            Assert.Equal((1, 2, 3), (s32Red, s32Green, s32Blue));
        }

        [Fact]
        public void LoadsAnImageFile()
        {
            DirectRendererOverlay overlay = Open();
            // A GUID name keeps the temporary file from clashing with any existing file.
            String strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (Bitmap image = new Bitmap(16, 8))
            {
                image.Save(strFile);
            }

            Assert.Equal(Status.SUCCESS, overlay.LoadImage(strFile));
            File.Delete(strFile);
        }

        [Fact]
        public void Clears()
        {
            Assert.Equal(Status.SUCCESS, Open().Clear());
        }

        [Fact]
        public void DrawsThroughGraphics()
        {
            DirectRendererOverlay overlay = Open();
            // The size set here is what the clip bounds below must match, 200 × 100.
            overlay.SetSize(200, 100);

            Assert.Equal(Status.SUCCESS, overlay.GetGraphics(out Graphics graphics));
            // The Graphics covers exactly the overlay area, starting at the origin.
            Assert.Equal(new RectangleF(0, 0, 200, 100), graphics.VisibleClipBounds);
            graphics.FillRectangle(Brushes.Red, 10, 10, 50, 20);
            // Passed by ref, so the call can change the caller's variable; the test does not use
            // graphics after it.
            Assert.Equal(Status.SUCCESS, overlay.SetGraphics(ref graphics));

            Assert.Equal(Status.SUCCESS, overlay.GetDC(out Int32 hDC));
            // A device context of 0 would mean no drawing surface, so a nonzero handle is required
            // before ReleaseDC.
            Assert.NotEqual(0, hDC);
            Assert.Equal(Status.SUCCESS, overlay.ReleaseDC());
        }

        [Fact]
        public void CameraNeverOpenedIsRefused()
        {
            // Init never runs, so every call sends handle 0.
            DirectRendererOverlay overlay = new DirectRendererOverlay(new Camera());

            Assert.NotEqual(Status.SUCCESS, overlay.Show());
            Assert.NotEqual(Status.SUCCESS, overlay.GetSize(out UInt32 u32Width, out UInt32 u32Height));
            // Out values must be 0 on failure, not left over from the driver.
            Assert.Equal((0u, 0u), (u32Width, u32Height));
            Assert.NotEqual(Status.SUCCESS, overlay.GetKeyColor(out Int32 s32Red, out Int32 s32Green, out Int32 s32Blue));
            Assert.Equal((0, 0, 0), (s32Red, s32Green, s32Blue));
            Assert.NotEqual(Status.SUCCESS, overlay.GetGraphics(out Graphics graphics));
            // A failed GetGraphics must give null, not a Graphics on no surface.
            Assert.Null(graphics);
        }

        [Fact]
        public void SizeOverTheLargestIsRefused()
        {
            DirectRendererOverlay overlay = Open();
            overlay.SetSize(320, 240);
            overlay.GetMaxSize(out UInt32 u32MaxWidth, out UInt32 u32MaxHeight);

            // One pixel wider than the largest size must be refused.
            Assert.NotEqual(Status.SUCCESS, overlay.SetSize(u32MaxWidth + 1, u32MaxHeight));
            overlay.GetSize(out UInt32 u32Width, out UInt32 u32Height);
            // The refused call must leave the earlier 320 × 240 in place.
            Assert.Equal((320u, 240u), (u32Width, u32Height));
        }

        [Fact]
        public void MissingFileIsRefused()
        {
            // A new GUID names a file that does not exist, so LoadImage must fail.
            Assert.NotEqual(Status.SUCCESS, Open().LoadImage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png")));
        }
    }
}
