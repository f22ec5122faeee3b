/*
 * Groups uint constants for operating-mode values, so callers compare against names instead of the
 * raw numbers 0, 2 and 3.
 */
namespace ECToolManager.Codes
{
    /// <summary>
    /// アプリの運転モード（ECToolDevice.m_uAppOperationMode、t_ectool_mng の OPERATING_STATE）。1 はリテラルで使われる
    /// </summary>
    internal static class ECToolManager
    {
        public const uint c_uOperatinModeValueAuto = 0;
        public const uint c_uOperatinModeValueSequenceJob = 2;
        public const uint c_uOperatinModeValueSemiAuto = 3;
    }
}
