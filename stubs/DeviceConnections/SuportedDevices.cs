// Stand-in for the factories of the terminal library (DeviceConnections.SuportedDevices), which
// is not available here. Each factory returns a DeviceConnection of its type, kept on the device
// folder devices/<id>/ beside the exe (see DeviceConnection). The arguments that only the vendor
// SDKs use (passwords, ports, serial numbers, modes, time zone corrections, card conversion) are
// accepted and not needed by the folder device.
//
// Which TimeTrackDevicesType each factory gives is not said by the service; the choice below
// follows the names: KMTronic -> URLDevice (the relay branch logs "device not KMTronic!"),
// ZkBio -> ZKbioDevice, ZkUniversal -> ZKUniversal, ZKInBio -> INBIO, SupremaUSB ->
// SupremaUSBDevice, BioEntry (W) -> SupremaWDevice, ZK USB v9 -> USBDevice (not polled), the
// other ZK, Anviz, Suprema, PC and mobile clocks to the work-code capable types.
namespace DeviceConnections
{
    public static class SuportedDevices
    {
        /// <summary>
        /// A ZK RFID (card) terminal on the network.
        /// </summary>
        public static DeviceConnection ZkRfidDevice(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.X419_SERIES, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK fingerprint terminal on the network (also the fingerprint and RFID model).
        /// </summary>
        public static DeviceConnection ZkBioDevice(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKbioDevice, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK iClock terminal on the network.
        /// </summary>
        public static DeviceConnection ZkIClockDevice(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.X990, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK iClock terminal with work codes on the network.
        /// </summary>
        public static DeviceConnection ZkIClockWorkCodeDevice(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.X990, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK fingerprint terminal read from a USB pen (SDK v9); it is never polled.
        /// </summary>
        public static DeviceConnection ZkUSBBioDevice(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.USBDevice, id, name, ip, enable,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// An Anviz terminal, identified by its numeric serial number.
        /// </summary>
        public static DeviceConnection AnvizConnector(
            string id, string name, string location, int pass, string ip, string ipServer,
            int timerIntervalAccess, int serialNumber, int timerInterval, int anvizMode,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.AC150_SERIES, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// An Anviz T50 terminal, identified by its device number.
        /// </summary>
        public static DeviceConnection AnvizConnectorT50(
            string id, string name, string location, int pass, string ip, string ipServer,
            int timerIntervalAccess, int number, int timerInterval, int anvizMode,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.AC150_SERIES, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema terminal attached by USB; it has no address.
        /// </summary>
        public static DeviceConnection SupremaUSBConnector(
            string id, string name, string location, bool isTimeDevice, bool isAccessDevice,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SupremaUSBDevice, id, name, "", true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema BioStation terminal.
        /// </summary>
        public static DeviceConnection SupremaConnector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SupremaDevice, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema BioLite terminal.
        /// </summary>
        public static DeviceConnection SupremaBioLiteConnector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SUPREMA, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A PC clock: the punch program on a workstation.
        /// </summary>
        public static DeviceConnection PCConnector(
            string id, string name, string location, string ip, string code, bool isTimeDevice,
            bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
            bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.EDUA, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK terminal with work codes (newer firmware) on the network.
        /// </summary>
        public static DeviceConnection ZkNewDevice(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.EFR01, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A T58 terminal on the network.
        /// </summary>
        public static DeviceConnection FKT58TConnector(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.EFR01, id, name, ip, enable,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK iFace (face) terminal on the network.
        /// </summary>
        public static DeviceConnection ZKiFaceConnector(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.X990, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema BioEntry (and BioEntry W) reader.
        /// </summary>
        public static DeviceConnection SupremaBioEntryConnector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SupremaWDevice, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema Xpass (and Xpass Slim) reader.
        /// </summary>
        public static DeviceConnection SupremaXpassConnector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SUPREMA, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK terminal of SDK v10 on the network.
        /// </summary>
        public static DeviceConnection ZkUSB_v10_Connector(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKUSBDevice, id, name, ip, enable,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A mobile clock: the punch app on a phone.
        /// </summary>
        public static DeviceConnection MobileConnector(
            string id, string name, string location, string ip, string code, bool isTimeDevice,
            bool isAccessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
            bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.EDUA, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema BioStation 2 terminal.
        /// </summary>
        public static DeviceConnection SupremaBiostation2Connector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SUPREMA, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK InBio access controller.
        /// The meaning of text, flag and value is not known; the only call passes "", false and 0.
        /// </summary>
        public static DeviceConnection ZKInBioConnector(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, string text, bool flag, bool isTimeDevice, bool isAccessDevice,
            bool deleteMovimentsAfterImport, int value, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.INBIO, id, name, ip, enable,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A KMTronic relay board driven over HTTP (sirens and doors).
        /// </summary>
        public static DeviceConnection KMTronicConector(
            string id, string name, string location, string ip, int port, bool enable, string login,
            string password, bool isTimeDevice, bool isAccessDevice,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.URLDevice, id, name, ip, enable,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema terminal with firmware 2.
        /// </summary>
        public static DeviceConnection SupremaFirmware2Connector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SupremaDevice, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A ZK terminal through the universal (PULL) SDK; it can read a window of its log.
        /// </summary>
        public static DeviceConnection ZkUniversalConnector(
            string id, string name, string location, int pass, string ip, int port, bool enable,
            int number, bool isTimeDevice, bool isAccessDevice, bool isAdms, string serialNumber,
            bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion,
            bool needSentTwoCards, int numberToAddTwoCards, bool useGroups,
            int addHoursInDaylightSavings, int timezone, int addValueInSummerTime,
            bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.ZKUniversal, id, name, ip, enable,
                isTimeDevice, isAdms, deleteMovimentsAfterImport);
        }

        /// <summary>
        /// A Suprema FaceStation terminal.
        /// </summary>
        public static DeviceConnection SupremaFaceStationConnector(
            string id, string name, string location, uint serialNumber, string ip, int port,
            int timerInterval, int supremaMode, SupremaServer.SupremaServer server,
            bool isTimeDevice, bool isAccessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards,
            int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int timezone,
            int addValueInSummerTime, bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice)
        {
            return new DeviceConnection(DeviceConnection.TimeTrackDevicesType.SUPREMA, id, name, ip, true,
                isTimeDevice, false, deleteMovimentsAfterImport);
        }
    }
}
