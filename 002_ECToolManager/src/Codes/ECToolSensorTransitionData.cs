/*
 * Holds one sampled transition record of a tightening. SetSensorTransitionData fills it from an
 * ECToolTransitionDataList, packing the speed, angle and torque Int16 samples into byte arrays of
 * two bytes per sample. The copy constructor duplicates every field, but the three arrays are
 * shared by reference.
 */
using System;
using System.Linq;
using System.Text;

namespace ECToolManager.Codes
{
    public class ECToolSensorTransitionData
    {
        public enum ECToolManageTable
        {
            DeviceID = 0,
            DeviceDescription1 = 1,
            DeviceDescription2 = 2,
            MACAdress = 3,
            OperatingState = 4,
            RequesetSequenceID = 5,
            JobShiftProgressCounterNow = 6,
            JobShiftProgressCounterAll = 7
        }
        public int DEVICE_ID;
        public int TIGHTENING_ID;
        public int DATA_TYPE;
        public int TOTAL_SAMPLING_COUNT;
        public int SAMPLING_PERIOD;
        public int REQUEST_SAMPLING_COUNT;
        public int ACQUIRED_SAMPLING_COUNT;
        public byte[] SPEED_DATA;
        public byte[] ANGLE_DATA;
        public byte[] TORQUE_DATA;
        public int REGISTER_TIME;
        public uint DATA_ID;

        public ECToolSensorTransitionData()
        {
            DEVICE_ID = 0;
            TIGHTENING_ID = 0;
            DATA_TYPE = 0;
            TOTAL_SAMPLING_COUNT = 0;
            SAMPLING_PERIOD = 0;
            REQUEST_SAMPLING_COUNT = 0;
            ACQUIRED_SAMPLING_COUNT = 0;
            SPEED_DATA = null;
            ANGLE_DATA = null;
            TORQUE_DATA = null;
            REGISTER_TIME = 0;
            DATA_ID = 0;
        }

        /// <summary>
        /// Arrays are reference types, so the copy and the source point to the same speed, angle
        /// and torque byte arrays.
        /// </summary>
        public ECToolSensorTransitionData(ECToolSensorTransitionData newData)
        {
            DEVICE_ID = newData.DEVICE_ID;
            TIGHTENING_ID = newData.TIGHTENING_ID;
            DATA_TYPE = newData.DATA_TYPE;
            TOTAL_SAMPLING_COUNT = newData.TOTAL_SAMPLING_COUNT;
            SAMPLING_PERIOD = newData.SAMPLING_PERIOD;
            REQUEST_SAMPLING_COUNT = newData.REQUEST_SAMPLING_COUNT;
            ACQUIRED_SAMPLING_COUNT = newData.ACQUIRED_SAMPLING_COUNT;
            SPEED_DATA = newData.SPEED_DATA;
            ANGLE_DATA = newData.ANGLE_DATA;
            TORQUE_DATA = newData.TORQUE_DATA;
            REGISTER_TIME = newData.REGISTER_TIME;
            DATA_ID = newData.DATA_ID;
        }
        public void SetSensorTransitionData(int DeviceID, int TighteningID, uint DataID, ECToolTransitionDataList data)
        {
            DEVICE_ID = DeviceID;
            TIGHTENING_ID = TighteningID;
            DATA_TYPE = (int)data.GetDataType();
            TOTAL_SAMPLING_COUNT = data.SamplingCount;
            SAMPLING_PERIOD = data.SamplingPeriod;
            // Example: SamplingCount 500 and m_CurrentSamplingCount 200 give
            // REQUEST_SAMPLING_COUNT 300 and ACQUIRED_SAMPLING_COUNT 200.
            REQUEST_SAMPLING_COUNT = data.SamplingCount - data.m_CurrentSamplingCount;
            ACQUIRED_SAMPLING_COUNT = data.m_CurrentSamplingCount;

            // Empty arrays give Concat a starting point. A series whose getter returns null ends
            // up null, so null means no series while an empty array means a series with no
            // samples.
            SPEED_DATA = new byte[0];
            ANGLE_DATA = new byte[0];
            TORQUE_DATA = new byte[0];
            {
                Int16[] array = data.GetTypeValue(TransitionDataType.SPEED);
                if (array != null)
                {
                    foreach (var arrayData in array)
                    {
                        // BitConverter.GetBytes on an Int16 yields two bytes in the machine's byte
                        // order; on a little-endian machine 258 becomes {0x02, 0x01}.
                        var tmpInt16Array = BitConverter.GetBytes(arrayData).ToArray();
                        var tmpByteArray = SPEED_DATA;
                        // Each pass builds a new array with two more bytes, so n samples give 2n
                        // bytes in sample order.
                        SPEED_DATA = tmpByteArray.Concat(tmpInt16Array).ToArray();
                    }
                }
                else
                {
                    SPEED_DATA = null;
                }
            }
            {
                // Same packing as the speed series, applied to the angle samples.
                Int16[] array = data.GetTypeValue(TransitionDataType.ANGLE);
                if (array != null)
                {
                    foreach (var arrayData in array)
                    {
                        var tmpInt16Array = BitConverter.GetBytes(arrayData).ToArray();
                        var tmpByteArray = ANGLE_DATA;
                        ANGLE_DATA = tmpByteArray.Concat(tmpInt16Array).ToArray();
                    }
                }
                else
                {
                    ANGLE_DATA = null;
                }
            }
            {
                // Same packing again for the torque samples.
                Int16[] array = data.GetTypeValue(TransitionDataType.TORQUE);
                if (array != null)
                {
                    foreach (var arrayData in array)
                    {
                        var tmpInt16Array = BitConverter.GetBytes(arrayData).ToArray();
                        var tmpByteArray = TORQUE_DATA;
                        TORQUE_DATA = tmpByteArray.Concat(tmpInt16Array).ToArray();
                    }
                }
                else
                {
                    TORQUE_DATA = null;
                }
            }
            // Both are reset to zero on every fill, whatever values the record held before.
            REGISTER_TIME = 0;
            DATA_ID = 0;
        }
    }
}
