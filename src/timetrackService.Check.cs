/*
 * Runs one scheduler tick for the service. It fires due alarms on devices, queues due service
 * tasks, and makes sure a worker thread runs executeTasks. LoadDevices rebuilds
 * _logic.Parameters.AllDevices from the Devices table, turning each row into a DeviceConnection
 * through a factory chosen by the row's type id; the alarm step calls it right before driving
 * relays. Alarms and services share one schedule rule: a one-off calendar date or a list of
 * weekday digits from 1 (Sunday) to 7 (Saturday), then the current hour and minute. The last step
 * keeps m_shutdownEvent, workerThread and threadStarted between calls to decide whether to start a
 * worker, leave a running one alone, or stop one that has run past TimeToKillThread minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Resources;
using DeviceConnections;
using Microsoft.Win32;
using RestSharp;
using time.track.logic;
using time.track.utils;

namespace time.track
{
    internal partial class timetrackService
    {
        /// <summary>
        /// Replaces the device list with one DeviceConnection per usable row of the Devices table.
        /// Each row is read inside its own try, so a row with a missing or unconvertible required
        /// column is logged and skipped while the remaining rows still load. A row whose type id
        /// matches no branch is logged and yields no connection. The list is rebuilt from nothing
        /// on every call, so connections built by an earlier call are no longer reachable through
        /// AllDevices after it returns.
        /// </summary>
        public void LoadDevices()
        {
            // The table comes from _logic.Parameters.AllAuxTab rather than a query made here, so
            // the devices built reflect whatever that table holds at the moment of the call.
            DataTable dt = _logic.Parameters.AllAuxTab.Devices;
            if (_logic.Parameters.AllDevices != null)
            {
                // The previous list is emptied before a new one replaces it, so any code still
                // holding the old ArrayList reference sees it as empty rather than keeping the old
                // connections.
                _logic.Parameters.AllDevices.Clear();
            }
            _logic.Parameters.AllDevices = new ArrayList();

            // Local to one call. The SDK initialisation in the branches that test this flag runs
            // through the first device of those types met in this call and is skipped for the rest
            // of the rows. The next LoadDevices call starts with false again and initialises once
            // more.
            bool supremaServerInited = false;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                try
                {
                    // Stays null unless one of the type branches below builds a connection; the
                    // null check before adding relies on that.
                    DeviceConnection dc = null;
                    string id = dt.Rows[i]["idDevices"].ToString();
                    // The row whose id equals Oids.oidDevices is passed over without building or
                    // logging anything.
                    if (id != Oids.oidDevices)
                    {
                        // String columns use ToString, which yields an empty string for DBNull, so
                        // these only throw when the column itself is absent from the table.
                        string name = dt.Rows[i]["name"].ToString();
                        // Required columns: these conversions are unguarded, so DBNull or text
                        // that does not parse throws and the outer catch drops the whole row. For
                        // example, an empty port cell makes Convert.ToInt32 fail, and that device
                        // is missing from AllDevices.
                        bool isEthernet = Convert.ToBoolean(dt.Rows[i]["ethernet"]);
                        int pass = Convert.ToInt32(dt.Rows[i]["password"]);
                        string ipAddress = dt.Rows[i]["ipAddress"].ToString();
                        int port = Convert.ToInt32(dt.Rows[i]["port"]);
                        string type = dt.Rows[i]["type"].ToString();
                        int number = Convert.ToInt32(dt.Rows[i]["number"]);
                        bool enable = Convert.ToBoolean(dt.Rows[i]["enable"]);
                        string location = dt.Rows[i]["location"].ToString();
                        int gprsPort = Convert.ToInt32(dt.Rows[i]["gprsPort"]);
                        bool isgprs = Convert.ToBoolean(dt.Rows[i]["isGPRS"]);
                        int timerInterval = Convert.ToInt32(dt.Rows[i]["timerInterval"]);
                        int timerIntervalAccess = Convert.ToInt32(dt.Rows[i]["portNumber"]);
                        string serialNumber = dt.Rows[i]["serialNumber"].ToString();
                        string code = dt.Rows[i]["code"].ToString();
                        // Starts at 0 and stays 0 if the conversion below fails. Unlike the later
                        // optional columns, that failure is logged, yet the row still loads.
                        int timezone = 0;

                        int addValueInSummerTime = Convert.ToInt32(dt.Rows[i]["valueAddInSummerTime"]);
                        string communicationLogin = dt.Rows[i]["communicationLogin"].ToString();
                        string communicationPassword = dt.Rows[i]["communicationPassword"].ToString();

                        try
                        {
                            timezone = Convert.ToInt32(dt.Rows[i]["deviceTimeZone"]);
                        }
                        catch (Exception exTimezone)
                        {
                            Shared.Log.Error((UseCloud ? ClientId : "") + " LoadDevices: Error convert timezone to device ", exTimezone);
                        }

                        // From here the optional columns silently keep their starting value when
                        // missing or unconvertible. The modes, numberToAddTwoCards and
                        // addHoursInDaylightSavings fall back to 0, isTimeDevice and
                        // isAccessDevice to true, and the other flags to false.
                        int anvizMode = 0;
                        try
                        {
                            anvizMode = Convert.ToInt32(dt.Rows[i]["anvizMode"]);
                        }
                        catch { }

                        int supremaMode = 0;
                        try
                        {
                            supremaMode = Convert.ToInt32(dt.Rows[i]["supremaMode"]);
                        }
                        catch { }
                        // Both role flags default to true, so a row without these columns is
                        // passed to its factory as both a time device and an access device.
                        bool isTimeDevice = true;
                        try
                        {
                            isTimeDevice = Convert.ToBoolean(dt.Rows[i]["isTimeDevice"]);
                        }
                        catch { }

                        bool isAccessDevice = true;
                        try
                        {
                            isAccessDevice = Convert.ToBoolean(dt.Rows[i]["isAccessDevice"]);
                        }
                        catch { }

                        bool isAdms = false;
                        try
                        {
                            isAdms = Convert.ToBoolean(dt.Rows[i]["isAdms"]);
                        }
                        catch { }

                        bool deleteMovimentsAfterImport = false;
                        try
                        {
                            deleteMovimentsAfterImport = Convert.ToBoolean(dt.Rows[i]["deleteMovimentsAfterImport"]);
                        }
                        catch { }

                        bool isIntegrated = false;
                        try
                        {
                            isIntegrated = Convert.ToBoolean(dt.Rows[i]["isIntegrated"]);
                        }
                        catch { }

                        bool needCardConversion = false;
                        try
                        {
                            needCardConversion = Convert.ToBoolean(dt.Rows[i]["needCardConversion"]);
                        }
                        catch { }

                        bool needSentTwoCards = false;
                        try
                        {
                            needSentTwoCards = Convert.ToBoolean(dt.Rows[i]["needSentTwoCards"]);
                        }
                        catch { }

                        int numberToAddTwoCards = 0;
                        try
                        {
                            numberToAddTwoCards = Convert.ToInt32(dt.Rows[i]["numberToAddTwoCards"]);
                        }
                        catch { }

                        bool useGroups = false;
                        try
                        {
                            useGroups = Convert.ToBoolean(dt.Rows[i]["useGroups"]);
                        }
                        catch { }

                        int addHoursInDaylightSavings = 0;
                        try
                        {
                            addHoursInDaylightSavings = Convert.ToInt32(dt.Rows[i]["addHoursInDaylightSavings"]);
                        }
                        catch { }

                        // These two flags are read without a guard, so unlike the optional columns
                        // above, a missing or bad value rejects the whole row.
                        bool timeAndAccessMovementDefinedInDevice = Convert.ToBoolean(dt.Rows[i]["timeAndAccessMovementDefinedInDevice"]);
                        bool exclusiveTaskDevice = Convert.ToBoolean(dt.Rows[i]["exclusiveTaskDevice"]);
                        // The type id picks the factory. The chain compares against Oids constants
                        // in order, and the first equal one wins. Several ids map to the same
                        // factory with the same arguments, such as the two branches that call
                        // ZkBioDevice.
                        if (type == Oids.oidDevicesTypeZKRFID)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkRfidDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            // Enable is assigned after construction in every branch, including
                            // factories that take no enable argument, so each connection receives
                            // the row's value in the same way whatever the factory signature.
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKBio)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkBioDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKBioRFID)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkBioDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKiClock)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkIClockDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKiClockWorkCode)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkIClockWorkCodeDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKUSBv9)
                        {
                            // This factory takes neither isAdms nor serialNumber, unlike the
                            // network variants above it.
                            dc = DeviceConnections.SuportedDevices.ZkUSBBioDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeAnviz)
                        {
                            // The serial number is converted to int here, so a non-numeric serial
                            // throws and the row is skipped. The server address comes from
                            // _logic.Parameters.IpServer rather than from the row.
                            dc = DeviceConnections.SuportedDevices.AnvizConnector(id, name, location, pass, ipAddress, _logic.Parameters.IpServer, timerIntervalAccess, Convert.ToInt32(serialNumber), timerInterval, anvizMode, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            // The serial-to-id map is created on first need and is never cleared
                            // by LoadDevices, so its entries carry over from one reload to the
                            // next.
                            if (_logic.Parameters.AnvizSerialRelations == null)
                            {
                                _logic.Parameters.AnvizSerialRelations = new Dictionary<string, string>();
                            }

                            // Only the first id recorded for a serial is kept. A later row with
                            // the same serial, in this call or a later one, leaves the entry
                            // unchanged, and the check also keeps Dictionary.Add from throwing on
                            // a duplicate key.
                            if (!_logic.Parameters.AnvizSerialRelations.ContainsKey(serialNumber))
                            {
                                _logic.Parameters.AnvizSerialRelations.Add(serialNumber, id);
                            }
                        }
                        else if (type == Oids.oidDevicesTypeAnvizT50)
                        {
                            // Passes the row's number where the previous branch passes the
                            // converted serial number.
                            dc = DeviceConnections.SuportedDevices.AnvizConnectorT50(id, name, location, pass, ipAddress, _logic.Parameters.IpServer, timerIntervalAccess, number, timerInterval, anvizMode, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaUSB)
                        {
                            // Built from identity, role and timing fields only; no address, port
                            // or password from the row is passed.
                            dc = DeviceConnections.SuportedDevices.SupremaUSBConnector(id, name, location, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaBiostation)
                        {
                            // Each of these branches builds its own new server object for its
                            // connection. Convert.ToUInt32 on the serial means a negative or
                            // non-numeric serial throws and drops the row. This branch does not
                            // take part in the one-time InitSDK call.
                            dc = DeviceConnections.SuportedDevices.SupremaConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaBiolite)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaBioLiteConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            // InitSDK runs through the first connection of the SDK-initialising
                            // types in this call, and later rows of those types do not call it.
                            // The flag is set only after InitSDK returns, so if it throws, the row
                            // is skipped and the next qualifying row tries again.
                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else if (type == Oids.oidDevicesTypePC)
                        {
                            // The PC and mobile variants take the row's code column in place of
                            // credentials, port and password.
                            dc = DeviceConnections.SuportedDevices.PCConnector(id, name, location, ipAddress, code, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKWorkCode)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkNewDevice(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeT58)
                        {
                            dc = DeviceConnections.SuportedDevices.FKT58TConnector(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeZKiFace)
                        {
                            dc = DeviceConnections.SuportedDevices.ZKiFaceConnector(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaBioEntry)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaBioEntryConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), true, true, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaXPass)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaXpassConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            // Same one-time initialisation as above. Because the flag is shared
                            // across types, whichever qualifying type comes first in the table
                            // performs it.
                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else if (type == Oids.oidDevicesTypeZKUSBv10)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkUSB_v10_Connector(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeMobile)
                        {
                            dc = DeviceConnections.SuportedDevices.MobileConnector(id, name, location, ipAddress, code, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaBioEntryW)
                        {
                            // Same factory as the other branch calling SupremaBioEntryConnector,
                            // but this one passes the row's role flags and joins the one-time SDK
                            // initialisation.
                            dc = DeviceConnections.SuportedDevices.SupremaBioEntryConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else if (type == Oids.oidDevicesTypeSupremaXPassSlim)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaXpassConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else if (type == Oids.oidDevicesTypeSupremaBiostation2)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaBiostation2Connector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else if (type == Oids.oidDevicesTypeZKInbio)
                        {
                            // Fixed arguments fill parameters this factory takes that the row does
                            // not supply: an empty string, false and 0.
                            dc = DeviceConnections.SuportedDevices.ZKInBioConnector(id, name, location, pass, ipAddress, port, enable, number, "", false, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, 0, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeKMTronic)
                        {
                            // The only branch that passes communicationLogin and
                            // communicationPassword from the row; it takes no password number or
                            // device number.
                            dc = DeviceConnections.SuportedDevices.KMTronicConector(id, name, location, ipAddress, port, enable, communicationLogin, communicationPassword, isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSuprema2)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaFirmware2Connector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else if (type == Oids.oidDevicesTypeZkUniversal)
                        {
                            dc = DeviceConnections.SuportedDevices.ZkUniversalConnector(id, name, location, pass, ipAddress, port, enable, number, isTimeDevice, isAccessDevice, isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;
                        }
                        else if (type == Oids.oidDevicesTypeSupremaFacestation)
                        {
                            dc = DeviceConnections.SuportedDevices.SupremaFaceStationConnector(id, name, location, Convert.ToUInt32(serialNumber), ipAddress, port, timerInterval, supremaMode, new SupremaServer.SupremaServer(), isTimeDevice, isAccessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, timezone, addValueInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice);
                            dc.Enable = enable;

                            if (!supremaServerInited)
                            {
                                dc.InitSDK();
                                supremaServerInited = true;
                            }
                        }
                        else
                        {
                            // dc stays null on this path, so nothing is added for the row.
                            Shared.Log.Error((UseCloud ? ClientId : "") + " Parameters LoadDevices -> Unable to identify device type! deviceType : " + type);
                        }

                        // Only connections that were actually built get added; rows that threw
                        // never reach this point.
                        if (dc != null)
                        {
                            _logic.Parameters.AllDevices.Add(dc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching per row means one bad row costs only its own device, and the loop
                    // goes on with the next index.
                    Shared.Log.Error((UseCloud ? ClientId : "") + " DEVICE - ERROR on parameters! ", ex);
                }
            }
        }

        /// <summary>
        /// Decides whether a schedule row is due at dateToStart. A monthly row is due for the whole
        /// matching day, with no time check. Otherwise, a repeating row matches by weekday digit
        /// and a one-off row by calendar date, and then its time must equal dateToStart to the
        /// minute, with seconds ignored. Any conversion error is logged and gives false.
        /// </summary>
        private bool needToExecute(DataRow dr, DateTime dateToStart)
        {
            bool execute = false;
            try
            {
                bool oneTimePerMonth = Convert.ToBoolean(dr["oneTimePerMonth"]);
                if (oneTimePerMonth)
                {
                    int day = Convert.ToInt32(dr["dayOfMonth"]);
                    // Returns right away on a matching day, so the time column is never read for
                    // monthly rows. With dayOfMonth 15, every call made on the 15th returns true.
                    if (dateToStart.Day == day)
                    {
                        return true;
                    }

                }
                else
                {
                    bool repeat = Convert.ToBoolean(dr["repeat"]);
                    if (repeat)
                    {
                        string dayToRepeatString = dr["daysToRepeat"].ToString();
                        string actualDayOfWeek = "1";

                        // Maps the weekday to a digit from 1 for Sunday to 7 for Saturday. The
                        // switch compares DayOfWeek names, whose numeric values run from 0 for
                        // Sunday, so the digits are one higher.
                        switch (dateToStart.DayOfWeek.ToString())
                        {
                            case "Sunday":
                                actualDayOfWeek = "1";
                                break;
                            case "Monday":
                                actualDayOfWeek = "2";
                                break;
                            case "Tuesday":
                                actualDayOfWeek = "3";
                                break;
                            case "Wednesday":
                                actualDayOfWeek = "4";
                                break;
                            case "Thursday":
                                actualDayOfWeek = "5";
                                break;
                            case "Friday":
                                actualDayOfWeek = "6";
                                break;
                            case "Saturday":
                                actualDayOfWeek = "7";
                                break;
                        }

                        // A substring test on the stored list. With daysToRepeat "2,4,6", a
                        // Wednesday gives "4" and matches, and a Sunday gives "1" and does not.
                        if (dayToRepeatString.Contains(actualDayOfWeek))
                        {
                            execute = true;
                        }
                    }
                    else
                    {
                        DateTime date = Convert.ToDateTime(dr["date"]);
                        // Only the date part is compared; any time of day stored in the date
                        // column plays no role.
                        if (date.Day == dateToStart.Day && date.Month == dateToStart.Month && date.Year == dateToStart.Year)
                        {
                            execute = true;
                        }
                    }

                    if (execute)
                    {
                        string time = dr["time"].ToString();
                        string[] timeArr = time.Split(':');
                        // Parts that are absent default to 0, so "08:30" gives 08:30:00 and "08"
                        // gives 08:00:00. An empty or non-numeric part, or an hour above 23,
                        // throws, and the catch turns that into false.
                        DateTime dateTimeForExecute = new DateTime(dateToStart.Year, dateToStart.Month, dateToStart.Day, timeArr.Length > 0 ? Convert.ToInt32(timeArr[0]) : 0, timeArr.Length > 1 ? Convert.ToInt32(timeArr[1]) : 0, timeArr.Length > 2 ? Convert.ToInt32(timeArr[2]) : 0);
                        // Only hour and minute are compared, so every call made during the
                        // matching minute returns true.
                        if (dateTimeForExecute.Hour == dateToStart.Hour && dateTimeForExecute.Minute == dateToStart.Minute)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error function needToExecute: " + ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Sends the text to the shared log at debug level.
        /// </summary>
        internal void SendToLog(string pText)
        {
            Shared.Log.Debug(pText);
        }

        /// <summary>
        /// Sends the text and the exception to the shared log at error level.
        /// </summary>
        internal void SendToLogErro(string pText, Exception exx)
        {
            Shared.Log.Error(pText, exx);
        }

        /// <summary>
        /// Entry point for one scheduler tick. It logs the start time, prefixed with ClientId when
        /// UseCloud is set, and then runs processService. Any exception escaping processService is
        /// logged here, so it never reaches the caller.
        /// </summary>
        public void Check()
        {
            try
            {
                Shared.Log.Debug("CheckChanges begin at " + (UseCloud ? ClientId : "")
                     + ": " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                processService();
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " CheckChanges ERROR: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs three steps in order: alarms, service task queuing, and worker thread management.
        /// The first two have their own catch blocks, so a failure in one still lets the later
        /// steps run. The thread step has no catch of its own, so its exceptions reach Check.
        /// </summary>
        private void processService()
        {
            try
            {
                // The alarm step is skipped entirely unless NeedToProcessPlayAlarm is set.
                if (NeedToProcessPlayAlarm)
                {
                    try
                    {
                        // This try wraps the whole alarm loop, so an exception on one row, such as
                        // a malformed time, ends alarm processing for this call, and the rows
                        // after it are not checked.
                        DataTable dtAlarms = _logic.DbMethods.getAllAlarms(false);
                        if (dtAlarms != null)
                        {
                            if (dtAlarms.Rows.Count > 0)
                            {
                                for (int a = 0; a < dtAlarms.Rows.Count; a++)
                                {
                                    // Inactive alarms are skipped before any schedule column is
                                    // read.
                                    bool isActive = Convert.ToBoolean(dtAlarms.Rows[a]["active"]);
                                    if (isActive)
                                    {
                                        bool atTime = false;
                                        // Same day test as needToExecute: repeating alarms match
                                        // the weekday digit in daysToRepeat, and one-off alarms
                                        // match the calendar date.
                                        bool isRepeat = Convert.ToBoolean(dtAlarms.Rows[a]["repeat"]);
                                        if (isRepeat)
                                        {
                                            string dayToRepeatString = dtAlarms.Rows[a]["daysToRepeat"].ToString();
                                            string actualDayOfWeek = "1";
                                            switch (DateTime.Now.DayOfWeek.ToString())
                                            {
                                                case "Sunday":
                                                    actualDayOfWeek = "1";
                                                    break;
                                                case "Monday":
                                                    actualDayOfWeek = "2";
                                                    break;
                                                case "Tuesday":
                                                    actualDayOfWeek = "3";
                                                    break;
                                                case "Wednesday":
                                                    actualDayOfWeek = "4";
                                                    break;
                                                case "Thursday":
                                                    actualDayOfWeek = "5";
                                                    break;
                                                case "Friday":
                                                    actualDayOfWeek = "6";
                                                    break;
                                                case "Saturday":
                                                    actualDayOfWeek = "7";
                                                    break;
                                            }
                                            if (dayToRepeatString.Contains(actualDayOfWeek))
                                            {
                                                atTime = true;
                                            }
                                        }
                                        else
                                        {
                                            // The date column is converted only for non-repeating
                                            // alarms, so it can be empty on repeating rows without
                                            // causing an error.
                                            DateTime date = Convert.ToDateTime(dtAlarms.Rows[a]["date"]);
                                            DateTime dateNow = DateTime.Now;
                                            if (date.Day == dateNow.Day && date.Month == dateNow.Month && date.Year == dateNow.Year)
                                            {
                                                atTime = true;
                                            }
                                        }
                                        if (atTime)
                                        {
                                            string time = dtAlarms.Rows[a]["time"].ToString();
                                            // Play length falls back to 10 seconds when
                                            // secondsToPlay is missing or not a number.
                                            int secondsToPlay = 10;
                                            try
                                            {
                                                secondsToPlay = Convert.ToInt32(dtAlarms.Rows[a]["secondsToPlay"]);
                                            }
                                            catch
                                            {
                                                secondsToPlay = 10;
                                            }

                                            // relay and allDevices are required; a bad value
                                            // throws and ends alarm processing for this call, as
                                            // described above.
                                            int relay = Convert.ToInt32(dtAlarms.Rows[a]["relay"]);
                                            bool isAllDevices = Convert.ToBoolean(dtAlarms.Rows[a]["allDevices"]);
                                            // Lowercased so the device test below ignores case.
                                            // Because that test is a substring match on this text,
                                            // any device whose id appears anywhere in the stored
                                            // list qualifies.
                                            string devicesIds = dtAlarms.Rows[a]["devicesIds"].ToString().ToLower();
                                            string[] timeArr = time.Split(':');
                                            DateTime dateTimeNow = DateTime.Now;
                                            // The time needs at least hours and minutes, and
                                            // seconds are set to 0. A value without a colon throws
                                            // IndexOutOfRangeException at timeArr[1].
                                            DateTime dateTimeForPlay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(timeArr[0]), Convert.ToInt32(timeArr[1]), 0);

                                            // Matching to the minute means the alarm fires on each
                                            // call made during that minute.
                                            if (dateTimeForPlay.Hour == dateTimeNow.Hour && dateTimeForPlay.Minute == dateTimeNow.Minute)
                                            {
                                                // The device list is rebuilt for each alarm that
                                                // fires, so relays are driven through connections
                                                // freshly built from the current table.
                                                LoadDevices();
                                                Shared.Log.Debug((UseCloud ? ClientId : "") 
                                                    + " Play Alarm at " + (UseCloud ? ClientId : "") + ": " + dateTimeForPlay.ToString("HH:mm:ss"));

                                                // Iterates from the end. The loop removes nothing,
                                                // so the direction only decides which device is
                                                // driven first.
                                                for (int d = _logic.Parameters.AllDevices.Count - 1; d >= 0; d--)
                                                {
                                                    DeviceConnection device = (DeviceConnection)_logic.Parameters.AllDevices[d];
                                                    // With allDevices set, every device qualifies.
                                                    // Otherwise, the lowercased IdDevice must appear
                                                    // inside devicesIds; with devicesIds "dev1,dev2", a
                                                    // device whose id is "DEV1" matches.
                                                    if (isAllDevices || devicesIds.Contains(device.IdDevice.ToLower()))
                                                    {
                                                        Shared.Log.Debug((UseCloud ? ClientId : "") 
                                                            + " TimeTrackDeviceType: " + device.TimeTrackDeviceType);

                                                        // Only these seven device types get a relay command;
                                                        // any other type is logged and skipped.
                                                        if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.URLDevice ||
                                                            device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaUSBDevice ||
                                                            device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKUSBDevice ||
                                                            device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaUSBDevicev2 ||
                                                            device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaWDevice ||
                                                            device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaDevice ||
                                                            device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKbioDevice)
                                                        {
                                                            Shared.Log.Debug((UseCloud ? ClientId : "") 
                                                                + " play sirene in device: " + device.Name
                                                                + ", delay: " + secondsToPlay
                                                                + ", relay: " + relay);
                                                            // Six of the seven types are connected first if they
                                                            // report not connected. URLDevice is sent the
                                                            // command without a connect call.
                                                            if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaUSBDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKUSBDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaUSBDevicev2 ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaWDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKbioDevice)
                                                            {
                                                                if (!device.Connected)
                                                                {
                                                                    device.ConnectEthernet();
                                                                }
                                                            }

                                                            bool success = true;

                                                            // A relay of 1 or 2 drives that relay. Any other
                                                            // value, such as 0, drives relay 1 and then relay 2
                                                            // with the same duration, and the outcome logged
                                                            // below comes from the relay 2 call.
                                                            if (relay == 1 || relay == 2)
                                                            {
                                                                success = device.UnlockDoor(secondsToPlay, relay);
                                                            }
                                                            else
                                                            {
                                                                success =  device.UnlockDoor(secondsToPlay, 1);
                                                                success = device.UnlockDoor(secondsToPlay, 2);
                                                            }
                                                            if (success)
                                                                Shared.Log.Debug((UseCloud ? ClientId : "") 
                                                                    + " Open relay success");
                                                            else
                                                                Shared.Log.Debug((UseCloud ? ClientId : "") 
                                                                    + " Open relay failed");

                                                            // The devices connected above are disconnected
                                                            // after the relay command. URLDevice is neither
                                                            // connected nor disconnected here.
                                                            if (device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaUSBDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKUSBDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaUSBDevicev2 ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaWDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.SupremaDevice ||
                                                                device.TimeTrackDeviceType == DeviceConnection.TimeTrackDevicesType.ZKbioDevice)
                                                            {
                                                                device.Disconnect();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Shared.Log.Debug((UseCloud ? ClientId : "") 
                                                                + " device not KMTronic!");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs whatever stopped the alarm loop; the service step below still runs.
                        Shared.Log.Error((UseCloud ? ClientId : "") + " timerStartAlarm_Tick error", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing alarm: " + ex.Message, ex);
            }
            try
            {
                Shared.Log.Debug((UseCloud ? ClientId : "") + " Check services");
                // Only enabled services are returned. Each due row adds one task through
                // AddServiceTask, keyed by idCloudService. The try wraps the whole loop, so a bad
                // row stops the rows after it for this call.
                DataTable dtServices = _logic.DbMethods.getAllServiceEnabled();
                for (int s = 0; s < dtServices.Rows.Count; s++)
                {
                    string timeStr = dtServices.Rows[s]["time"].ToString();
                    DateTime date = Convert.ToDateTime(dtServices.Rows[s]["date"]);
                    bool active = Convert.ToBoolean(dtServices.Rows[s]["active"]);
                    bool repeat = Convert.ToBoolean(dtServices.Rows[s]["repeat"]);
                    string daysToRepeat = dtServices.Rows[s]["daysToRepeat"].ToString();
                    bool repeatTime = Convert.ToBoolean(dtServices.Rows[s]["repeatTime"]);
                    string timeToRepeat = dtServices.Rows[s]["timeToRepeat"].ToString();
                    string repeatDuration = dtServices.Rows[s]["repeatDuration"].ToString();

                    bool needToCheck = false;
                    bool needToCreate = false;

                    // Same day test as for alarms. Unlike the alarm step, the date column was
                    // already converted above for every row, so a bad date throws even on
                    // repeating rows.
                    if (repeat)
                    {
                        string actualDayOfWeek = "1";
                        switch (DateTime.Now.DayOfWeek.ToString())
                        {
                            case "Sunday":
                                actualDayOfWeek = "1";
                                break;
                            case "Monday":
                                actualDayOfWeek = "2";
                                break;
                            case "Tuesday":
                                actualDayOfWeek = "3";
                                break;
                            case "Wednesday":
                                actualDayOfWeek = "4";
                                break;
                            case "Thursday":
                                actualDayOfWeek = "5";
                                break;
                            case "Friday":
                                actualDayOfWeek = "6";
                                break;
                            case "Saturday":
                                actualDayOfWeek = "7";
                                break;
                        }
                        if (daysToRepeat.Contains(actualDayOfWeek))
                        {
                            needToCheck = true;
                        }
                    }
                    else
                    {
                        DateTime dateNow = DateTime.Now;
                        if (date.Day == dateNow.Day && date.Month == dateNow.Month && date.Year == dateNow.Year)
                        {
                            needToCheck = true;
                        }
                    }
                    if (needToCheck)
                    {
                        // Here the time needs all three parts: "08:00" without seconds throws at
                        // timeArr[2] and stops the service loop.
                        string[] timeArr = timeStr.Split(':');
                        DateTime dateTimeNow = DateTime.Now;
                        DateTime dateTimeForExecute = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(timeArr[0]), Convert.ToInt32(timeArr[1]), Convert.ToInt32(timeArr[2]));
                        // A match with the start time, to the minute, queues the task. Otherwise,
                        // if repeatTime is set, the repeat window is searched.
                        if (dateTimeForExecute.Hour == dateTimeNow.Hour && dateTimeForExecute.Minute == dateTimeNow.Minute)
                        {
                            needToCreate = true;
                        }
                        else if (repeatTime)
                        {
                            // minTime is the most recent occurrence of the start time: today's if
                            // it has already passed, otherwise yesterday's. With time 22:00:00 and
                            // now 01:30, minTime is 22:00 yesterday, so a window crossing midnight
                            // is still searched.
                            DateTime minTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + timeStr);
                            if (minTime > DateTime.Now)
                            {
                                minTime = minTime.AddDays(-1);
                            }

                            // timeToRepeat and repeatDuration are parsed as times of day but used
                            // as lengths: only their hour, minute and second parts serve, as the
                            // step between runs and the window after the start.
                            DateTime timeForCompare = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + timeToRepeat);
                            DateTime timeMaxForCompare = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + repeatDuration);

                            // The first candidate is one step after the start, because the start
                            // itself was checked above. With start 08:00:00, step 02:00:00 and
                            // duration 08:00:00, the candidates are 10:00, 12:00, 14:00 and 16:00,
                            // and timeMax is 16:00, inclusive.
                            DateTime currentTime = minTime.AddHours(timeForCompare.Hour).AddMinutes(timeForCompare.Minute).AddSeconds(timeForCompare.Second);
                            DateTime timeMax = minTime.AddHours(timeMaxForCompare.Hour).AddMinutes(timeMaxForCompare.Minute).AddSeconds(timeMaxForCompare.Second);

                            // A step under one minute, where hour and minute are both 0, becomes
                            // one hour before the loop uses it, so the loop always advances and
                            // ends. currentTime was already computed with the original value, so a
                            // step of 00:00:30 first checks the start plus 30 seconds.
                            if (timeForCompare.Hour == 0 && timeForCompare.Minute == 0)
                            {
                                timeForCompare = new DateTime(timeForCompare.Year, timeForCompare.Month, timeForCompare.Day, 1, 0, 0);
                            }

                            while (currentTime <= timeMax)
                            {
                                // Only hour and minute are compared, not the date, so when minTime
                                // is yesterday a candidate still matches by clock time alone.
                                if (currentTime.Hour == dateTimeNow.Hour && currentTime.Minute == dateTimeNow.Minute)
                                {
                                    needToCreate = true;
                                    break;
                                }
                                currentTime = currentTime.AddHours(timeForCompare.Hour).AddMinutes(timeForCompare.Minute).AddSeconds(timeForCompare.Second);
                            }
                        }
                    }
                    if (needToCreate)
                    {
                        // Each call that finds the row due adds a task; the step does not look for
                        // a task already added in the same minute.
                        _logic.DbMethods.AddServiceTask(dtServices.Rows[s]["idCloudService"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error((UseCloud ? ClientId : "") + " Error processing if task need to run: " + ex.Message, ex);
            }

            // m_shutdownEvent doubles as the running marker: non-null and unsignaled means a
            // worker started by an earlier call is treated as still running. WaitOne with a zero
            // timeout only samples the state and never blocks.
            if (m_shutdownEvent != null && m_shutdownEvent.WaitOne(0, true) == false)
            {
                // The worker is stopped only when all three hold: threadStarted has been set (the
                // year test rules out the default DateTime), TimeToKillThread is positive, and
                // more than that many minutes have passed since the start. Started at 10:00 with
                // TimeToKillThread 30, a call at 10:31 triggers the stop, and one at 10:29 does
                // not.
                if (threadStarted.Year > 2010
                && TimeToKillThread > 0
                     && threadStarted.AddMinutes(TimeToKillThread) < DateTime.Now)
                {
                    Shared.Log.Debug((UseCloud ? ClientId : "") 
                        + " the thread has been running for a long time, forcing thread to terminate");

                    // Signal the worker thread to exit.
                    m_shutdownEvent.Set();

                    // Give the thread some time to exit, and then 
                    // if it is still active, kill it.
                    workerThread.Join(1000);

                    // Abort is called only when ForceAbort is set; otherwise the worker keeps
                    // running if it has not exited within the second. Either way, no new worker
                    // starts in this call. A later call finds the event signaled and takes the
                    // start branch.
                    if (ForceAbort)
                        workerThread.Abort();
                }
                else
                {
                    // Reached while a worker is within its time limit, or when the limit is
                    // switched off by a TimeToKillThread of 0 or less.
                    Shared.Log.Debug((UseCloud ? ClientId : "") 
                        + " Another thread is running, not check if are task to execute");
                }
            }
            else
            {
                // Create the shutdown event.  This is a manual reset
                // event that is not signaled.
                m_shutdownEvent = new ManualResetEvent(false);
                // The event is replaced before the thread starts, so later calls see this fresh
                // unsignaled event and treat the worker as running.
                workerThread = new Thread(delegate ()
                {
                    // As a foreground thread, the worker keeps the process alive until
                    // executeTasks returns.
                    System.Threading.Thread.CurrentThread.IsBackground = false;
                    executeTasks();
                });
                // The apartment state has to be set before Start; changing it on a started thread
                // throws.
                workerThread.SetApartmentState(ApartmentState.STA);
                workerThread.Start();
                // Recorded after Start and read by the time-limit test on later calls.
                threadStarted = DateTime.Now;
            }
        }
    }

}
