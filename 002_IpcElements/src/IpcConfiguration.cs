/*
 * Declares IpcConfiguration with one method, Blah, whose body is empty.
 */
using IpcElements;
using IpcElements.Definitions;


namespace IpcElements
{
  public class IpcConfiguration
  {
    public void Blah ()
    {
    }
  }
}
