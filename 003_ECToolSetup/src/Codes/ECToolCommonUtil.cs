namespace ECToolSetup.Codes
{
    /// <summary>
    /// セットアップ共通のユーティリティ（ECToolUSBConnection / USBCommonFunctionsArgs が using static で参照する）
    /// </summary>
    public static class ECToolCommonUtil
    {
    }
}
