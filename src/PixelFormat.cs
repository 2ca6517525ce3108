/*
 * Sets and reads the camera's colour mode through is_SetColorMode and is_GetColorMode, passing the
 * parent camera's handle on each call. Set passes the mode as its integer value, so flags combined
 * with a mode go through unchanged. Get hands back a mode only when the native call succeeds. Both
 * use the same 64-bit or 32-bit wrapper as the other camera classes.
 */
namespace uEye
{
    using System;
    using System.Runtime.InteropServices;

    public class PixelFormat : IBaseSubCamera
    {
        /// <summary>
        /// Public, unlike Memory's constructor, so callers create a PixelFormat for a camera
        /// themselves, as the example and the tests do.
        /// </summary>
        public PixelFormat(Camera camParent) : base(camParent) { }

        #region ### API-Wrapper-Class ###
        private class ApiWrapper
        {
            #region ### API-Functions ###
            #region ##### 64 bit #####
            [DllImport("ueye_api_64", EntryPoint = "is_SetColorMode", CallingConvention = CallingConvention.Cdecl)]
            public static extern int Set_64(Int32 s32CamHandle, Int32 s32Mode);

            [DllImport("ueye_api_64", EntryPoint = "is_GetColorMode", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Get_64(Int32 s32CamHandle, Int32* ps32Mode);
            #endregion 64 bit
            #region ##### 32 bit #####
            [DllImport("ueye_api", EntryPoint = "is_SetColorMode", CallingConvention = CallingConvention.Cdecl)]
            public static extern int Set_32(Int32 s32CamHandle, Int32 s32Mode);

            [DllImport("ueye_api", EntryPoint = "is_GetColorMode", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Get_32(Int32 s32CamHandle, Int32* ps32Mode);
            #endregion
            #region ##### Wrapper-Function #####
            public static int Set(Int32 s32CamHandle, Int32 s32Mode)
            {
                if (IntPtr.Size == 8)
                {
                    return Set_64(s32CamHandle, s32Mode);
                }
                else
                {
                    return Set_32(s32CamHandle, s32Mode);
                }
            }

            unsafe public static int Get(Int32 s32CamHandle, Int32* ps32Mode)
            {
                if (IntPtr.Size == 8)
                {
                    return Get_64(s32CamHandle, ps32Mode);
                }
                else
                {
                    return Get_32(s32CamHandle, ps32Mode);
                }
            }
            #endregion
            #endregion ### API-Functions ###
        }

        #endregion ### API-Wrapper-Class ###

        #region ### Methods ###
        public Defines.Status Set(Defines.ColorMode colorMode)
        {
            // Combined values go through as one integer. For example, RGB8_PACKED (6) |
            // PREFER_PACKED_SOURCE_FORMAT (0x4000) is sent as 0x4006. The return code is cast
            // without checking, so a code outside Status still comes back as a Status.
            return ((Defines.Status)ApiWrapper.Set(m_CameraHandle, (Int32)colorMode));
        }

        /// <summary>
        /// The colour mode stays 0 unless the native call succeeds.
        /// </summary>
        unsafe public Defines.Status Get(out Defines.ColorMode colorMode)
        {
            // Starts at 0 so the native call has a defined value to overwrite.
            Int32 s32Mode = 0;

            Int32 retVal = ApiWrapper.Get(m_CameraHandle, &s32Mode);
            // Checking retVal keeps a value the driver may have partly written from reaching the
            // caller. 0 is not a named ColorMode member, so a failed read cannot be taken for a
            // real mode.
            colorMode = (retVal == (Int32)Defines.Status.SUCCESS) ? (Defines.ColorMode)s32Mode : 0;

            return ((Defines.Status)retVal);
        }
        #endregion ### Methods ###
    }
}
