namespace Example
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using uEye;
    using uEye.Defines;

    /// <summary>
    /// Opens the camera, writes a test pattern into its image memory, copies that memory to a
    /// bitmap and saves it as a PNG at the path given on the command line, then draws on the
    /// overlay, shows it and prints what it reads back.
    /// </summary>
    public static class Program
    {
        public static Int32 Main(String[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example <file.png>");
                return 1;
            }

            Camera camera = new Camera();
            Console.WriteLine("Camera.Init: " + camera.Init());
            Console.WriteLine("PixelFormat.Set: " + new uEye.PixelFormat(camera).Set(ColorMode.BGRA8_PACKED));

            Console.WriteLine("Memory.Allocate: " + camera.Memory.Allocate(256, 128, 32, out Int32 s32MemId));
            Console.WriteLine("Memory.ToIntPtr: " + camera.Memory.ToIntPtr(s32MemId, out IntPtr ipMem));
            Console.WriteLine("Memory.Inquire: " + camera.Memory.Inquire(s32MemId, out Int32 s32Width, out Int32 s32Height, out _, out Int32 s32Pitch));

            // Blue rises from left to right, green from top to bottom.
            byte[] line = new byte[s32Pitch];
            for (Int32 y = 0; y < s32Height; ++y)
            {
                for (Int32 x = 0; x < s32Width; ++x)
                {
                    line[x * 4] = (byte)(x * 255 / (s32Width - 1));
                    line[x * 4 + 1] = (byte)(y * 255 / (s32Height - 1));
                    line[x * 4 + 2] = 64;
                    line[x * 4 + 3] = 255;
                }
                Marshal.Copy(line, 0, ipMem + y * s32Pitch, s32Pitch);
            }

            Status status = camera.Memory.CopyToBitmap(s32MemId, out Bitmap bitmap);
            Console.WriteLine("Memory.CopyToBitmap: " + status);
            if (status != Status.SUCCESS)
            {
                return 1;
            }

            bitmap.Save(args[0], System.Drawing.Imaging.ImageFormat.Png);
            Console.WriteLine("Saved " + args[0]);

            // Draws a frame on the overlay and shows it over the live image.
            DirectRendererOverlay overlay = new DirectRendererOverlay(camera);
            Console.WriteLine("Overlay.SetSize: " + overlay.SetSize(640, 480));
            Console.WriteLine("Overlay.SetKeyColor: " + overlay.SetKeyColor(Color.Magenta));
            Console.WriteLine("Overlay.Clear: " + overlay.Clear());
            status = overlay.GetGraphics(out Graphics graphics);
            Console.WriteLine("Overlay.GetGraphics: " + status);
            if (status == Status.SUCCESS)
            {
                graphics.DrawRectangle(Pens.Yellow, 20, 20, 600, 440);
                Console.WriteLine("Overlay.SetGraphics: " + overlay.SetGraphics(ref graphics));
            }
            Console.WriteLine("Overlay.Show: " + overlay.Show());

            status = overlay.GetSize(out UInt32 u32Width, out UInt32 u32Height);
            Console.WriteLine("Overlay.GetSize: " + status + ", " + u32Width + " x " + u32Height);
            status = overlay.GetKeyColor(out Color keyColor);
            Console.WriteLine("Overlay.GetKeyColor: " + status + ", " + keyColor);
            status = overlay.GetMaxSize(out UInt32 u32MaxWidth, out UInt32 u32MaxHeight);
            Console.WriteLine("Overlay.GetMaxSize: " + status + ", " + u32MaxWidth + " x " + u32MaxHeight);
            return 0;
        }
    }
}
