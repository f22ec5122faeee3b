/*
 * Wraps a list of sensor transition records; the constructor creates it empty so callers can add
 * without a null check.
 */
using System.Collections.Generic;

namespace ECToolManager.Codes
{
    class ECToolSensorTransitionDataList
    {
        public ECToolSensorTransitionDataList()
        {
            m_ECToolSensorTransitionDataList = new List<ECToolSensorTransitionData>();
        }
        public List<ECToolSensorTransitionData> m_ECToolSensorTransitionDataList;
    }
}
