namespace ECToolSetup.Codes
{
    /// <summary>
    /// プロトコル共通の定数（AppSettingPage が using static で参照する）
    /// </summary>
    public static class Consts_Protocol
    {
    }
}
