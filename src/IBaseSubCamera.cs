namespace uEye
{
    using System;

    /// <summary>
    /// Base of the classes that act on a camera. m_CameraHandle is read from the parent camera at
    /// each call, so an object made before Camera.Init works once the camera is open.
    /// </summary>
    public abstract class IBaseSubCamera
    {
        internal Camera m_CamParent;

        internal IBaseSubCamera(Camera camParent)
        {
            m_CamParent = camParent;
        }

        internal IBaseSubCamera() { }

        internal Int32 m_CameraHandle
        {
            get { return ((m_CamParent != null) ? m_CamParent.m_CameraHandle : 0); }
        }
    }
}
