using System;
using System.Xml.Serialization;


namespace IpcElements.Definitions
{
  /// <summary>
  /// XML-serializable client definition. XmlSerializer needs the public fields and the
  /// parameterless constructor to read and write it.
  /// </summary>
  [Serializable]
  [XmlRoot("IpcClient")]
  public class IpcClient
  {
    /// <summary>
    /// key to this IPC definition
    /// </summary>
    [XmlElement("ServerServiceName")]
    public String ServerServiceName;


    /// <summary>
    /// key to this IPC definition
    /// </summary>
    [XmlElement("ClientServiceName")]
    public String ClientServiceName;


    /// <summary>
    /// what this server exposes, always should be tcp:// : IpcPort.Default 13001: may be http:// someday
    /// </summary>
    [XmlElement("ServiceUrl")]
    public String ServiceUrl;


    /// <summary>
    /// Used to determine whether this IpcServer should be automatically setup to accept
    /// clients (it could later be loaded to and altered)
    /// </summary>
    [XmlElement("AutoConnect")]
    public bool AutoConnect;


    public IpcClient()
    {
    }
  }
}
