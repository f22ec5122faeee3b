/*
 * Settings for one tightening step: control flags, switching, direction, wait and completion
 * values, speed and thresholds, and upper and lower limits with their error flags.
 * getTransitEnableFlg and getStepCtrl both return m_bTransitStepCtrl. getCompletionSts maps the
 * completion condition to 0 or -1.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolTransitData
    {
        public Boolean m_bTransitStepCtrl;
        public Boolean m_bTransitSlowDownCtrl;
        public Boolean m_bTransitStepWait;
        public Boolean m_bTransitSoftStart;
        public UInt32 m_uTransitStepSwitching;
        public UInt32 m_uTransitMotorDirection;
        public UInt32 m_uTransitWait;
        public UInt32 m_uTransitCompletionCondition;

        public Boolean m_bTransitTMupperErr;
        public Boolean m_bTransitTMlowerErr;
        public Boolean m_bTransitAGLupperErr;
        public Boolean m_bTransitAGLlowerErr;
        public Boolean m_bTransitTRQupperErr;
        public Boolean m_bTransitTRQlowerErr;

        public UInt32 m_uTransitSpeed;
        public double m_dTransitSoftStartTM;
        public double m_dTransitSlowDownStartTRQ;
        public double m_dTransitTRQthreshold;
        public double m_dTransitAGLThreshold;
        public double m_dTransitTMthreshold;
        public double m_dTransitWaitTM;

        public double m_dTransitTRQlower;
        public double m_dTransitTRQupper;
        public double m_dTransitAGLlower;
        public double m_dTransitAGLupper;
        public double m_dTransitTMlower;
        public double m_dTransitTMupper;

        /// <summary>
        /// Returns the same field as getStepCtrl; ECToolTighteningData uses it to decide whether a
        /// step counts as enabled.
        /// </summary>
        public Boolean getTransitEnableFlg()
        {
            return this.m_bTransitStepCtrl;
        }
        public Boolean getStepCtrl()
        {
            return this.m_bTransitStepCtrl;
        }
        /// <summary>
        /// A completion condition of zero gives 0; any other value, for example 3, gives -1.
        /// </summary>
        public int getCompletionSts()
        {
            int iCompletionSts = 0;
            if (m_uTransitCompletionCondition == 0x0000)
            {
                iCompletionSts = 0;
            }
            else
            {
                iCompletionSts = -1;
            }
            return iCompletionSts;
        }
    }
}
