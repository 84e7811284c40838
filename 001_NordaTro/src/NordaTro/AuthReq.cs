/*
 * Builds an in-memory licence request from an XmlReader placed before or on the AuthReq element.
 * The AuthReq constructor pulls nodes one at a time and copies its five attributes. For each child
 * element it passes the shared reader to a section constructor. A section either copies its own
 * attributes and leaves the reader where it was, or reads on to its own end tag; AuthReq's loop
 * then resumes from there. Parsing stops at the AuthReq end tag, at an empty AuthReq element, or
 * when the reader runs out. An unexpected element, end tag or node kind throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace NordaTro
{
    /// <summary>
    /// The licence body:
    /// &lt;AuthReq Alpha Beta Gamma Delta Epsilon&gt; with LicenseKey, Windows, Win32_Processor,
    /// Win32_BaseBoard, Win32_DiskDrive, Win32_NetworkAdapter and DefaultUser inside.
    /// </summary>
    class AuthReq
    {
        /// <summary>
        /// The five request attributes are copied verbatim as strings; GetAttribute yields null for
        /// an absent one, so each of these may be null.
        /// </summary>
        private string m_Alpha;
        public string Alpha
        { get { return m_Alpha; } set { m_Alpha = value; } }

        private string m_Beta;
        public string Beta
        { get { return m_Beta; } set { m_Beta = value; } }

        private string m_Gamma;
        public string Gamma
        { get { return m_Gamma; } set { m_Gamma = value; } }

        private string m_Delta;
        public string Delta
        { get { return m_Delta; } set { m_Delta = value; } }

        private string m_Epsilon;
        public string Epsilon
        { get { return m_Epsilon; } set { m_Epsilon = value; } }

        /// <summary>
        /// Section objects stay null until their element is read, so a request without a LicenseKey
        /// child leaves this null.
        /// </summary>
        private LicenseKey m_LicenseKey;
        public LicenseKey LicenseKey
        { get { return m_LicenseKey; } set { m_LicenseKey = value; } }

        private Windows m_Windows;
        public Windows Windows
        { get { return m_Windows; } set { m_Windows = value; } }

        private Win32_Processor m_Win32_Processor;
        public Win32_Processor Win32_Processor
        { get { return m_Win32_Processor; } set { m_Win32_Processor = value; } }

        private Win32_BaseBoard m_Win32_BaseBoard;
        public Win32_BaseBoard Win32_BaseBoard
        { get { return m_Win32_BaseBoard; } set { m_Win32_BaseBoard = value; } }

        private Win32_DiskDrive m_Win32_DiskDrive;
        public Win32_DiskDrive Win32_DiskDrive
        { get { return m_Win32_DiskDrive; } set { m_Win32_DiskDrive = value; } }

        private Win32_NetworkAdapter m_Win32_NetworkAdapter;
        public Win32_NetworkAdapter Win32_NetworkAdapter
        { get { return m_Win32_NetworkAdapter; } set { m_Win32_NetworkAdapter = value; } }

        private DefaultUser m_DefaultUser;
        public DefaultUser DefaultUser
        { get { return m_DefaultUser; } set { m_DefaultUser = value; } }

        /// <summary>
        /// Returns with the caller's reader on &lt;/AuthReq&gt;, or just past an empty
        /// &lt;AuthReq/&gt;, so the caller can continue from there. Every section constructor reads
        /// from this same reader, so where each one stops is where this loop picks up.
        /// </summary>
        public AuthReq(XmlReader xr)
        {
            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    // The only end tag this loop should meet is its own. Example: <LicenseKey
                    // ...></LicenseKey> written with a separate end tag makes LicenseKey return
                    // while still on its start tag, so the next Read lands on </LicenseKey> here
                    // and throws. LicenseKey, Windows and DefaultUser must therefore be written as
                    // empty elements.
                    case XmlNodeType.EndElement:
                        if (xr.Name != "AuthReq")
                        {
                            throw new Exception("Bad XML - Expected AuthReq EndElement");
                        }
                        return;
                    case XmlNodeType.Element:
                        // A section left empty (<Win32_BaseBoard/>) stays null.
                        bool empty = xr.IsEmptyElement;
                        switch (xr.Name)
                        {
                            case "AuthReq":
                                m_Alpha = xr.GetAttribute("Alpha");
                                m_Beta = xr.GetAttribute("Beta");
                                m_Gamma = xr.GetAttribute("Gamma");
                                m_Delta = xr.GetAttribute("Delta");
                                m_Epsilon = xr.GetAttribute("Epsilon");
                                // <AuthReq .../> produces no EndElement node, so without this
                                // return the loop would keep reading past the request into
                                // whatever follows.
                                if (empty) return;
                                break;
                            // LicenseKey, Windows and DefaultUser are built whether or not the
                            // element is empty; their constructors only copy attributes and never
                            // move the reader.
                            case "LicenseKey":
                                m_LicenseKey = new LicenseKey(xr);
                                break;
                            case "Windows":
                                m_Windows = new Windows(xr);
                                break;
                            // The four Win32 sections are built only for non-empty elements.
                            // Win32_Processor reads on to its own end tag, and <Win32_Processor/>
                            // has none, so it would read into the nodes that follow and throw.
                            case "Win32_Processor":
                                if (!empty) m_Win32_Processor = new Win32_Processor(xr);
                                break;
                            case "Win32_BaseBoard":
                                if (!empty) m_Win32_BaseBoard = new Win32_BaseBoard(xr);
                                break;
                            case "Win32_DiskDrive":
                                if (!empty) m_Win32_DiskDrive = new Win32_DiskDrive(xr);
                                break;
                            case "Win32_NetworkAdapter":
                                if (!empty) m_Win32_NetworkAdapter = new Win32_NetworkAdapter(xr);
                                break;
                            case "DefaultUser":
                                m_DefaultUser = new DefaultUser(xr);
                                break;
                            // Any child not named above aborts the whole request; the string
                            // switch is case-sensitive, so <licensekey> is rejected too.
                            default:
                                throw new Exception("Bad XML in AuthReq - Unexpected Element: " + xr.Name);
                        }
                        break;
                    // A declaration and whitespace between elements are skipped; comments, text,
                    // CDATA and processing instructions fall to the default case and throw.
                    case XmlNodeType.XmlDeclaration:
                    case XmlNodeType.Whitespace:
                        break;
                    default:
                        throw new Exception("Bad XML in AuthReq - Unexpected NodeType: " + xr.Name + " (" + xr.NodeType + ")");
                }
            }
        }
    }

    /// <summary>
    /// Keeps the key's details, dates included, as raw attribute strings; nothing here parses or
    /// checks them.
    /// </summary>
    class LicenseKey
    {
        private string m_ProductId;
        public string ProductId
        { get { return m_ProductId; } set { m_ProductId = value; } }

        private string m_DateIssued;
        public string DateIssued
        { get { return m_DateIssued; } set { m_DateIssued = value; } }

        private string m_ExpirationDate;
        public string ExpirationDate
        { get { return m_ExpirationDate; } set { m_ExpirationDate = value; } }

        private string m_DateOfLastUse;
        public string DateOfLastUse
        { get { return m_DateOfLastUse; } set { m_DateOfLastUse = value; } }

        private string m_KeyGuid;
        public string KeyGuid
        { get { return m_KeyGuid; } set { m_KeyGuid = value; } }

        private string m_LicenseStringIssued;
        public string LicenseStringIssued
        { get { return m_LicenseStringIssued; } set { m_LicenseStringIssued = value; } }

        public LicenseKey(XmlReader xr)
        {
            //xr should be pointing to the LicenseKey
            m_ProductId = xr.GetAttribute("ProductId");
            m_DateIssued = xr.GetAttribute("DateIssued");
            m_ExpirationDate = xr.GetAttribute("ExpirationDate");
            m_DateOfLastUse = xr.GetAttribute("DateOfLastUse");
            m_KeyGuid = xr.GetAttribute("KeyGuid");
            m_LicenseStringIssued = xr.GetAttribute("LicenseStringIssued");
        }
    }

    class Windows
    {
        private string m_OSVersion;
        public string OSVersion
        { get { return m_OSVersion; } set { m_OSVersion = value; } }

        private string m_ProductId;
        public string ProductId
        { get { return m_ProductId; } set { m_ProductId = value; } }

        public Windows(XmlReader xr)
        {
            //xr should be pointing to the Windows
            m_OSVersion = xr.GetAttribute("OSVersion");
            m_ProductId = xr.GetAttribute("ProductId");
        }
    }

    /// <summary>
    /// Collects one Win32_ProcessorChild per child element, in document order.
    /// </summary>
    class Win32_Processor
    {
        private List<Win32_ProcessorChild> m_Win32Processors = new List<Win32_ProcessorChild>();
        public List<Win32_ProcessorChild> Win32Processors
        { get { return m_Win32Processors; } set { m_Win32Processors = value; } }

        /// <summary>
        /// Entered with the reader on a non-empty &lt;Win32_Processor&gt; start tag; returns with
        /// it on the matching end tag, which is what lets AuthReq's loop carry on.
        /// </summary>
        public Win32_Processor(XmlReader xr)
        {
            while (xr.Read())
            {
                switch (xr.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (xr.Name != "Win32_Processor")
                        {
                            throw new Exception("Bad XML - Expected Win32_Processor EndElement");
                        }
                        return;
                    case XmlNodeType.Element:
                        // A prefix test, so <Processor>, <Processor12> and <ProcessorX> are all
                        // accepted; any other child name throws.
                        if (xr.Name.StartsWith("Processor"))
                        {
                            Win32_ProcessorChild win32ProcessorChild = new Win32_ProcessorChild(xr);
                            m_Win32Processors.Add(win32ProcessorChild);
                        }
                        else
                        {
                            throw new Exception("Bad XML - Expected Processorx Element");
                        }
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    default:
                        throw new Exception("Bad XML in Win32_Processor - Unexpected NodeType: " + xr.Name + " (" + xr.NodeType + ")");
                }
            }
        }
    }

    /// <summary>
    /// Email and Password are taken straight from the element's attributes, either being null when
    /// absent; the reader is not moved, so the element must be empty.
    /// </summary>
    class DefaultUser
    {
        private string m_Email;
        public string Email
        { get { return m_Email; } set { m_Email = value; } }

        private string m_Password;
        public string Password
        { get { return m_Password; } set { m_Password = value; } }

        public DefaultUser(XmlReader xr)
        {
            //xr should be pointing to the DefaultUser
            m_Email = xr.GetAttribute("Email");
            m_Password = xr.GetAttribute("Password");
        }
    }
}
