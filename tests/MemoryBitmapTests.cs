/*
 * Checks how driver image memory becomes a Bitmap. Open initialises a camera, sets a colour mode,
 * allocates memory and gets its pointer, asserting success at each step. The tests then write
 * bytes straight into that memory and read them back through the bitmap. ToBitmap must show writes
 * made after the call, so its bitmap reads the driver memory itself. CopyToBitmap must keep its
 * pixels after the memory is cleared. The tests also cover the pixel format per colour mode, a
 * grey palette for MONO8, rows placed by pitch, and null or zero outputs on failure.
 */
namespace uEye.Tests
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using uEye.Defines;
    using Xunit;

    public class MemoryBitmapTests
    {
        private static Memory Open(ColorMode colorMode, Int32 s32Width, Int32 s32Height, Int32 s32Bits, out Int32 s32MemId, out IntPtr ipMem)
        {
            Camera camera = new Camera();
            Assert.Equal(Status.SUCCESS, camera.Init());
            Assert.Equal(Status.SUCCESS, new uEye.PixelFormat(camera).Set(colorMode));
            Assert.Equal(Status.SUCCESS, camera.Memory.Allocate(s32Width, s32Height, s32Bits, out s32MemId));
            Assert.Equal(Status.SUCCESS, camera.Memory.ToIntPtr(s32MemId, out ipMem));
            return camera.Memory;
        }

        [Fact]
        public void ToBitmapShowsTheMemory()
        {
            Memory memory = Open(ColorMode.BGRA8_PACKED, 4, 3, 32, out Int32 s32MemId, out IntPtr ipMem);

            Assert.Equal(Status.SUCCESS, memory.ToBitmap(s32MemId, out Bitmap bitmap));
            // Runs after ToBitmap on purpose. Row 0 is 4 × 4 = 16 bytes, so offset 20 is pixel
            // (1,1). The Int32 is stored little-endian as 30 20 10 FF, which is blue, green, red,
            // alpha, and gives the colour asserted below.
            Marshal.WriteInt32(ipMem, 16 + 4, unchecked((Int32)0xFF102030));

            Assert.Equal(System.Drawing.Imaging.PixelFormat.Format32bppArgb, bitmap.PixelFormat);
            Assert.Equal(new Size(4, 3), bitmap.Size);
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), bitmap.GetPixel(1, 1));
        }

        [Fact]
        public void CopyToBitmapKeepsItsPixelsWhenTheMemoryChanges()
        {
            Memory memory = Open(ColorMode.BGR8_PACKED, 4, 3, 24, out Int32 s32MemId, out IntPtr ipMem);
            // Row 0 is 4 × 3 = 12 bytes, so offset 12 is pixel (0,1). The bytes are blue 0x30,
            // green 0x20, red 0x10.
            Marshal.Copy(new byte[] { 0x30, 0x20, 0x10 }, 0, ipMem + 12, 3);

            Assert.Equal(Status.SUCCESS, memory.CopyToBitmap(s32MemId, out Bitmap bitmap));
            // Zeroes all 3 × 12 bytes after the copy. The asserts then show that the bitmap kept
            // its own pixels.
            Marshal.Copy(new byte[36], 0, ipMem, 36);

            Assert.Equal(System.Drawing.Imaging.PixelFormat.Format24bppRgb, bitmap.PixelFormat);
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), bitmap.GetPixel(0, 1));
            Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void MonoMemoryGetsAGreyPalette()
        {
            Memory memory = Open(ColorMode.MONO8, 4, 2, 8, out Int32 s32MemId, out IntPtr ipMem);
            // Row 0 is 4 bytes, so offset 5 is pixel (1,1). Through the grey palette, 200 reads as
            // (200,200,200).
            Marshal.WriteByte(ipMem, 4 + 1, 200);

            Assert.Equal(Status.SUCCESS, memory.CopyToBitmap(s32MemId, out Bitmap bitmap));

            Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, bitmap.PixelFormat);
            // Palette entry i is the grey (i,i,i), so entry 128 is mid-grey.
            Assert.Equal(Color.FromArgb(128, 128, 128), bitmap.Palette.Entries[128]);
            Assert.Equal(Color.FromArgb(200, 200, 200), bitmap.GetPixel(1, 1));
        }

        [Fact]
        public void PackedSourceBitIsIgnoredAndRowsFollowThePitch()
        {
            // 5 pixels of 3 bytes make 15, padded by the driver to a pitch of 16.
            Memory memory = Open(ColorMode.RGB8_PACKED | ColorMode.PREFER_PACKED_SOURCE_FORMAT, 5, 2, 24, out Int32 s32MemId, out IntPtr ipMem);
            Assert.Equal(Status.SUCCESS, memory.Inquire(s32MemId, out _, out _, out _, out Int32 s32Pitch));
            Assert.Equal(16, s32Pitch);
            // Row 1 starts at offset 16, the pitch, not at 15. Reading rows by width × 3 would put
            // the first byte of pixel (0,1) one byte early.
            Marshal.Copy(new byte[] { 0x30, 0x20, 0x10 }, 0, ipMem + s32Pitch, 3);

            Assert.Equal(Status.SUCCESS, memory.ToBitmap(s32MemId, out Bitmap bitmap));

            Assert.Equal(System.Drawing.Imaging.PixelFormat.Format24bppRgb, bitmap.PixelFormat);
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), bitmap.GetPixel(0, 1));
        }

        [Fact]
        public void FailuresLeaveTheBitmapNull()
        {
            // Open asserts that Set accepts 99, which matches no named mode. ToBitmap still
            // refuses the memory.
            Memory memory = Open((ColorMode)99, 4, 2, 8, out Int32 s32MemId, out _);

            Assert.Equal(Status.NO_SUCCESS, memory.ToBitmap(s32MemId, out Bitmap bitmap));
            Assert.Null(bitmap);
            // No memory was allocated under this ID, so the driver answers NO_IMAGE_MEM and the
            // out bitmap is set to null.
            Assert.Equal(Status.NO_IMAGE_MEM, memory.CopyToBitmap(s32MemId + 1, out bitmap));
            Assert.Null(bitmap);
            Assert.Equal(Status.NO_IMAGE_MEM, memory.Inquire(s32MemId + 1, out Int32 s32Width, out _, out _, out _));
            Assert.Equal(0, s32Width);
        }
    }
}
