using System;
using System.Xml.Serialization;
using System.Collections.Generic;


namespace IpcElements.Definitions
{
  /// <summary>
  /// Serializes as an IpcClients root holding one IpcClient element per entry.
  /// </summary>
  [Serializable]
  [XmlRoot("IpcClients")]
  public class IpcClients : List<IpcClient>
  {
    public IpcClients ()
    {
    }
  }
}
