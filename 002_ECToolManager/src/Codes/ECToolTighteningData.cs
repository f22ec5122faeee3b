/*
 * Flat record of one tightening result: identifiers, descriptions, timestamp parts, final status
 * values, integrated torque and angle limits with their error flags, and sampling information. It
 * also holds a list of per-step ECToolTransitData settings. getCompletionStsLastStepTarget scans
 * that list and returns the last step whose step-control flag is on, read through
 * getTransitEnableFlg.
 */
using System;
using System.Collections.Generic;

namespace ECToolManager.Codes
{
    public class ECToolTighteningData
    {
        public uint m_uId;
        public uint m_uTighteningID;
        public uint m_uDeviceID;
        public String m_strDeviceDescription1;
        public String m_strDeviceDescription2;
        public String m_strProcessID;
        public String m_strVehicleIDNumber;
        public uint m_uSequenceID;
        public String m_strSequenceDescription;
        public uint m_uJobID;
        public String m_strJobDescription;
        public uint m_uProgressCounterNow;
        public uint m_uProgressCounterTotal;
        public String m_strTimeStamp;
        public uint m_uYear;
        public uint m_uMonth;
        public uint m_uDay;
        public uint m_uHour;
        public uint m_uMinute;
        public uint m_uSecond;
        public uint m_uFinalStatusResult;
        public double m_dFinalStatusTorque;
        public double m_dFinalStatusAngle;
        public double m_dFinalStatusAllTM;
        public double m_dFinalStatusErrTRQ;
        public double m_dFinalStatusErrAGL;
        public double m_dFinalStatusErrAllTM;
        public Boolean m_bStepCmnIntegTMupperErr;
        public Boolean m_bStepCmnIntegTMlowerErr;
        public Boolean m_bStepCmnIntegAGLupperErr;
        public Boolean m_bStepCmnIntegAGLloewrErr;
        public double m_dStepCmnIntegAGLtrqThreshold;
        public double m_dStepCmnIntegAGLupper;
        public double m_dStepCmnIntegAGLlower;
        public double m_dStepCmnIntegTMupper;
        public double m_dStepCmnIntegTMlower;
        public uint m_uTransitDataInfo_SamplingPeriod;
        public uint m_uTransitDataInfo_SamplingCount;
        public uint m_uTransitDataInfo_DataType;
        public int m_iTransitDataStatus;
        /// <summary>
        /// Returns null when the list is empty or no step is enabled. Example: steps with flags
        /// [on, off, on, off] return the third step.
        /// </summary>
        public ECToolTransitData getCompletionStsLastStepTarget()
        {
            ECToolTransitData hTransitDataLastStepTarget = null;
            // The whole list is walked rather than stopping at the first match, because the last
            // enabled step is wanted.
            foreach (ECToolTransitData ectoolTransitData in this.m_listTransitData)
            {
                if (ectoolTransitData.getTransitEnableFlg() == true)
                {
                    //有効なステップ設定の最後のステップ設定を記憶するので
                    //最後に代入されたものが、有効なステップ設定の最後のステップ設定
                    hTransitDataLastStepTarget = ectoolTransitData;
                }
            }
            return hTransitDataLastStepTarget;
        }
        /// <summary>
        /// Starts empty; the method above reads it and yields null until steps are added.
        /// </summary>
        public List<ECToolTransitData> m_listTransitData = new List<ECToolTransitData>();
    }
}
