using System;
using System.Xml.Serialization;



namespace IpcElements.Definitions
{
  /// <summary>
  /// XML-serializable server definition, keyed by ServiceName. XmlSerializer needs the public
  /// fields and the parameterless constructor.
  /// </summary>
  [Serializable]
  [XmlRoot("IpcServer")]
  public class IpcServer
  {
    /// <summary>
    /// key to this IPC definition
    /// </summary>
    [XmlElement("ServiceName")]
    public String ServiceName;

    /// <summary>
    /// what this server exposes, always should be tcp://127.0.0.1:portNumber/ : may be http:// someday
    /// </summary>
    [XmlElement("ServiceUrl")]
    public String ServiceUrl;


    /// <summary>
    /// Used to determine whether this IpcServer should be automatically setup to accept
    /// clients (it could later be loaded to and altered)
    /// </summary>
    [XmlElement("AutoConnect")]
    public bool AutoConnect;


    public IpcServer()
    {
    }
  }
}
