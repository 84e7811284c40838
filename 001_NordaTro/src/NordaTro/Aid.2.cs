/*
 * Turns hardware-inventory XML into objects: wrapper classes for base boards, disk drives and
 * network adapters walk the children of their wrapper element, and one child class per device
 * copies a single element's attributes into string properties. Each wrapper constructor expects
 * the reader on its opening element, reads forward, builds a child for every element whose name
 * starts with the expected prefix, and returns at the first end tag. Child constructors never move
 * the reader, so the wrapper's next Read continues after that element. Any other node type or
 * element name throws, and every value stays a raw string, null when its attribute is absent.
 */
using System;
using System.Collections.Generic;

namespace NordaTro
{
    /// <summary>
    /// Holds one processor element's attributes as text; nothing is parsed or checked, so speeds,
    /// widths and counts stay strings and a missing attribute leaves its property null.
    /// </summary>
    class Win32_ProcessorChild
    {
        /// <summary>
        /// The part of the element name after its nine-character prefix, so Processor0 yields "0"
        /// and Processor12 yields "12".
        /// </summary>
        private string m_ProcessorNumber;
        public string ProcessorNumber
        { get { return m_ProcessorNumber; } set { m_ProcessorNumber = value; } }

        private string m_AddressWidth;
        public string AddressWidth
        { get { return m_AddressWidth; } set { m_AddressWidth = value; } }

        private string m_Architecture;
        public string Architecture
        { get { return m_Architecture; } set { m_Architecture = value; } }

        private string m_Caption;
        public string Caption
        { get { return m_Caption; } set { m_Caption = value; } }

        private string m_DataWidth;
        public string DataWidth
        { get { return m_DataWidth; } set { m_DataWidth = value; } }

        private string m_Description;
        public string Description
        { get { return m_Description; } set { m_Description = value; } }

        private string m_DeviceID;
        public string DeviceID
        { get { return m_DeviceID; } set { m_DeviceID = value; } }

        private string m_Family;
        public string Family
        { get { return m_Family; } set { m_Family = value; } }

        private string m_L2CacheSize;
        public string L2CacheSize
        { get { return m_L2CacheSize; } set { m_L2CacheSize = value; } }

        private string m_L2CacheSpeed;
        public string L2CacheSpeed
        { get { return m_L2CacheSpeed; } set { m_L2CacheSpeed = value; } }

        private string m_L3CacheSize;
        public string L3CacheSize
        { get { return m_L3CacheSize; } set { m_L3CacheSize = value; } }

        private string m_L3CacheSpeed;
        public string L3CacheSpeed
        { get { return m_L3CacheSpeed; } set { m_L3CacheSpeed = value; } }

        private string m_Level;
        public string Level
        { get { return m_Level; } set { m_Level = value; } }

        private string m_Manufacturer;
        public string Manufacturer
        { get { return m_Manufacturer; } set { m_Manufacturer = value; } }

        /// <summary>
        /// Stored exactly as written in the attribute; anything that compares or sorts clock speeds
        /// has to parse the text first.
        /// </summary>
        private string m_MaxClockSpeed;
        public string MaxClockSpeed
        { get { return m_MaxClockSpeed; } set { m_MaxClockSpeed = value; } }

        private string m_Name;
        public string Name
        { get { return m_Name; } set { m_Name = value; } }

        private string m_NumberOfCores;
        public string NumberOfCores
        { get { return m_NumberOfCores; } set { m_NumberOfCores = value; } }

        private string m_NumberOfLogicalProcessors;
        public string NumberOfLogicalProcessors
        { get { return m_NumberOfLogicalProcessors; } set { m_NumberOfLogicalProcessors = value; } }

        /// <summary>
        /// Copied verbatim with no trimming or case change, so a match against another source must
        /// agree on the exact text.
        /// </summary>
        private string m_ProcessorId;
        public string ProcessorId
        { get { return m_ProcessorId; } set { m_ProcessorId = value; } }

        private string m_ProcessorType;
        public string ProcessorType
        { get { return m_ProcessorType; } set { m_ProcessorType = value; } }

        private string m_Revision;
        public string Revision
        { get { return m_Revision; } set { m_Revision = value; } }

        private string m_Role;
        public string Role
        { get { return m_Role; } set { m_Role = value; } }

        private string m_SocketDesignation;
        public string SocketDesignation
        { get { return m_SocketDesignation; } set { m_SocketDesignation = value; } }

        private string m_Stepping;
        public string Stepping
        { get { return m_Stepping; } set { m_Stepping = value; } }

        private string m_UniqueId;
        public string UniqueId
        { get { return m_UniqueId; } set { m_UniqueId = value; } }

        private string m_Version;
        public string Version
        { get { return m_Version; } set { m_Version = value; } }

        /// <summary>
        /// Only attributes of the current node are read and Read is never called, so the reader is
        /// left on the same element. Substring(9) throws ArgumentOutOfRangeException for a name
        /// shorter than nine characters, and a name of exactly nine gives an empty number.
        /// </summary>
        public Win32_ProcessorChild(System.Xml.XmlReader xr)
        {
            //xr should be pointing to the Processorx
            m_ProcessorNumber = xr.Name.Substring(9);
            // GetAttribute returns null for an absent attribute, so each assignment tolerates
            // missing data; attribute names are matched case-sensitively.
            m_AddressWidth = xr.GetAttribute("AddressWidth");
            m_Architecture = xr.GetAttribute("Architecture");
            m_Caption = xr.GetAttribute("Caption");
            m_DataWidth = xr.GetAttribute("DataWidth");
            m_Description = xr.GetAttribute("Description");
            m_DeviceID = xr.GetAttribute("DeviceID");
            m_Family = xr.GetAttribute("Family");
            m_L2CacheSize = xr.GetAttribute("L2CacheSize");
            m_L2CacheSpeed = xr.GetAttribute("L2CacheSpeed");
            m_L3CacheSize = xr.GetAttribute("L3CacheSize");
            m_L3CacheSpeed = xr.GetAttribute("L3CacheSpeed");
            m_Level = xr.GetAttribute("Level");
            m_Manufacturer = xr.GetAttribute("Manufacturer");
            m_MaxClockSpeed = xr.GetAttribute("MaxClockSpeed");
            m_Name = xr.GetAttribute("Name");
            m_NumberOfCores = xr.GetAttribute("NumberOfCores");
            m_NumberOfLogicalProcessors = xr.GetAttribute("NumberOfLogicalProcessors");
            m_ProcessorId = xr.GetAttribute("ProcessorId");
            m_ProcessorType = xr.GetAttribute("ProcessorType");
            m_Revision = xr.GetAttribute("Revision");
            m_Role = xr.GetAttribute("Role");
            m_SocketDesignation = xr.GetAttribute("SocketDesignation");
            m_Stepping = xr.GetAttribute("Stepping");
            m_UniqueId = xr.GetAttribute("UniqueId");
            m_Version = xr.GetAttribute("Version");
        }
    }

    /// <summary>
    /// Gathers the BaseBoard elements under one Win32_BaseBoard wrapper, in document order.
    /// </summary>
    class Win32_BaseBoard
    {
        /// <summary>
        /// Starts as an empty list, so a wrapper with no children yields an empty list rather than
        /// null; the setter can replace it outright.
        /// </summary>
        private List<Win32_BaseBoardChild> m_Win32BaseBoards = new List<Win32_BaseBoardChild>();
        public List<Win32_BaseBoardChild> Win32BaseBoards
        { get { return m_Win32BaseBoards; } set { m_Win32BaseBoards = value; } }

        /// <summary>
        /// Call with the reader on the Win32_BaseBoard start element, so the first Read lands on
        /// its first child or on its end tag.
        /// </summary>
        public Win32_BaseBoard(System.Xml.XmlReader xr)
        {
            // If the input runs out before the closing tag, Read returns false and the constructor
            // returns with the children collected so far and no error.
            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    // The first end tag ends the walk. Because children are read from attributes
                    // alone, a child written with its own closing tag, such as
                    // <BaseBoard0></BaseBoard0>, reaches here named BaseBoard0 and throws, so
                    // children must be empty elements.
                    case System.Xml.XmlNodeType.EndElement:
                        if (xr.Name != "Win32_BaseBoard")
                        {
                            throw new System.Exception("Bad XML - Expected Win32_BaseBoard EndElement");
                        }
                        return;
                    case System.Xml.XmlNodeType.Element:
                        // Only the prefix is checked: BaseBoard0, BaseBoard7 and BaseBoardX are
                        // all accepted, and two elements with the same number are both kept.
                        if (xr.Name.StartsWith("BaseBoard"))
                        {
                            // The child copies the current element's attributes without advancing
                            // the reader, so the loop's next Read moves past this element.
                            Win32_BaseBoardChild win32BaseBoardChild = new Win32_BaseBoardChild(xr);
                            m_Win32BaseBoards.Add(win32BaseBoardChild);
                        }
                        else
                        {
                            throw new System.Exception("Bad XML - Expected BaseBoardx Element");
                        }
                        break;
                    // Whitespace nodes are skipped; a reader created with IgnoreWhitespace never
                    // produces them.
                    case System.Xml.XmlNodeType.Whitespace:
                        break;
                    // Text, comments, CDATA, processing instructions and significant whitespace
                    // all fall through to here and stop the parse with an exception naming the
                    // node.
                    default:
                        throw new System.Exception("Bad XML in Win32_BaseBoard - Unexpected NodeType: " + xr.Name + " (" + xr.NodeType + ")");
                }
            }
        }
    }

    /// <summary>
    /// One base board element's attributes as text; a missing attribute leaves its property null.
    /// </summary>
    class Win32_BaseBoardChild
    {
        /// <summary>
        /// "BaseBoard" is nine characters, so BaseBoard2 yields "2".
        /// </summary>
        private string m_BoardNumber;
        public string BoardNumber
        { get { return m_BoardNumber; } set { m_BoardNumber = value; } }

        private string m_Caption;
        public string Caption
        { get { return m_Caption; } set { m_Caption = value; } }

        private string m_Description;
        public string Description
        { get { return m_Description; } set { m_Description = value; } }

        private string m_Manufacturer;
        public string Manufacturer
        { get { return m_Manufacturer; } set { m_Manufacturer = value; } }

        private string m_Model;
        public string Model
        { get { return m_Model; } set { m_Model = value; } }

        private string m_Name;
        public string Name
        { get { return m_Name; } set { m_Name = value; } }

        private string m_OtherIdentifyingInfo;
        public string OtherIdentifyingInfo
        { get { return m_OtherIdentifyingInfo; } set { m_OtherIdentifyingInfo = value; } }

        private string m_PartNumber;
        public string PartNumber
        { get { return m_PartNumber; } set { m_PartNumber = value; } }

        private string m_Product;
        public string Product
        { get { return m_Product; } set { m_Product = value; } }

        /// <summary>
        /// Kept as the raw attribute text, including any padding spaces it carries.
        /// </summary>
        private string m_SerialNumber;
        public string SerialNumber
        { get { return m_SerialNumber; } set { m_SerialNumber = value; } }

        private string m_SKU;
        public string SKU
        { get { return m_SKU; } set { m_SKU = value; } }

        private string m_Tag;
        public string Tag
        { get { return m_Tag; } set { m_Tag = value; } }

        private string m_Version;
        public string Version
        { get { return m_Version; } set { m_Version = value; } }

        /// <summary>
        /// Reads attributes of the current node only and leaves the reader in place. The wrapper
        /// has already checked the BaseBoard prefix, so Substring(9) cannot throw on that path.
        /// </summary>
        public Win32_BaseBoardChild(System.Xml.XmlReader xr)
        {
            //xr should be pointing to the BaseBoardx
            m_BoardNumber = xr.Name.Substring(9);
            m_Caption = xr.GetAttribute("Caption");
            m_Description = xr.GetAttribute("Description");
            m_Manufacturer = xr.GetAttribute("Manufacturer");
            m_Model = xr.GetAttribute("Model");
            m_Name = xr.GetAttribute("Name");
            m_OtherIdentifyingInfo = xr.GetAttribute("OtherIdentifyingInfo");
            m_PartNumber = xr.GetAttribute("PartNumber");
            m_Product = xr.GetAttribute("Product");
            m_SerialNumber = xr.GetAttribute("SerialNumber");
            m_SKU = xr.GetAttribute("SKU");
            m_Tag = xr.GetAttribute("Tag");
            m_Version = xr.GetAttribute("Version");
        }
    }

    /// <summary>
    /// Gathers the DiskDrive elements under one Win32_DiskDrive wrapper, in document order.
    /// </summary>
    class Win32_DiskDrive
    {
        /// <summary>
        /// Empty until the constructor adds children, never null unless the setter assigns null.
        /// </summary>
        private List<Win32_DiskDriveChild> m_Win32DiskDrives = new List<Win32_DiskDriveChild>();
        public List<Win32_DiskDriveChild> Win32DiskDrives
        { get { return m_Win32DiskDrives; } set { m_Win32DiskDrives = value; } }

        /// <summary>
        /// Call with the reader on the Win32_DiskDrive start element; the walk follows the same
        /// rules as the base board wrapper.
        /// </summary>
        public Win32_DiskDrive(System.Xml.XmlReader xr)
        {
            // Running out of input before the end tag returns quietly with a partial list.
            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    // Any end tag other than Win32_DiskDrive throws, so each DiskDrive element has
                    // to be empty, with no closing tag of its own.
                    case System.Xml.XmlNodeType.EndElement:
                        if (xr.Name != "Win32_DiskDrive")
                        {
                            throw new System.Exception("Bad XML - Expected Win32_DiskDrive EndElement");
                        }
                        return;
                    case System.Xml.XmlNodeType.Element:
                        // Prefix check only; DiskDrive0 and DiskDrive1 are both accepted, in
                        // whatever order they appear.
                        if (xr.Name.StartsWith("DiskDrive"))
                        {
                            Win32_DiskDriveChild win32DiskDrive = new Win32_DiskDriveChild(xr);
                            m_Win32DiskDrives.Add(win32DiskDrive);
                        }
                        else
                        {
                            throw new System.Exception("Bad XML - Expected DiskDrivex Element");
                        }
                        break;
                    // Skipped, as in the base board walk.
                    case System.Xml.XmlNodeType.Whitespace:
                        break;
                    // Every node type not handled above aborts the parse, with the node's name and
                    // type in the message.
                    default:
                        throw new System.Exception("Bad XML in Win32_DiskDrive - Unexpected NodeType: " + xr.Name + " (" + xr.NodeType + ")");
                }
            }
        }
    }

    /// <summary>
    /// One disk drive element's attributes as text; geometry and size values are not converted to
    /// numbers.
    /// </summary>
    class Win32_DiskDriveChild
    {
        /// <summary>
        /// "DiskDrive" is nine characters, so DiskDrive1 yields "1".
        /// </summary>
        private string m_DiskDriveNumber;
        public string DiskDriveNumber
        { get { return m_DiskDriveNumber; } set { m_DiskDriveNumber = value; } }

        private string m_BytesPerSector;
        public string BytesPerSector
        { get { return m_BytesPerSector; } set { m_BytesPerSector = value; } }

        private string m_Caption;
        public string Caption
        { get { return m_Caption; } set { m_Caption = value; } }

        private string m_Description;
        public string Description
        { get { return m_Description; } set { m_Description = value; } }

        private string m_DeviceID;
        public string DeviceID
        { get { return m_DeviceID; } set { m_DeviceID = value; } }

        private string m_FirmwareRevision;
        public string FirmwareRevision
        { get { return m_FirmwareRevision; } set { m_FirmwareRevision = value; } }

        private string m_Index;
        public string Index
        { get { return m_Index; } set { m_Index = value; } }

        private string m_InterfaceType;
        public string InterfaceType
        { get { return m_InterfaceType; } set { m_InterfaceType = value; } }

        private string m_Manufacturer;
        public string Manufacturer
        { get { return m_Manufacturer; } set { m_Manufacturer = value; } }

        private string m_MediaType;
        public string MediaType
        { get { return m_MediaType; } set { m_MediaType = value; } }

        private string m_Model;
        public string Model
        { get { return m_Model; } set { m_Model = value; } }

        private string m_Name;
        public string Name
        { get { return m_Name; } set { m_Name = value; } }

        private string m_Partitions;
        public string Partitions
        { get { return m_Partitions; } set { m_Partitions = value; } }

        private string m_PNPDeviceID;
        public string PNPDeviceID
        { get { return m_PNPDeviceID; } set { m_PNPDeviceID = value; } }

        private string m_SCSIBus;
        public string SCSIBus
        { get { return m_SCSIBus; } set { m_SCSIBus = value; } }

        private string m_SCSILogicalUnit;
        public string SCSILogicalUnit
        { get { return m_SCSILogicalUnit; } set { m_SCSILogicalUnit = value; } }

        private string m_SCSIPort;
        public string SCSIPort
        { get { return m_SCSIPort; } set { m_SCSIPort = value; } }

        private string m_SCSITargetId;
        public string SCSITargetId
        { get { return m_SCSITargetId; } set { m_SCSITargetId = value; } }

        private string m_SectorsPerTrack;
        public string SectorsPerTrack
        { get { return m_SectorsPerTrack; } set { m_SectorsPerTrack = value; } }

        private string m_SerialNumber;
        public string SerialNumber
        { get { return m_SerialNumber; } set { m_SerialNumber = value; } }

        private string m_Signature;
        public string Signature
        { get { return m_Signature; } set { m_Signature = value; } }

        /// <summary>
        /// Since no numeric conversion happens, any text is accepted here, including byte counts
        /// too large for a 32-bit integer.
        /// </summary>
        private string m_Size;
        public string Size
        { get { return m_Size; } set { m_Size = value; } }

        private string m_TotalCylinders;
        public string TotalCylinders
        { get { return m_TotalCylinders; } set { m_TotalCylinders = value; } }

        private string m_TotalHeads;
        public string TotalHeads
        { get { return m_TotalHeads; } set { m_TotalHeads = value; } }

        private string m_TotalSectors;
        public string TotalSectors
        { get { return m_TotalSectors; } set { m_TotalSectors = value; } }

        private string m_TotalTracks;
        public string TotalTracks
        { get { return m_TotalTracks; } set { m_TotalTracks = value; } }

        private string m_TracksPerCylinder;
        public string TracksPerCylinder
        { get { return m_TracksPerCylinder; } set { m_TracksPerCylinder = value; } }


        /// <summary>
        /// Reads attributes of the current node only, leaving the reader in place. Substring(9)
        /// strips the DiskDrive prefix that the wrapper has already checked.
        /// </summary>
        public Win32_DiskDriveChild(System.Xml.XmlReader xr)
        {
            //xr should be pointing to the DiskDrivex
            m_DiskDriveNumber = xr.Name.Substring(9);
            m_BytesPerSector = xr.GetAttribute("BytesPerSector");
            m_Caption = xr.GetAttribute("Caption");
            m_Description = xr.GetAttribute("Description");
            m_DeviceID = xr.GetAttribute("DeviceID");
            m_FirmwareRevision = xr.GetAttribute("FirmwareRevision");
            m_Index = xr.GetAttribute("Index");
            m_InterfaceType = xr.GetAttribute("InterfaceType");
            m_Manufacturer = xr.GetAttribute("Manufacturer");
            m_MediaType = xr.GetAttribute("MediaType");
            m_Model = xr.GetAttribute("Model");
            m_Name = xr.GetAttribute("Name");
            m_Partitions = xr.GetAttribute("Partitions");
            m_PNPDeviceID = xr.GetAttribute("PNPDeviceID");
            m_SCSIBus = xr.GetAttribute("SCSIBus");
            m_SCSILogicalUnit = xr.GetAttribute("SCSILogicalUnit");
            m_SCSIPort = xr.GetAttribute("SCSIPort");
            m_SCSITargetId = xr.GetAttribute("SCSITargetId");
            m_SectorsPerTrack = xr.GetAttribute("SectorsPerTrack");
            m_SerialNumber = xr.GetAttribute("SerialNumber");
            m_Signature = xr.GetAttribute("Signature");
            m_Size = xr.GetAttribute("Size");
            m_TotalCylinders = xr.GetAttribute("TotalCylinders");
            m_TotalHeads = xr.GetAttribute("TotalHeads");
            m_TotalSectors = xr.GetAttribute("TotalSectors");
            m_TotalTracks = xr.GetAttribute("TotalTracks");
            m_TracksPerCylinder = xr.GetAttribute("TracksPerCylinder");
        }
    }

    /// <summary>
    /// Gathers the NetworkAdapter elements under one Win32_NetworkAdapter wrapper, in document
    /// order.
    /// </summary>
    class Win32_NetworkAdapter
    {
        /// <summary>
        /// Empty until the constructor adds children; a wrapper with no adapters yields an empty
        /// list.
        /// </summary>
        private List<Win32_NetworkAdapterChild> m_Win32NetworkAdapters = new List<Win32_NetworkAdapterChild>();
        public List<Win32_NetworkAdapterChild> Win32NetworkAdapters
        { get { return m_Win32NetworkAdapters; } set { m_Win32NetworkAdapters = value; } }

        /// <summary>
        /// Call with the reader on the Win32_NetworkAdapter start element; returns at the first end
        /// tag.
        /// </summary>
        public Win32_NetworkAdapter(System.Xml.XmlReader xr)
        {
            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    case System.Xml.XmlNodeType.EndElement:
                        // An end tag with another name, such as a NetworkAdapter0 closing tag,
                        // throws, so adapter elements must be empty.
                        if (xr.Name != "Win32_NetworkAdapter")
                        {
                            throw new System.Exception("Bad XML - Expected Win32_NetworkAdapter EndElement");
                        }
                        return;
                    case System.Xml.XmlNodeType.Element:
                        // Prefix check only; NetworkAdapter0 and NetworkAdapter3 both pass, and
                        // duplicate numbers are both kept.
                        if (xr.Name.StartsWith("NetworkAdapter"))
                        {
                            Win32_NetworkAdapterChild win32NetworkAdapter = new Win32_NetworkAdapterChild(xr);
                            m_Win32NetworkAdapters.Add(win32NetworkAdapter);
                        }
                        else
                        {
                            throw new System.Exception("Bad XML - Expected NetworkAdapterx Element");
                        }
                        break;
                    case System.Xml.XmlNodeType.Whitespace:
                        break;
                    default:
                        // Anything other than an element, an end tag or whitespace stops the parse
                        // here.
                        throw new System.Exception("Bad XML in Win32_NetworkAdapter - Unexpected NodeType: " + xr.Name + " (" + xr.NodeType + ")");
                }
            }
        }
    }

    /// <summary>
    /// One network adapter element's attributes as text; a missing attribute leaves its property
    /// null.
    /// </summary>
    class Win32_NetworkAdapterChild
    {

        /// <summary>
        /// "NetworkAdapter" is fourteen characters, so NetworkAdapter3 yields "3" and
        /// NetworkAdapter10 yields "10".
        /// </summary>
        private string m_NetworkAdapterNumber;
        public string NetworkAdapterNumber
        { get { return m_NetworkAdapterNumber; } set { m_NetworkAdapterNumber = value; } }

        private string m_AdapterType;
        public string AdapterType
        { get { return m_AdapterType; } set { m_AdapterType = value; } }

        private string m_AdapterTypeId;
        public string AdapterTypeId
        { get { return m_AdapterTypeId; } set { m_AdapterTypeId = value; } }

        private string m_Caption;
        public string Caption
        { get { return m_Caption; } set { m_Caption = value; } }

        private string m_Description;
        public string Description
        { get { return m_Description; } set { m_Description = value; } }

        private string m_DeviceID;
        public string DeviceID
        { get { return m_DeviceID; } set { m_DeviceID = value; } }

        private string m_GUID;
        public string GUID
        { get { return m_GUID; } set { m_GUID = value; } }

        private string m_Installed;
        public string Installed
        { get { return m_Installed; } set { m_Installed = value; } }

        /// <summary>
        /// Stored in whatever separator and case the attribute uses; no normalisation is applied.
        /// </summary>
        private string m_MACAddress;
        public string MACAddress
        { get { return m_MACAddress; } set { m_MACAddress = value; } }

        private string m_Manufacturer;
        public string Manufacturer
        { get { return m_Manufacturer; } set { m_Manufacturer = value; } }

        private string m_Name;
        public string Name
        { get { return m_Name; } set { m_Name = value; } }

        private string m_PhysicalAdapter;
        public string PhysicalAdapter
        { get { return m_PhysicalAdapter; } set { m_PhysicalAdapter = value; } }

        private string m_PNPDeviceID;
        public string PNPDeviceID
        { get { return m_PNPDeviceID; } set { m_PNPDeviceID = value; } }

        private string m_ProductName;
        public string ProductName
        { get { return m_ProductName; } set { m_ProductName = value; } }

        /// <summary>
        /// Reads attributes of the current node only and never advances the reader. Substring(14)
        /// strips the NetworkAdapter prefix that the wrapper has already checked.
        /// </summary>
        public Win32_NetworkAdapterChild(System.Xml.XmlReader xr)
        {
            //xr should be pointing to the NetworkAdapterx
            m_NetworkAdapterNumber = xr.Name.Substring(14);
            m_AdapterType = xr.GetAttribute("AdapterType");
            m_AdapterTypeId = xr.GetAttribute("AdapterTypeId");
            m_Caption = xr.GetAttribute("Caption");
            m_Description = xr.GetAttribute("Description");
            m_DeviceID = xr.GetAttribute("DeviceID");
            m_GUID = xr.GetAttribute("GUID");
            m_Installed = xr.GetAttribute("Installed");
            m_MACAddress = xr.GetAttribute("MACAddress");
            m_Manufacturer = xr.GetAttribute("Manufacturer");
            m_Name = xr.GetAttribute("Name");
            m_PhysicalAdapter = xr.GetAttribute("PhysicalAdapter");
            m_PNPDeviceID = xr.GetAttribute("PNPDeviceID");
            // The last attribute copied; any attribute of the element not named in this
            // constructor is ignored.
            m_ProductName = xr.GetAttribute("ProductName");
        }
    }


}
