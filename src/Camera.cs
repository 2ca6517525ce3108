/*
 * Opens a camera through the native is_InitCamera call and keeps the handle it returns, so that
 * Memory and the other objects built on this camera can pass it to later native calls. A nested
 * wrapper sends the call to the 64-bit or the 32-bit library. Until Init succeeds, the handle
 * stays 0.
 */
namespace uEye
{
    using System;
    using System.Runtime.InteropServices;

    public class Camera
    {
        /// <summary>
        /// Read at every call by IBaseSubCamera.m_CameraHandle, so an Init after those objects
        /// exist still reaches them.
        /// </summary>
        internal Int32 m_CameraHandle;

        public Camera()
        {
            // Built here rather than in Init, so camera.Memory exists from construction and picks
            // up the handle only when a method runs.
            Memory = new Memory(this);
        }

        public Memory Memory { get; private set; }

        #region ### API-Wrapper-Class ###
        private class ApiWrapper
        {
            #region ### API-Functions ###
            #region ##### 64 bit #####
            [DllImport("ueye_api_64", EntryPoint = "is_InitCamera", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Func_64(Int32* ps32CamHandle);
            #endregion 64 bit
            #region ##### 32 bit #####
            [DllImport("ueye_api", EntryPoint = "is_InitCamera", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Func_32(Int32* ps32CamHandle);
            #endregion
            #region ##### Wrapper-Function #####
            unsafe public static int Func(Int32* ps32CamHandle)
            {
                // IntPtr.Size is 8 in a 64-bit process, so this picks ueye_api_64; the other
                // library would not load into a process of the wrong width.
                if (IntPtr.Size == 8)
                {
                    return Func_64(ps32CamHandle);
                }
                else
                {
                    return Func_32(ps32CamHandle);
                }
            }
            #endregion
            #endregion ### API-Functions ###
        }

        #endregion ### API-Wrapper-Class ###

        #region ### Methods ###
        /// <summary>
        /// Opens the camera and keeps its handle for every object bound to this camera.
        /// </summary>
        unsafe public Defines.Status Init()
        {
            Int32 s32CamHandle = 0;

            Int32 retVal = ApiWrapper.Func(&s32CamHandle);
            if (retVal == (Int32)Defines.Status.SUCCESS)
            {
                // Only a successful call writes the field, so a failed Init leaves any earlier
                // handle in place.
                m_CameraHandle = s32CamHandle;
            }

            return ((Defines.Status)retVal);
        }
        #endregion ### Methods ###
    }
}
