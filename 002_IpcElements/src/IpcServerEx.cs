/*
 * Holds a runtime server entry with a service name, URL and auto-connect flag, plus a static
 * dictionary of such entries keyed by name. FromIpcServerDefinition copies the three fields of an
 * XML-loaded IpcServer into a new instance. The two-argument constructor sets the name and URL and
 * leaves AutoConnect false.
 */
using System;
using System.Collections.Generic;

using IpcElements;
using IpcElements.Definitions;


namespace IpcElements
{
  public class IpcServerEx
  {
    /// <summary>
    /// Returns the shared dictionary itself, so callers add and remove entries on it directly.
    /// </summary>
    public static Dictionary<String, IpcServerEx> IpcServers { get { return _IpcServers; } }
    private static object _SyncVar = new object ();

    private static Dictionary<String, IpcServerEx> _IpcServers = new Dictionary<String, IpcServerEx>();


    /// <summary>
    /// A null definition throws NullReferenceException on the first field read.
    /// </summary>
    private static IpcServerEx FromIpcServerDefinition (IpcServer ipcServerDefinition)
    {
      IpcServerEx retValue = new IpcServerEx();

      retValue.m_ServiceName = ipcServerDefinition.ServiceName;
      retValue.m_ServiceUrl = ipcServerDefinition.ServiceUrl;
      retValue.m_AutoConnect = ipcServerDefinition.AutoConnect;

      return retValue;
    }


    public string ServiceName
    {
      get { return m_ServiceName; }
      set { m_ServiceName = value; }
    }
    private string m_ServiceName;


    public string ServiceUrl
    {
      get { return m_ServiceUrl; }
      set { m_ServiceUrl = value; }
    }
    private string m_ServiceUrl;


    public bool AutoConnect
    {
      get { return m_AutoConnect; }
      set { m_AutoConnect = value; }
    }
    private bool m_AutoConnect;


    public IpcServerEx ()
    {
    }


    public IpcServerEx (String serviceName, String serviceUrl)
    {
      m_ServiceName = serviceName;
      m_ServiceUrl = serviceUrl;
      m_AutoConnect = false;
    }
  }
}
