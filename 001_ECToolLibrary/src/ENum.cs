/*
 * Defines the shared value sets of the library: input and file-read formats, the link type, the
 * end-of-data marker, response kinds, package kinds, dialog kinds, single-bit masks and insert
 * outcomes. Many members are aliases that reuse another member's value, so they compare equal to
 * it. ToString on such a value may return any of the names that share it.
 */
using System;

namespace ECToolLibrary
{
    /// <summary>
    /// Batchãƒ‘ãƒãƒ«ã®å…¥åŠ›ã‚¿ã‚¤ãƒ—
    /// </summary>
    public enum Command_Type
    {
        // 16é€²æ•°
        Hex = 0,
        // 2é€²æ•°
        Binary,
        // 10é€²æ•°
        Decimal,
        /// <summary>
        /// String and ASCII have no initializer, so they follow Decimal (2) and take 3 and 4.
        /// </summary>
        String,
        ASCII,
        // 実行時に追加される可変値パラメータ（m_uValue で送る数値）
        ZALVEVEL_Variable = Decimal,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// Fileã‹ã‚‰èª­ã‚€ã‚¿ã‚¤ãƒ—
    /// </summary>
    public enum Read_Type
    {
        // ãƒ˜ãƒƒã‚¯ã‚¹
        Hex = 0,
        // å°æ•°
        Digit,
        // æ–‡å­—åˆ—
        String,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// é€šä¿¡ã‚¿ã‚¤ãƒ—
    /// </summary>
    public enum ZALVEVELComm_Type
    {
        // ã‚·ãƒªã‚¢ãƒ«
        SERIAL = 0,
        // TCP(100BaseTx)
        TCP = 1,
        // 呼び出し側の別名（USB 仮想 COM はシリアル、LAN は TCP。設定アプリの ZALVEVELComm_NETWORK は USB 接続の機器）
        RS232 = SERIAL, Serial = SERIAL, USB = SERIAL, MLPCOMM_TYPE_USB = SERIAL, MLPCOMM_SERIAL = SERIAL, COMM_USB = SERIAL, ZALVEVELComm_Type_USB = SERIAL,
        /// <summary>
        /// Every alias here resolves to 0 or 1, and ZALVEVELComm_NETWORK counts as SERIAL. A switch
        /// over this type can hold only one case label per value, so two aliases cannot get
        /// separate cases.
        /// </summary>
        ZALVEVELComm_NETWORK = SERIAL, TCPIP = TCP, LAN = TCP,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// ã‚·ãƒ¼ã‚±ãƒ³ã‚¹é–¢æ•° GetBatchMessage ã®é–¢æ•°
    /// </summary>
    public enum END_OF_DATA
    {
        /// <summary>
        /// Only two distinct values exist, 0 and 1. CONTINUED is the same value as DATA_REMAIN.
        /// </summary>
        DATA_REMAIN = 0,
        DATA_END = 1,
        CONTINUED = DATA_REMAIN,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// ãƒ¬ã‚¹ãƒãƒ³ã‚¹(AACKè¿”ã™è¿”ã•ãªã„)
    /// </summary>
    public enum RESPONSE
    {
        // NONE
        NONE = 0,
        // é€ã‚‹
        NEEDRESPONSE,
        // AACK
        ACK,
        // NACK
        NACK,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// ECTOOL_PACKAGE is another name for ECTool (0).
    /// </summary>
    public enum PackageKind
    {
        // ECTool
        ECTool = 0,
        // WLAN
        WLAN = 1,
        ECTOOL_PACKAGE = ECTool,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// Only 0, 1 and 2 are distinct. The aliases below all map to Notify or YesNo, and none maps to
    /// NoButton.
    /// </summary>
    public enum DialogType {
        Notify = 0,
        YesNo,
        NoButton,
        // 呼び出し側の別名：ボタン一つの通知は Notify、二つの確認は YesNo
        OK = Notify, DIALOG_OK = Notify, OneButton = Notify, INFO = Notify, OnlyOk = Notify, CloseOnly = Notify, MessageOK = Notify,
        /// <summary>
        /// Error and CONFIRM resolve to Notify, while DEFAULT and Confirmation further down resolve
        /// to YesNo.
        /// </summary>
        Information = Notify, Normal = Notify, NormalMode = Notify, Error = Notify, ShortMeg = Notify, DialogType_Localizing = Notify, CONFIRM = Notify,
        YESNO = YesNo, Yes_No = YesNo, DialogType_YesNo = YesNo, DIALOG_OKCANCEL = YesNo, OKCancel = YesNo, OK_CANCEL = YesNo, OK_Cancel = YesNo,
        Cancancel = YesNo, DEFAULT = YesNo, Confirmation = YesNo,
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// Flags lets masks be combined, for example BIT_0 | BIT_3 gives 0x09. Only the low eight bits
    /// of the uint have names, so higher bits show up as bare numbers.
    /// </summary>
    [Flags]
    public enum BitFlags : uint
    {
        BIT_0 = 0x00000001,             // 0000 0000 0000 0000 0000 0000 0000 0001
        BIT_1 = 0x00000002,             // 0000 0000 0000 0000 0000 0000 0000 0010
        BIT_2 = 0x00000004,             // 0000 0000 0000 0000 0000 0000 0000 0100
        BIT_3 = 0x00000008,             // 0000 0000 0000 0000 0000 0000 0000 1000
        BIT_4 = 0x00000010,             // 0000 0000 0000 0000 0000 0000 0001 0000
        BIT_5 = 0x00000020,             // 0000 0000 0000 0000 0000 0000 0010 0000
        BIT_6 = 0x00000040,             // 0000 0000 0000 0000 0000 0000 0100 0000
        BIT_7 = 0x00000080,             // 0000 0000 0000 0000 0000 0000 1000 0000
    }
}
namespace ECToolLibrary
{
    /// <summary>
    /// SQLデータベースに新しいデータを挿入した際のステータスを定義するenum型。
    /// </summary>
    public enum InsertState
    {
        // DBに挿入できた
        OK = 0,

        // 重複がある
        Overlap = 1,

        // 未記入項目がある
        Empty = 2,
    }
}
