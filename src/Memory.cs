/*
 * Wraps image memory held by the driver. Allocate returns an ID for a new buffer, ToIntPtr turns
 * that ID into a pointer the caller can write through, and Inquire reports the buffer's width,
 * height, bit depth and pitch. Each method sends the parent camera's current handle, sends the
 * call to the 64-bit or 32-bit library by pointer size, and casts the native return code straight
 * to Status. A caller that writes pixels should start each row at pointer + y × pitch, because the
 * pitch can be larger than width × bytes per pixel.
 */
namespace uEye
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Image memory that the driver allocates and owns; the driver also chooses its line pitch.
    /// </summary>
    public class Memory : IBaseSubCamera
    {
        internal readonly Object m_LockObject = new Object();

        /// <summary>
        /// Internal, so code outside the assembly gets a Memory only through Camera.Memory.
        /// </summary>
        internal Memory(Camera camParent) : base(camParent) { }

        #region ### API-Wrapper-Class ###
        private class ApiWrapper
        {
            #region ### API-Functions ###
            #region ##### 64 bit #####
            [DllImport("ueye_api_64", EntryPoint = "is_AllocateMemory", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Allocate_64(Int32 s32CamHandle, Int32 s32Width, Int32 s32Height, Int32 s32Bits, Int32* ps32MemId);

            [DllImport("ueye_api_64", EntryPoint = "is_GetMemoryPointer", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int ToIntPtr_64(Int32 s32CamHandle, Int32 s32MemId, void** ppMem);

            [DllImport("ueye_api_64", EntryPoint = "is_InquireMemory", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Inquire_64(Int32 s32CamHandle, Int32 s32MemId, Int32* pData);
            #endregion 64 bit
            #region ##### 32 bit #####
            [DllImport("ueye_api", EntryPoint = "is_AllocateMemory", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Allocate_32(Int32 s32CamHandle, Int32 s32Width, Int32 s32Height, Int32 s32Bits, Int32* ps32MemId);

            [DllImport("ueye_api", EntryPoint = "is_GetMemoryPointer", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int ToIntPtr_32(Int32 s32CamHandle, Int32 s32MemId, void** ppMem);

            [DllImport("ueye_api", EntryPoint = "is_InquireMemory", CallingConvention = CallingConvention.Cdecl)]
            unsafe public static extern int Inquire_32(Int32 s32CamHandle, Int32 s32MemId, Int32* pData);
            #endregion
            #region ##### Wrapper-Function #####
            unsafe public static int Allocate(Int32 s32CamHandle, Int32 s32Width, Int32 s32Height, Int32 s32Bits, Int32* ps32MemId)
            {
                // An 8-byte IntPtr means a 64-bit process, which can load only ueye_api_64; the
                // same test appears in each wrapper method.
                if (IntPtr.Size == 8)
                {
                    return Allocate_64(s32CamHandle, s32Width, s32Height, s32Bits, ps32MemId);
                }
                else
                {
                    return Allocate_32(s32CamHandle, s32Width, s32Height, s32Bits, ps32MemId);
                }
            }

            unsafe public static int ToIntPtr(Int32 s32CamHandle, Int32 s32MemId, void** ppMem)
            {
                if (IntPtr.Size == 8)
                {
                    return ToIntPtr_64(s32CamHandle, s32MemId, ppMem);
                }
                else
                {
                    return ToIntPtr_32(s32CamHandle, s32MemId, ppMem);
                }
            }

            /// <summary>
            /// pData takes four values: width, height, bits per pixel and pitch.
            /// </summary>
            unsafe public static int Inquire(Int32 s32CamHandle, Int32 s32MemId, Int32* pData)
            {
                if (IntPtr.Size == 8)
                {
                    return Inquire_64(s32CamHandle, s32MemId, pData);
                }
                else
                {
                    return Inquire_32(s32CamHandle, s32MemId, pData);
                }
            }
            #endregion
            #endregion ### API-Functions ###
        }

        #endregion ### API-Wrapper-Class ###

        #region ### Methods ###
        /// <summary>
        /// Asks the driver for zeroed image memory; s32MemId stays 0 unless the call succeeds.
        /// </summary>
        unsafe public Defines.Status Allocate(Int32 s32Width, Int32 s32Height, Int32 s32Bits, out Int32 s32MemId)
        {
            // Starts at 0 so that the out value is 0 if the driver does not write an ID.
            Int32 s32Id = 0;

            Int32 retVal = ApiWrapper.Allocate(m_CameraHandle, s32Width, s32Height, s32Bits, &s32Id);
            // Copied out whatever the status, so callers must check the returned Status before
            // they use the ID.
            s32MemId = s32Id;

            return ((Defines.Status)retVal);
        }

        unsafe public Defines.Status ToIntPtr(Int32 s32MemId, out IntPtr ipMem)
        {
            // Starts as null, so ipMem comes back as IntPtr.Zero if the driver writes no pointer.
            void* pMem = null;

            Int32 retVal = ApiWrapper.ToIntPtr(m_CameraHandle, s32MemId, &pMem);
            // The pointer refers to memory the driver owns. Writing more than height × pitch bytes
            // past it goes outside the buffer.
            ipMem = new IntPtr(pMem);

            return ((Defines.Status)retVal);
        }

        /// <summary>
        /// The pitch is the length of one line in bytes, padding included. The outputs stay 0
        /// unless the call succeeds.
        /// </summary>
        unsafe public Defines.Status Inquire(Int32 s32MemId, out Int32 s32Width, out Int32 s32Height, out Int32 s32Bits, out Int32 s32Pitch)
        {
            // Holds exactly the four ints the native call fills. The block lives only for this
            // call, so each value is copied into an out parameter before returning.
            Int32* pData = stackalloc Int32[4];

            Int32 retVal = ApiWrapper.Inquire(m_CameraHandle, s32MemId, pData);
            // The read order must match the order the driver writes. For 5 pixels of 24 bits, the
            // tests expect a pitch of 16 where 5 × 3 gives only 15.
            s32Width = pData[0];
            s32Height = pData[1];
            s32Bits = pData[2];
            s32Pitch = pData[3];

            return ((Defines.Status)retVal);
        }
        #endregion ### Methods ###
    }
}
