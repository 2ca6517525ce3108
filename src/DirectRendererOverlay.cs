/*
 * Wraps the native direct-renderer overlay call for one camera. Each primitive method picks a
 * command code and forwards it with m_CameraHandle through ApiWrapper.Func. A method either passes
 * no buffer or pins a small managed buffer, and it casts the native integer result to
 * Defines.Status. The size and key-color getters copy buffer contents into their out parameters
 * only on SUCCESS. The Size, Point, Color and Boolean overloads just unpack to the primitive
 * versions. Drawing follows a fixed order: GetGraphics obtains the overlay DC and wraps it, the
 * caller draws, then SetGraphics disposes the Graphics and releases the DC.
 */
namespace uEye
{
    using System;
    using uEye.Defines;
    using uEye.Types;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;

    public partial class DirectRendererOverlay : IBaseSubCamera
    {
        public DirectRendererOverlay(Camera camParent) : base(camParent) { }

        internal DirectRendererOverlay() { }

        #region ### API-Wrapper-Class ###
        /// <summary>
        /// Holds the command codes and the native entry point, so the public methods depend only on
        /// Func and the Command values.
        /// </summary>
        private class ApiWrapper
        {
            #region ### Types ###
            public class Types
            {
                #region ### Enums ###
                /// <summary>
                /// The native side identifies commands by these integers, counting up from 1. For
                /// example, DR_GET_OVERLAY_DC is 1, DR_SET_HWND is 10 and DR_GET_OVERLAY_SIZE is
                /// 26. Inserting or reordering a member would shift every later value.
                /// </summary>
                public enum Command
                {
                    DR_GET_OVERLAY_DC = 1,
                    DR_GET_MAX_OVERLAY_SIZE,
                    DR_GET_OVERLAY_KEY_COLOR,
                    DR_RELEASE_OVERLAY_DC,
                    DR_SHOW_OVERLAY,
                    DR_HIDE_OVERLAY,
                    DR_SET_OVERLAY_SIZE,
                    DR_SET_OVERLAY_POSITION,
                    DR_SET_OVERLAY_KEY_COLOR,
                    DR_SET_HWND,
                    DR_ENABLE_SCALING,
                    DR_DISABLE_SCALING,
                    DR_CLEAR_OVERLAY,
                    DR_ENABLE_SEMI_TRANSPARENT_OVERLAY,
                    DR_DISABLE_SEMI_TRANSPARENT_OVERLAY,
                    DR_CHECK_COMPATIBILITY,
                    DR_SET_VSYNC_OFF,
                    DR_SET_VSYNC_AUTO,
                    DR_SET_USER_SYNC,
                    DR_GET_USER_SYNC_POSITION_RANGE,
                    DR_LOAD_OVERLAY_FROM_FILE,
                    DR_STEAL_NEXT_FRAME,
                    DR_SET_STEAL_FORMAT,
                    DR_GET_STEAL_FORMAT,
                    DR_ENABLE_IMAGE_SCALING,
                    DR_GET_OVERLAY_SIZE,
                    DR_CHECK_COLOR_MODE_SUPPORT,
                    DR_GET_OVERLAY_DATA,
                    DR_UPDATE_OVERLAY_DATA,
                    DR_GET_SUPPORTED
                }
                #endregion ### Enums ###
            }
            #endregion ### Types ###

            #region ### API-Functions ###
            #region ##### 64 bit #####
            /// <summary>
            /// Both imports bind the same entry point and differ only in library name. P/Invoke
            /// resolves a library on its first call, so a process only loads the one that Func
            /// selects.
            /// </summary>
            [DllImport("ueye_api_64", EntryPoint = "is_DirectRenderer", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Func_64(Int32 s32CamHandle, UInt32 u32Command, void* pParam, UInt32 u32SizeOfParam);
            #endregion 64 bit
            #region ##### 32 bit #####
            [DllImport("ueye_api", EntryPoint = "is_DirectRenderer", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Func_32(Int32 s32CamHandle, UInt32 u32Command, void* pParam, UInt32 u32SizeOfParam);
            #endregion
            #region ##### Wrapper-Function #####
            unsafe public static int Func(Int32 s32CamHandle, UInt32 u32Command, void* pParam, UInt32 u32SizeOfParam)
            {
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, which picks the
                // library that matches the process bitness.
                if (IntPtr.Size == 8)
                {
                    return Func_64(s32CamHandle, u32Command, pParam, u32SizeOfParam);
                }
                else
                {
                    return Func_32(s32CamHandle, u32Command, pParam, u32SizeOfParam);
                }
            }
            #endregion
            #endregion ### API-Functions ###
        }

        #endregion ### API-Wrapper-Class ###

        #region ### Methods ###
        #region ##### Control #####
        /// <summary>
        /// Hands the drawing surface obtained through GetDC back to the native side. SetGraphics
        /// calls this after disposing the Graphics it wrapped.
        /// </summary>
        unsafe public Defines.Status ReleaseDC()
        {
            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_RELEASE_OVERLAY_DC;

            // A null pointer with size 0 means this command takes no parameter buffer.
            return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, null, 0));
        }

        unsafe public Defines.Status Clear()
        {
            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_CLEAR_OVERLAY;

            return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, null, 0));
        }

        /// <summary>
        /// Passes the file name as a null-terminated UTF-8 string.
        /// </summary>
        unsafe public Defines.Status LoadImage(String strFilename)
        {
            Int32 retVal;
            // Appending "\0" before encoding puts a terminating zero byte after the UTF-8 text.
            // For example, "a.png" becomes 6 bytes. The array is never empty, so indexing [0]
            // below cannot throw. A null strFilename concatenates to "\0" and is passed as an
            // empty name.
            byte[] utf8Filename = new UTF8Encoding().GetBytes(strFilename + "\0");

            // Pinning keeps the GC from moving the array while native code reads it. The pointer
            // is valid only inside this block.
            fixed (byte* pFileName = &utf8Filename[0])
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_LOAD_OVERLAY_FROM_FILE;

                retVal = ApiWrapper.Func(m_CameraHandle, command, pFileName, 0);
            }

            return ((Defines.Status)retVal);
        }

        unsafe public Defines.Status EnableSemiTransparent()
        {
            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_ENABLE_SEMI_TRANSPARENT_OVERLAY;

            return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, null, 0));
        }

        unsafe public Defines.Status DisableSemiTransparent()
        {
            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_DISABLE_SEMI_TRANSPARENT_OVERLAY;

            return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, null, 0));
        }

        /// <summary>
        /// Only dispatches to EnableSemiTransparent or DisableSemiTransparent and returns that
        /// call's status unchanged.
        /// </summary>
        public Defines.Status SetSemiTransparent(Boolean bEnable)
        {
            if (bEnable)
            {
                return (EnableSemiTransparent());
            }
            else
            {
                return (DisableSemiTransparent());
            }
        }

        unsafe public Defines.Status Show()
        {
            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_SHOW_OVERLAY;

            return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, null, 0));
        }

        unsafe public Defines.Status Hide()
        {
            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_HIDE_OVERLAY;

            return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, null, 0));
        }

        /// <summary>
        /// Only dispatches to Show or Hide and returns that call's status unchanged.
        /// </summary>
        public Defines.Status SetVisible(Boolean bVisible)
        {
            if (bVisible)
            {
                return (Show());
            }
            else
            {
                return (Hide());
            }
        }

        unsafe public Defines.Status GetSize(out UInt32 u32Width, out UInt32 u32Height)
        {
            Int32 retVal;
            // The native side fills width into [0] and height into [1]. The buffer is 8 bytes.
            UInt32[] aData = new UInt32[2];

            // C# requires the out parameters to be assigned on every path, so they stay 0 when the
            // call fails.
            u32Width = u32Height = 0;

            fixed (UInt32* pData = aData)
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_GET_OVERLAY_SIZE;
                UInt32 dataLength = sizeof(UInt32) * 2;

                retVal = ApiWrapper.Func(m_CameraHandle, command, pData, dataLength);
                // The raw integer result is compared before the cast, so the buffer is read only
                // after a successful call.
                if (retVal == (Int32)Defines.Status.SUCCESS)
                {
                    u32Width = aData[0];
                    u32Height = aData[1];
                }
            }

            return ((Defines.Status)retVal);
        }

        public Defines.Status GetSize(out Size<UInt32> size)
        {
            // On failure the caller receives this default-constructed size.
            size = new Size<UInt32>();

            Defines.Status retVal = GetSize(out UInt32 width, out UInt32 height);
            if (retVal == Defines.Status.SUCCESS)
            {
                size.Width = width;
                size.Height = height;
            }

            return (retVal);
        }

        unsafe public Defines.Status GetKeyColor(out Int32 s32Red, out Int32 s32Green, out Int32 s32Blue)
        {
            Int32 retVal;
            // The buffer holds red, green and blue in that order, the same layout SetKeyColor
            // sends.
            Int32[] aData = new Int32[3];

            s32Red = s32Green = s32Blue = 0;

            fixed (Int32* pData = aData)
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_GET_OVERLAY_KEY_COLOR;
                // sizeof(UInt32) equals sizeof(Int32), which is 4, so this is 12 bytes for the
                // three Int32 entries.
                UInt32 dataLength = sizeof(UInt32) * 3;

                retVal = ApiWrapper.Func(m_CameraHandle, command, pData, dataLength);
                if (retVal == (Int32)Defines.Status.SUCCESS)
                {
                    s32Red = aData[0];
                    s32Green = aData[1];
                    s32Blue = aData[2];
                }
            }

            return ((Defines.Status)retVal);
        }

        public Defines.Status GetKeyColor(out Color color)
        {
            color = new Color();

            Defines.Status retVal = GetKeyColor(out Int32 nRed, out Int32 nGreen, out Int32 nBlue);
            if (retVal == Defines.Status.SUCCESS)
            {
                // FromArgb with three components gives alpha 255. It throws ArgumentException if
                // any component lies outside 0 to 255.
                color = Color.FromArgb(nRed, nGreen, nBlue);
            }

            return (retVal);
        }

        unsafe public Defines.Status GetMaxSize(out UInt32 u32MaxWidth, out UInt32 u32MaxHeight)
        {
            Int32 retVal;
            UInt32[] aData = new UInt32[2];

            u32MaxWidth = u32MaxHeight = 0;

            fixed (UInt32* pData = aData)
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_GET_MAX_OVERLAY_SIZE;
                // Computed from the array length: 4 × 2 = 8 bytes, the same as the literal used in
                // GetSize.
                UInt32 dataLength = Convert.ToUInt32(sizeof(UInt32) * aData.Length);

                retVal = ApiWrapper.Func(m_CameraHandle, command, pData, dataLength);
                if (retVal == (Int32)Defines.Status.SUCCESS)
                {
                    u32MaxWidth = aData[0];
                    u32MaxHeight = aData[1];
                }
            }

            return ((Defines.Status)retVal);
        }

        public Defines.Status GetMaxSize(out Size<UInt32> size)
        {
            size = new Size<UInt32>();

            Defines.Status retVal = GetMaxSize(out UInt32 u32MaxWidth, out UInt32 u32MaxHeight);
            if (retVal == Defines.Status.SUCCESS)
            {
                size.Width = u32MaxWidth;
                size.Height = u32MaxHeight;
            }

            return (retVal);
        }

        unsafe public Defines.Status GetDC(out Int32 hDC)
        {
            Int32 retVal;
            // The native side writes the handle into this pointer-sized local. dataLength is 8 or
            // 4 bytes, so it matches the pointer width.
            IntPtr ipDC = IntPtr.Zero;

            UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_GET_OVERLAY_DC;
            UInt32 dataLength = (UInt32)IntPtr.Size;

            // ipDC is a stack local, so its address needs no fixed block.
            retVal = ApiWrapper.Func(m_CameraHandle, command, &ipDC, dataLength);

            // The unchecked cast keeps the low 32 bits of the handle without raising
            // OverflowException in a checked context. hDC is assigned whatever the status is, so
            // callers must check the status before using it.
            hDC = unchecked((Int32)ipDC.ToInt64());

            return ((Defines.Status)retVal);
        }

        unsafe public Defines.Status SetSize(UInt32 u32Width, UInt32 u32Height)
        {
            // Width goes first and height second, matching the layout GetSize reads.
            UInt32[] aData = new UInt32[2] { u32Width, u32Height };

            fixed (UInt32* pData = aData)
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_SET_OVERLAY_SIZE;
                UInt32 dataLength = sizeof(UInt32) * 2;

                return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, pData, dataLength));
            }
        }

        unsafe public Defines.Status SetPosition(UInt32 u32X, UInt32 u32Y)
        {
            // X goes first and Y second. The 8-byte length covers both UInt32 values.
            UInt32[] aData = new UInt32[2] { u32X, u32Y };

            fixed (UInt32* pData = aData)
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_SET_OVERLAY_POSITION;
                UInt32 dataLength = sizeof(UInt32) * 2;

                return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, pData, dataLength));
            }
        }

        unsafe public Defines.Status SetKeyColor(Int32 s32Red, Int32 s32Green, Int32 s32Blue)
        {
            // Red, green and blue go in the same order that GetKeyColor reads back.
            Int32[] aData = new Int32[3] { s32Red, s32Green, s32Blue };

            fixed (Int32* pData = aData)
            {
                UInt32 command = (UInt32)ApiWrapper.Types.Command.DR_SET_OVERLAY_KEY_COLOR;
                UInt32 dataLength = sizeof(Int32) * 3;

                return ((Defines.Status)ApiWrapper.Func(m_CameraHandle, command, pData, dataLength));
            }
        }

        public Defines.Status SetSize(Size<UInt32> size)
        {
            return (SetSize(size.Width, size.Height));
        }

        public Defines.Status SetPosition(Point<UInt32> position)
        {
            return (SetPosition(position.X, position.Y));
        }

        public Defines.Status SetKeyColor(Color color)
        {
            // Color.R, G and B are bytes, so each value passed lies in 0 to 255. The alpha channel
            // is not sent.
            return (SetKeyColor(color.R, color.G, color.B));
        }

        /// <summary>
        /// A successful call leaves the overlay DC held. The returned Graphics must be handed to
        /// SetGraphics so the DC is released. On failure graphics is null.
        /// </summary>
        public Defines.Status GetGraphics(out Graphics graphics)
        {
            Defines.Status retVal = GetDC(out Int32 hDC);

            graphics = null;

            if (retVal == Defines.Status.SUCCESS)
            {
                // Graphics.FromHdc wraps the existing device context rather than creating one. new
                // IntPtr(Int32) sign-extends the value in a 64-bit process.
                graphics = Graphics.FromHdc(new IntPtr(hDC));
            }

            return retVal;
        }

        /// <summary>
        /// Disposes the Graphics before releasing the DC it was built on. The status of ReleaseDC
        /// is not checked, and SUCCESS is always returned.
        /// </summary>
        public Defines.Status SetGraphics(ref Graphics graphics)
        {
            // The Graphics is disposed before ReleaseDC so that nothing still draws to the DC once
            // it is handed back. A null graphics throws NullReferenceException here, before any
            // release happens.
            graphics.Dispose();

            ReleaseDC();

            return Defines.Status.SUCCESS;
        }
        #endregion ##### Control #####
        #endregion ### Methods ###
    }
}
