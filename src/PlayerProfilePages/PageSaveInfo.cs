/*
 * Records on a profile page the last save time and the id of the device that made it. Setters call
 * Unsync only on change, and a missing save time loads as the current UTC time.
 */
using System;

namespace PlayerProfilePages
{
public class PageSaveInfo : HomePlayerProfilePage
{
    DateTime _lastSave;
	string _lastDeviceSaveId;

    public DateTime LastSave { get { return _lastSave; } set { if (_lastSave != value) { Unsync(); _lastSave = value; } } }
	public string LastDeviceSaveId { get { return _lastDeviceSaveId; } set { if (_lastDeviceSaveId != value) { Unsync(); _lastDeviceSaveId= value; } } }

    protected override void GrabData()
    {
        _lastDeviceSaveId = (Data.GrabString("i", string.Empty));
        _lastSave = (Data.GrabDateTime("ls", DateTime.UtcNow));
    }

    protected override void PutData()
    {
        Data.Put("i", _lastDeviceSaveId);
        Data.Put("ls", _lastSave.Ticks);
    }
}
}
