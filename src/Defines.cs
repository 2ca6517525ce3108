namespace uEye.Defines
{
    using System;

    public enum Status : Int32
    {
        NO_SUCCESS = -1,
        SUCCESS = 0,
        NO_IMAGE_MEM = 1
    }

    /// <summary>
    /// PREFER_PACKED_SOURCE_FORMAT is a separate bit that can be added to any other mode.
    /// </summary>
    public enum ColorMode : Int32
    {
        SENSOR_RAW8 = 1,
        MONO8,
        BGR5_PACKED,
        BGR565_PACKED,
        BGR8_PACKED,
        RGB8_PACKED,
        BGRA8_PACKED,
        RGBA8_PACKED,
        PREFER_PACKED_SOURCE_FORMAT = 0x4000
    }
}
