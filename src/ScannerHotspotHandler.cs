/*
 * Keeps a room's scanner hotspots in insertion order. Each gets a byte id equal to its index when
 * added. The handler reports whether all are scanned, which is true for an empty list, and finds
 * hotspots by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScannerHotspotHandler
{
    public List<ScannerHotspot> scannerHotspots = new List<ScannerHotspot>();

    public void AddHotspot(Vector3 position, string description, Room room)
    {
        // Ids follow insertion order 0, 1, 2 and so on. The byte cast wraps at 256, so a 257th
        // hotspot would get id 0 again.
        ScannerHotspot hotspot = new ScannerHotspot(position, description, (byte)scannerHotspots.Count, room);
        scannerHotspots.Add(hotspot);
    }

    public bool allHotspotsScanned
    {
        get
        {
            foreach (ScannerHotspot hotspot in scannerHotspots)
            {
                if (!hotspot.scanned)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public ScannerHotspot GetHotspot(byte id)
    {
        // Returns the first hotspot with that id, or null when none matches.
        return scannerHotspots.Find(x => x.hotspotID == id);
    }
}
