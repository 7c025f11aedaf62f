namespace SystemMonitoring.Utils.Native
{
    /// <summary>
    /// The HRESULT values that FilterPort hands back to its callers instead of throwing.
    /// </summary>
    enum HRESULT : uint
    {
        MORE_DATA = 0x800700EA,     // HRESULT_FROM_WIN32( ERROR_MORE_DATA )
        NO_MORE_ITEMS = 0x80070103  // HRESULT_FROM_WIN32( ERROR_NO_MORE_ITEMS )
    }
}
