/*
 * Keeps an ordered list of memory zones for firmware update images. Each zone has an index, code,
 * start address, size, name, data bytes and a spare ItemData word. The getters find zones by list
 * position, not by the stored Index, and return a fallback value (0xFF, 0 or null) when the
 * position is out of range, so callers must tell a real zone from the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvimex.Modbus.Shared.Models.Updates;

public class Zone
{
    public byte Index;
    public byte Code;
    public uint StartAdd;
    public uint Size;
    public string Name;
    public uint ItemData;
    public byte[] Data;
}

public class ZonesArray
{
    //Zone structure
    protected List<Zone> Zones;

    public ZonesArray()
    {
        Zones = new List<Zone>();
    }

    public int GetZonesCount()
    {
        return Zones.Count;
    }

    /// <summary>
    /// Stores the given array reference as Data and always returns true; a negative length makes
    /// Convert.ToUInt32 throw.
    /// </summary>
    public bool AddZone(byte index, byte code, byte[] src, int length, uint address, string name)
    {
        Zones.Add(new Zone
            { Index = index, Code = code, Size = Convert.ToUInt32(length), StartAdd = address, ItemData = 0, Name = name, Data = src }
        );
        return true;
    }

    public byte GetCodeZone(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).Code;

        return 0xFF;
    }

    public byte GetIndiceZone(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).Index;

        return 0xFF;
    }

    public uint GetZoneLength(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).Size;
        return 0;
    }

    public uint GetStartZone(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).StartAdd;

        return 0;
    }

    public byte[] GetDataZone(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).Data;

        return null;
    }

    /// <summary>
    /// Sums the declared Size fields, not the actual Data lengths.
    /// </summary>
    public uint GetTotalDataSize()
    {
        var totalSize = 0u;
        foreach (var zone in Zones)
        {
            totalSize += zone.Size;
        }

        return totalSize;
    }

    public string GetZoneName(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).Name;

        return null;
    }

    public uint GetItemData(byte index)
    {
        if (index < GetZonesCount())
            return Zones.ElementAt(index).ItemData;

        return 0;
    }

    /// <summary>
    /// Out-of-range positions are ignored without error.
    /// </summary>
    public void SetItemData(byte index, uint itemData)
    {
        if (index < GetZonesCount())
            Zones[index].ItemData = itemData;
    }
}
