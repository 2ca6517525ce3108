namespace uEye
{
    using System;
    using uEye.Defines;
    using System.Drawing.Imaging;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The extensions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Gets image from specified memory id and converts it to a Bitmap.
        /// </summary>
        /// <param name="memory">Memory object to access memory functions.</param>
        /// <param name="s32MemId">System memory id assigned by is_GetImageMem().</param>
        /// <param name="bitmap">On return: specified image as Bitmap.</param>
        /// <returns>
        /// Status.SUCCESS if successful, otherwise specific error message.<br/>
        /// <br/>
        /// Errors:<br/>
        /// - The memory object was not initialized via the Camera object.<br/>
        /// - Status.INVALID_CAMERA_OBJECT<br/>
        /// <br/>
        /// - The internal memory areas could not be determined.<br/>
        /// - Status.NO_IMAGE_MEM<br/>
        /// <br/>
        /// - Image memory is not locked for write access.<br/>
        /// - Status.IMAGE_NOT_PRESENT<br/>
        /// - Status.INVALID_IMAGE_SIZE<br/>
        /// <br/>
        /// - The camera used does not have a valid pixel format.<br/>
        /// - The camera is a monochrome model. Call Frames.IgnoreMonoChrome().<br/>
        /// - Status.UNSUPPORTED_PIXEL_FORMAT<br/>
        /// - Status.UNSUPPORTED_COLOR_MODE<br/>
        /// - Status.UNSUPPORTED_COMBINATION_COLOR_MODE_BITS_PER_PIXEL<br/>
        ///  <br/>
        /// - No camera present.<br/>
        /// - Status.NO_SUCCESS<br/>
        /// </returns>
        /// <remarks>
        /// Only formats supported by GDI+ are converted. 8 bit formats get a grey scale palette attached.
        /// </remarks>
        public static Defines.Status ToBitmap(this Memory memory, Int32 s32MemId, out Bitmap bitmap)
        {
            // Defaults keep every local assigned before the lock, since each early return leaves
            // some of them unset.
            IntPtr ipSource = IntPtr.Zero;
            Defines.ColorMode colorMode = new Defines.ColorMode();
            Int32 s32Width = 0, s32Height = 0, s32Bits = 0;
            Int32 pitch = 0;
            Defines.Status retVal = Defines.Status.SUCCESS;
            System.Drawing.Imaging.PixelFormat bitmapFormat = System.Drawing.Imaging.PixelFormat.Undefined;

            // Holding the memory object's lock keeps the pointer, the colour mode and the
            // dimensions read together for one consistent state.
            lock (memory.m_LockObject)
            {
                // Output
                bitmap = null;

                // Without a parent camera there is no colour mode to read, so NO_SUCCESS is
                // returned and bitmap stays null.
                if (memory.m_CamParent != null)
                {

                    // Get memory pointer
                    retVal = memory.ToIntPtr(s32MemId, out ipSource);
                    // Returning inside the lock still releases it, and bitmap is already null for
                    // the caller.
                    if (retVal != Defines.Status.SUCCESS) { return (retVal); }

                    // Get color mode
                    PixelFormat pixelFormat = new PixelFormat(memory.m_CamParent);
                    // The packed-source flag is cleared on the next step, so the switch compares
                    // against the plain colour mode values.
                    pixelFormat.Get(out colorMode);

                    // Remove packed source format flag
                    colorMode &= ~Defines.ColorMode.PREFER_PACKED_SOURCE_FORMAT;

                    // Get Memory Dimensions
                    retVal = memory.Inquire(s32MemId, out s32Width, out s32Height, out s32Bits, out pitch);
                    // Pitch is the real row length in bytes, including padding, and is passed
                    // straight to the Bitmap constructor.
                    if (retVal != Defines.Status.SUCCESS) { return (retVal); }

                    // Convert to bitmap
                    switch (colorMode)
                    {
                        // The colour modes are mapped onto GDI+ formats of the same bits per
                        // pixel. RGB-ordered modes share a format with their BGR counterparts, so
                        // their channel order is not converted.
                        case Defines.ColorMode.BGRA8_PACKED:
                        case Defines.ColorMode.RGBA8_PACKED:
                            bitmapFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                            break;

                        case Defines.ColorMode.BGR8_PACKED:
                        case Defines.ColorMode.RGB8_PACKED:
                            bitmapFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                            break;

                        case Defines.ColorMode.BGR565_PACKED:
                            bitmapFormat = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
                            break;

                        case Defines.ColorMode.BGR5_PACKED:
                            bitmapFormat = System.Drawing.Imaging.PixelFormat.Format16bppRgb555;
                            break;

                        case Defines.ColorMode.MONO8:
                        case Defines.ColorMode.SENSOR_RAW8:
                            bitmapFormat = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
                            break;

                        // Any mode without a GDI+ equivalent yields NO_SUCCESS with bitmap left
                        // null.
                        default:
                            return (Defines.Status.NO_SUCCESS);
                    }

                    // Create Bitmap
                    bitmap = new Bitmap(s32Width, s32Height, pitch, bitmapFormat, ipSource);

                    // Assign color palette
                    if ((colorMode == Defines.ColorMode.MONO8) ||
                        (colorMode == Defines.ColorMode.SENSOR_RAW8))
                    {
                        // Palette returns a copy, so the edited copy has to be assigned back on
                        // the assignment that closes this block. Entry i becomes grey level i, for
                        // example 128 becomes (128,128,128).
                        ColorPalette greyScalePalette = bitmap.Palette;
                        for (Int32 intensity = 0; intensity <= 255; ++intensity)
                        {
                            greyScalePalette.Entries[intensity] = Color.FromArgb(intensity, intensity, intensity);
                        }

                        bitmap.Palette = greyScalePalette;
                    }
                }
                else
                {
                    retVal = Defines.Status.NO_SUCCESS;
                }
            }

            return (retVal);
        }

        /// <summary>
        /// Gets image from specified memory id and converts it to a copy of a metadata buffer bitmap image.
        /// </summary>
        /// <param name="memory">Memory object to access memory functions.</param>
        /// <param name="s32MemId">System memory id assigned by is_GetImageMem().</param>
        /// <param name="BitmapFormat">On return: specified image as Bitmap.</param>
        /// <returns>
        /// Status.SUCCESS if successful, otherwise specific error message.<br/>
        /// <br/>
        /// Errors:<br/>
        /// - The memory object was not initialized via the Camera object.<br/>
        /// - Status.INVALID_CAMERA_OBJECT<br/>
        /// <br/>
        /// - The internal memory areas could not be determined.<br/>
        /// - Status.NO_IMAGE_MEM<br/>
        /// <br/>
        /// - Image memory is not locked for write access.<br/>
        /// - Status.IMAGE_NOT_PRESENT<br/>
        /// - Status.INVALID_IMAGE_SIZE<br/>
        /// <br/>
        /// - The camera used does not have a valid pixel format.<br/>
        /// - The camera is a monochrome model. Call Frames.IgnoreMonoChrome().<br/>
        /// - Status.UNSUPPORTED_PIXEL_FORMAT<br/>
        /// - Status.UNSUPPORTED_COLOR_MODE<br/>
        /// - Status.UNSUPPORTED_COMBINATION_COLOR_MODE_BITS_PER_PIXEL<br/>
        ///  <br/>
        /// - No camera present.<br/>
        /// - Status.NO_SUCCESS<br/>
        /// </returns>
        /// <remarks>
        /// If the CopyToBitmap method is called, the image from memory will not be sent to the graphics adapter.You need to call the Display.Image() method.
        /// </remarks>
        /// <example>
        /// <code>
        ///        // Allocate, lock and create 1 Bitmap from memory
        ///        Bitmap btmFormat;
        ///
        ///        Int32 s32MemoryId, s32MemCnt, s32MemWidth, s32MemHeight, s32MemBits;
        ///
        ///        m_Camera.Memory.GetList(out s32MemCnt, out s32MemoryId);
        ///
        ///        m_Camera.Memory.Inquire(s32MemoryId, out s32MemWidth, out s32MemHeight, out s32MemBits, out _);
        ///
        ///        m_Camera.Memory.CopyToBitmap(s32MemoryId, out btmFormat);
        ///
        ///        // Unlock and free memory
        ///        m_Camera.Memory.Unlock(s32MemoryId);
        ///
        ///        m_Camera.Memory.Free(s32MemoryId);
        ///
        /// </code>
        /// </example>
        public static Defines.Status CopyToBitmap(this Memory memory, Int32 s32MemId, out Bitmap BitmapFormat)
        {
            // Get Bitmap
            Defines.Status retVal = memory.ToBitmap(s32MemId, out Bitmap bitmap);
            // On failure the output is set to null and the status from ToBitmap is passed through
            // unchanged.
            if (retVal == Defines.Status.SUCCESS)
            {
                // Create copy of bitmap
                BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                BitmapFormat = new Bitmap(bitmap.Width, bitmap.Height, bitmap.PixelFormat);
                BitmapData copyData = BitmapFormat.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                // The rows are copied while the source is locked, so the copy owns its pixels.
                byte[] row = new byte[Math.Min(bmpData.Stride, copyData.Stride)];
                for (Int32 y = 0; y < bitmap.Height; ++y)
                {
                    Marshal.Copy(bmpData.Scan0 + y * bmpData.Stride, row, 0, row.Length);
                    Marshal.Copy(row, 0, copyData.Scan0 + y * copyData.Stride, row.Length);
                }
                BitmapFormat.UnlockBits(copyData);

                // Take over the palette of the source bitmap
                if (BitmapFormat.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                {
                    // A new 8-bit indexed bitmap has no grey palette of its own, so the one set by
                    // ToBitmap is copied across.
                    BitmapFormat.Palette = bitmap.Palette;
                }

                // Free resources for bitmap
                bitmap.UnlockBits(bmpData);
                // Disposing the wrapper bitmap does not free the camera buffer it pointed to.
                bitmap.Dispose();
            }
            else
            {
                BitmapFormat = null;
            }

            return (retVal);
        }
    }
}
