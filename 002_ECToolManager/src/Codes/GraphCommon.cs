/*
 * Shared chart and tool-state definitions live here. GraphElements carries the scale of one chart
 * axis, and the chart managers multiply its fields together to place lines in pixels. The enums
 * name the tool warning bits, the operating states, the column positions of tightening and transit
 * data, and the transition-data status codes. A chart-type selector sits in the Pages namespace.
 */
namespace ECToolManager.Codes
{
    using ECToolLibrary;

    // グラフ軸の要素
    public struct GraphElements
    {
        /// <summary>
        /// Axis title text; the chart managers set it after the scale is computed.
        /// </summary>
        public string graphName;
        /// <summary>
        /// Largest data value on the axis, the input from which the rest of the scale is derived.
        /// </summary>
        public double maxValue;
        /// <summary>
        /// Number of divisions; chart code uses it directly as a loop count for grid lines and tick
        /// marks.
        /// </summary>
        public double separator;
        /// <summary>
        /// Data units per division; multiplied by spacePixel it gives the pixel gap between grid
        /// lines.
        /// </summary>
        public double spaceSize;
        /// <summary>
        /// Pixels per data unit; a data value times this field is its pixel coordinate on the axis.
        /// </summary>
        public double spacePixel;
    }

    /// <summary>
    /// Each non-zero member is a distinct power of two from 0x01 to 0x8000, so several warnings can
    /// be held together in one 16-bit mask and tested with bitwise AND; 0 means none are set.
    /// </summary>
    public enum WarningStateEnum
    {
        // 各種エラーコード
        正常 = 0x00, // 正常

        バッテリ容量警告 = 0x01, // バッテリ容量警告 ＳＲＵ

        メンテナンス警告 = 0x02, // メンテナンス警告

        モータ温度検出異常検知 = 0x04, // モータ温度検出異常検知 ＳＲＵ

        メンテナンスSTOP = 0x08, // メンテナンスSTOP

        TighteningDataLock駆動禁止 = 0x10, // TighteningDataLock駆動禁止

        モータ高温検知 = 0x20, // モータ高温検知 ＳＲＵ

        コントローラ高温検知 = 0x40, // コントローラ高温検知 ＳＲＵ

        過負荷電流保護 = 0x80, // 過負荷電流保護 ＳＲＵ

        バッテリ低電圧CAS検知 = 0x100, // バッテリ低電圧CAS検知 ＳＲＵ

        バッテリ低電圧BAS検知 = 0x200, // バッテリ低電圧BAS検知 ＳＲＵ

        バッテリ異常検知 = 0x400, // バッテリ異常検知 ＳＲＵ

        正逆異常停止 = 0x800, // 正逆異常停止

        モータロック停止 = 0x1000, // モータロック停止

        ホールセンサ異常 = 0x2000, // ホールセンサ異常

        トルクセンサ異常 = 0x4000, // トルクセンサ異常

        再起動防止検出 = 0x8000, // 再起動防止検出
    }

    /// <summary>
    /// Members take implicit values 0 to 9 in the order listed, so reordering changes the number
    /// each state maps to.
    /// </summary>
    public enum OperatingStateEnum
    {
        待機中,
        Job実行許可待ち,
        TriggerSWON待ち,
        Job実行中,
        Step待機中,
        結果Upload中,
        リスタートディレイ満了待ち,
        動作抑止中_エラー,
        動作抑止中_EmergencyStop,
        JobShift実行中
    }

    /// <summary>
    /// Implicit values run from 0 (DATA_ID) to 30 (TRANSITDATA_STATUS), so inserting or moving a
    /// member shifts every later value.
    /// </summary>
    public enum TighteningDataEnum
    {
        DATA_ID,
        TIGHTENING_ID,
        DEVICE_ID,
        DEVICE_DESCRIPTION1,
        DEVICE_DESCRIPTION2,
        PROCESS_ID,
        VEHICLE_ID_NUMBER,
        SEQUENCE_ID,
        SEQUENCE_DESCRIPTION,
        JOB_ID,
        JOB_DESCRIPTION,
        PROGRESS_COUNTER_NOW,
        PROGRESS_COUNTER_TOTAL,
        TIME_STAMP,
        FINAL_STATUS_RESULT,
        FINAL_STATUS_TORQUE,
        FINAL_STATUS_ANGLE,
        FINAL_STATUS_ALLTIME,
        FINAL_STATUS_ERROR_TORQUE,
        FINAL_STATUS_ERROR_ANGLE,
        FINAL_STATUS_ERROR_ALLTIME,
        STEPCMN_INTEGRATION_TM_UPPER_ERR,
        STEPCMN_INTEGRATION_TM_LOWER_ERR,
        STEPCMN_INTEGRATION_AGL_UPPER_ERR,
        STEPCMN_INTEGRATION_AGL_LOWER_ERR,
        STEPCMN_INTEGRATION_AGL_TRQ_THRESHOLD,
        STEPCMN_INTEGRATION_AGL_UPPER,
        STEPCMN_INTEGRATION_AGL_LOWER,
        STEPCMN_INTEGRATION_TM_UPPER,
        STEPCMN_INTEGRATION_TM_LOWER,
        TRANSITDATA_STATUS,
    }

    /// <summary>
    /// Same rule here: values run from 0 (TRANSIT_STEP_CTRL) to 26 (TRANSIT_WAIT_TIME) in
    /// declaration order.
    /// </summary>
    public enum TransitDataEnum
    {
        TRANSIT_STEP_CTRL,
        TRANSIT_SOFT_START,
        TRANSIT_SOFT_START_TIME,
        TRANSIT_MOTOR_DIRECTION,
        TRANSIT_SPEED,
        TRANSIT_SLOWDOWN_CTRL,
        TRANSIT_SLOWDOWN_START_TRQ,
        TRANSIT_COMPLETION_CONDITION,
        TRANSIT_TORQUE_THRESHOLD,
        TRANSIT_ANGLE_THRESHOLD,
        TRANSIT_TIME_THRESHOLD,
        TRANSIT_TORQUE_UPPER_ERR,
        TRANSIT_TORQUE_LOWER_ERR,
        TRANSIT_TORQUE_UPPER_ERR_VAL,
        TRANSIT_TORQUE_LOWER_ERR_VAL,
        TRANSIT_ANGLE_UPPER_ERR,
        TRANSIT_ANGLE_LOWER_ERR,
        TRANSIT_ANGLE_UPPER_ERR_VAL,
        TRANSIT_ANGLE_LOWER_ERR_VAL,
        TRANSIT_TIME_UPPER_ERR,
        TRANSIT_TIME_LOWER_ERR,
        TRANSIT_TIME_UPPER_ERR_VAL,
        TRANSIT_TIME_LOWER_ERR_VAL,
        TRANSIT_STEP_SWITCHING,
        TRANSIT_STEP_WAIT,
        TRANSIT_WAIT_CONDITION,
        TRANSIT_WAIT_TIME,
    }

    /// <summary>
    /// t_tightening_data の TRANSITDATA_STATUS（0 は未読込）
    /// </summary>
    public enum TransitionDataConstant
    {
        /// <summary>
        /// Values start at 1 because 0 is left to mean not read yet.
        /// </summary>
        End = 1,
        Read_Transition_Skip = 2,
        Read_Transition_Error = 3
    }

    public enum TransitionDataState
    {
        Read,
        End,
        Delete,
        None
    }

    /// <summary>
    /// TORQUE, ANGLE and SPEED are distinct bits, so they can be combined as a mask.
    /// </summary>
    public enum TransitionDataType
    {
        TORQUE = 1,
        ANGLE = 2,
        SPEED = 4,
        /// <summary>
        /// REVOLUTION is an alias with the same value 4 as SPEED, so the two compare equal and
        /// converting 4 back to a name can give either.
        /// </summary>
        REVOLUTION = SPEED,
    }

    /// <summary>
    /// Implicit values 0 and 1.
    /// </summary>
    public enum ZALVEVELCommandType
    {
        Sensor_Transition_Data_UploadRequest,
        Next_Job_Execution_Response,
    }
}

namespace ECToolManager.Pages
{
    /// <summary>
    /// ｗｘ　Graphセレクタのタイプ分け
    /// </summary>
    public enum ECToolStatusChartType
    {
        /// <summary>
        /// None is 0, the default value of an uninitialised field of this type.
        /// </summary>
        None,
        Sequence,
        Job
    }
}
