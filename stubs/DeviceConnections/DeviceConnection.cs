// Stand-in for DeviceConnections.DeviceConnection of the terminal library (ZK, Anviz, Suprema,
// KMTronic relays, PC and mobile clocks over their vendor SDKs), which is not available here.
// A terminal is its folder devices/<idDevices>/ beside the exe (SuportedDevices.DeviceFolder
// describes the files): it can be connected when the folder exists, its punches are read from
// and cleared in log.csv, users and work codes sent to it are written to users.csv and
// workcodes.csv, its clock to clock.txt, and relay openings to relay.log.
using System;
using System.Data;
using SuportedDevices;

namespace DeviceConnections
{
    public class DeviceConnection
    {
        /// <summary>
        /// The kinds of terminal the service tells apart.
        /// </summary>
        public enum TimeTrackDevicesType
        {
            URLDevice,
            USBDevice,
            USBDeviceFace,
            ZKUSBDevice,
            ZKbioDevice,
            ZKUniversal,
            SupremaDevice,
            SupremaUSBDevice,
            SupremaUSBDevicev2,
            SupremaWDevice,
            SUPREMA,
            BiostarDevice,
            ControlIDDevice,
            INBIO,
            EDUA,
            X990,
            EFR01,
            AC150_SERIES,
            X419_SERIES
        }

        private readonly DeviceFolder folder;

        public DeviceConnection(TimeTrackDevicesType timeTrackDeviceType, string idDevice, string name, string ip, bool enable,
            bool isTimeDevice, bool isAdms, bool deleteMovimentsAfterImport)
        {
            TimeTrackDeviceType = timeTrackDeviceType;
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Enable = enable;
            IsTimeDevice = isTimeDevice;
            IsAdms = isAdms;
            DeleteMovimentsAfterImport = deleteMovimentsAfterImport;
            folder = new DeviceFolder(idDevice);
        }

        public TimeTrackDevicesType TimeTrackDeviceType { get; }

        /// <summary>
        /// The idDevices of the device's row.
        /// </summary>
        public string IdDevice { get; }

        public string Name { get; }

        public string Ip { get; }

        public bool Enable { get; set; }

        /// <summary>
        /// Its punches are time-and-attendance punches.
        /// </summary>
        public bool IsTimeDevice { get; }

        /// <summary>
        /// The terminal pushes its punches (ADMS) and is not polled.
        /// </summary>
        public bool IsAdms { get; }

        /// <summary>
        /// The punches are cleared from the terminal once imported.
        /// </summary>
        public bool DeleteMovimentsAfterImport { get; }

        public bool Connected { get; set; }

        /// <summary>
        /// Starts the vendor SDK, once for all Suprema terminals. The folder terminals need no
        /// SDK, so there is nothing to start.
        /// </summary>
        public void InitSDK()
        {
        }

        /// <summary>
        /// Connects to the terminal: succeeds when its folder exists.
        /// </summary>
        public bool ConnectEthernet()
        {
            Connected = folder.Exists;
            return Connected;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        /// <summary>
        /// A status counter of the connected terminal, numbered as in the ZK SDK: 6 is the number
        /// of punches it holds. The folder terminal keeps no other counter, so any other status
        /// (and a terminal that is not connected) reads 0.
        /// </summary>
        public int GetDeviceStatus(int status)
        {
            if (!Connected || status != 6)
            {
                return 0;
            }
            return folder.CountLog();
        }

        /// <summary>
        /// The punches the terminal holds: all of them, or with isRange those from fromTime to
        /// toTime. Columns dwEnrollNumber, dwVerifyMode, dwInOUTMode, dwWorkCode, dwDate (DateTime),
        /// doorID, tnaEvent, eventType. Empty when not connected.
        /// </summary>
        public DataTable GetGeneralLogData(bool isRange, DateTime fromTime, DateTime toTime)
        {
            if (!Connected)
            {
                return DeviceFolder.NewLogTable();
            }
            return folder.ReadLog(isRange, fromTime, toTime);
        }

        /// <summary>
        /// The punches of a terminal that hands out its new records (the same columns as
        /// GetGeneralLogData). The folder terminal keeps no read mark, so these are all the punches
        /// it holds; the service skips those it has already stored.
        /// </summary>
        public DataTable GetNewRecords()
        {
            return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Clears the terminal's punches: all of them, or with isRange those from fromTime to
        /// toTime.
        /// </summary>
        public void ClearLog(bool isRange, DateTime fromTime, DateTime toTime)
        {
            if (Connected)
            {
                folder.ClearLog(isRange, fromTime, toTime);
            }
        }

        /// <summary>
        /// Sets the terminal's clock to this machine's time. The service passes 99, whose meaning
        /// in the vendor SDK is not known; it does not change what is set.
        /// </summary>
        public bool SetDeviceTime(int option)
        {
            if (!Connected)
            {
                return false;
            }
            folder.SetClock(DateTime.Now);
            return true;
        }

        /// <summary>
        /// Adds or replaces a user on the terminal. extra1 and extra2 are stored as given; the
        /// service passes "" for both and their meaning is not known.
        /// </summary>
        public bool SetUserInfo(int enrollNumber, string name, string password, int privilege, bool enabled, string card, string extra1, string extra2)
        {
            if (!Connected)
            {
                return false;
            }
            folder.SaveUser(enrollNumber, name, password, privilege, enabled, card, extra1, extra2);
            return true;
        }

        /// <summary>
        /// Deletes a user from the terminal. backupNumber chooses which of the user's data goes
        /// (12 in the service: the user and all its data); the folder terminal keeps only the
        /// user line, so the user goes in any case. False when not connected or there was no such
        /// user.
        /// </summary>
        public bool DeleteEnrollData(int enrollNumber, int backupNumber)
        {
            if (!Connected)
            {
                return false;
            }
            return folder.DeleteUser(enrollNumber);
        }

        /// <summary>
        /// Makes the terminal apply the changed users. The folder terminal applies them when they
        /// are written, so there is nothing left to do.
        /// </summary>
        public void RefreshData()
        {
        }

        /// <summary>
        /// Adds or renames a work code (a task) on the terminal: "ok", or "nok" when not connected.
        /// </summary>
        public string setWorkCode(string code, string name)
        {
            if (!Connected)
            {
                return "nok";
            }
            folder.SaveWorkCode(code, name);
            return "ok";
        }

        /// <summary>
        /// Deletes a work code from the terminal; "-1" deletes them all.
        /// </summary>
        public void deleteWorkCode(string code)
        {
            if (Connected)
            {
                folder.DeleteWorkCode(code);
            }
        }

        /// <summary>
        /// Opens the relay (1 or 2) for the given seconds: a line in relay.log. A relay board
        /// (URLDevice) takes each command on its own; the other terminals must be connected.
        /// </summary>
        public bool UnlockDoor(int seconds, int relay)
        {
            if (!folder.Exists || (TimeTrackDeviceType != TimeTrackDevicesType.URLDevice && !Connected))
            {
                return false;
            }
            folder.OpenRelay(relay, seconds);
            return true;
        }
    }
}
