/*
 * Event argument types that hand tool, job, warning, PLC and data-read notifications to event
 * handlers through public fields. Each constructor just copies its arguments, and the state
 * classes also keep an enum view of the raw number. The types share no state and need no call
 * order.
 */
using System;

namespace ECToolManager.Codes
{
    //OPERATINGSTATE 이벤트
    public class OperatingStateEventArgs:EventArgs
    {
        public uint m_uOperationState;
        public OperatingStateEnum m_OperatingState;
        
        public OperatingStateEventArgs(uint IN_uOperationState)
        {
            m_uOperationState = IN_uOperationState;
            // The cast does no range check, so a raw value with no named OperatingStateEnum member
            // is still stored as an unnamed enum value.
            m_OperatingState = (OperatingStateEnum)m_uOperationState;
        }
    }

    //JOBSHIFT 이벤트
    public class JobShiftEventArgs:EventArgs
    {
        public uint m_uNowCount;
        public uint m_uAllCount;

        /// <summary>
        /// The current count comes first and the total second, so (3, 10) sets m_uNowCount to 3 and
        /// m_uAllCount to 10.
        /// </summary>
        public JobShiftEventArgs(uint IN_now, uint IN_all)
        {
            m_uAllCount = IN_all;
            m_uNowCount = IN_now;
        }
    }

    //WARNINGSTATE 이벤트
    public class WarningStateEventArgs:EventArgs
    {
        public uint m_uWarningState;
        public WarningStateEnum m_WarningState;

        public WarningStateEventArgs(uint IN_uWarningState)
        {
            m_uWarningState = IN_uWarningState;
            // As with operating state, any raw value is accepted and cast unchecked into
            // WarningStateEnum.
            m_WarningState = (WarningStateEnum) (m_uWarningState);
        }
    }

    //RESULTDATA 이벤트
    public class ECToolTighteningDataResultEventArgs : EventArgs
    {
        public ECToolTighteningData m_pTighteningData;

        public ECToolTighteningDataResultEventArgs(ECToolTighteningData IN_pTighteingData)
        {
            m_pTighteningData = IN_pTighteingData;
        }
    }

    //JOBDONE 이벤트
    public class JobDoneEventArgs:EventArgs
    {
        public uint m_uTighteningID;

        public JobDoneEventArgs(uint IN_uTighteningID)
        {
            m_uTighteningID = IN_uTighteningID;
        }
    }

    //PLCEXCUTESTATUS 이벤트
    public class PLCExcuteStatusEventArgs : EventArgs
    {
        public bool m_bPLCExcuteStatus;

        public PLCExcuteStatusEventArgs(bool IN_bPLCExcuteStatus)
        {
            m_bPLCExcuteStatus = IN_bPLCExcuteStatus;
        }
    }

    //PROCESSPANELSTATUS 이벤트
    public class ProcessPanelStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Carries no data, so handlers learn only that the event fired.
        /// </summary>
        public ProcessPanelStatusEventArgs()
        {

        }
    }

    //DISCONNECT 이벤트
    public class DisconnectEventArgs : EventArgs
    {
        public DisconnectEventArgs()
        {

        }
    }
    public class TransitionDataReadEventArgs : EventArgs
    {
        public UInt32 m_uDevice_ID;
        public UInt32 m_uTightening_ID;
        public UInt32 m_uData_ID;
        public int m_iState;
        public TransitionDataReadEventArgs(UInt32 Device_ID, UInt32 Tightening_ID, UInt32 Data_ID, TransitionDataState state)
        {
            m_uDevice_ID = Device_ID;
            m_uTightening_ID = Tightening_ID;
            m_uData_ID = Data_ID;
            // The state is kept as its integer value, so handlers must cast it back to
            // TransitionDataState to compare with named states.
            m_iState = (int)state;
        }
    }
}
