namespace hm_sec_cen_search_tool
{
    /// <summary>
    /// This enumeration is used to handle the TCP communication and the TFTP sequence.
    /// </summary>
    enum DEVICEMODE
    {
        /// <summary>
        /// APPLICATION is pinned to 0; the rest follow in order.
        /// </summary>
        APPLICATION = 0,
        APPLICATION_UPDATE,
        BOOTLOADER,
        ERASING,
        ERASED
    }
}
