/*
 * Holds transition samples for up to three data channels: three type slots, one list of values per
 * slot, and counters. SetDataValue spreads incoming raw words round-robin across the slots, and
 * GetTypeValue reads back one channel's samples by its type. DataCount goes up once for each
 * SetDataValue call and once for each item added to AllData.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ECToolManager.Codes;

public class ECToolTransitionDataList
{
    private int m_TypeCount;
    public int m_CurrentDataSize;
    public int m_CurrentSamplingCount;

    public int DataCount;

    public uint DataSize;

    public int SamplingCount;

    public int SamplingPeriod;

    public List<uint> Type;

    public List<List<short>> Value;

    public ObservableCollection<uint> AllData;

    public ECToolTransitionDataList()
    {
        DataCount = 0;
        m_TypeCount = 0;
        m_CurrentDataSize = 0;
        m_CurrentSamplingCount = 0;
        DataSize = 0;
        SamplingCount = 0;
        SamplingPeriod = 0;

        Type = new List<uint>();

        for (var i = 0; i < 3; i++) Type.Add(0);

        Value = new List<List<short>>();

        for (var i = 0; i < 3; i++) Value.Add(new List<short>());

        AllData = new ObservableCollection<uint>();
        AllData.CollectionChanged += OnNotifyCollectionChanged;
    }


    /// <summary>
    /// Adds up a flag per slot: torque adds 1, angle 2 and revolution 4, so slots [TORQUE, ANGLE,
    /// 0] give 3.
    /// </summary>
    public uint GetDataType()
    {
        uint type = 0;
        for (var i = 0; i < 3; i++)
            if (Type[i] == (uint)TransitionDataType.TORQUE)
                type += 1;
            else if (Type[i] == (uint)TransitionDataType.ANGLE)
                type += 2;
            else if (Type[i] == (uint)TransitionDataType.REVOLUTION) type += 4;

        return type;
    }

    public short[] GetTypeValue(TransitionDataType type)
    {
        // Only the first slot holding this type is used. The returned array is a copy, so changes
        // to it don't reach Value.
        var index = Type.IndexOf((uint)type);

        if (index < 0)
            return null;

        if (Value != null)
            if (Value[index] != null)
                return Value[index].ToArray();

        return null;
    }


    public void SetDataValue(uint data)
    {
        // count is the number of non-zero type slots, but values land in slots 0 through count-1
        // whatever positions those types hold. With two types, successive calls fill slots 0, 1,
        // 0, 1.
        var count = Type.Count(x => x != 0);
        if (count <= 0) return;

        // In the default unchecked context the cast keeps only the low 16 bits, so 65535 is stored
        // as -1.
        Value[m_TypeCount].Add((short)data);

        m_TypeCount++;

        if (m_TypeCount >= count) m_TypeCount = 0;

        DataCount++;
    }


    private void OnNotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add) DataCount++;
    }
}
