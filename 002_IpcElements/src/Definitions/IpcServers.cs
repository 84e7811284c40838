/*
 * Keeps IpcServer definitions as a list, serialized to XML under the IpcServers root.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;


namespace IpcElements.Definitions
{
  [Serializable]
  [XmlRoot("IpcServers")]
  public class IpcServers : List<IpcServer>
  {
    public IpcServers()
    {
    }
  }
}
