/*
 * Registers, per message type and side, the delegate that handles a received message. Entries go
 * in a static dictionary whose key is "[S]" or "[C]" followed by the type's full name.
 * Message.FromBinaryReader looks the key up to choose which message class to create.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace IpcElements
{
  public delegate Message MessageDelegate (Message messageReceived);


  public class MessageDispatch
  {
    public Type Type;
    public MessageDelegate MessageDelegate;

    /// <summary>
    /// Adds itself under the side-prefixed key, e.g. server side with MPing gives
    /// "[S]IpcElements.MPing". If the key already exists, only the stored entry's delegate is
    /// replaced, and this new object stays out of the dictionary.
    /// </summary>
    public MessageDispatch(bool isServerSide, Type type, MessageDelegate messageDelegate)
    {
      Type = type;
      MessageDelegate = messageDelegate;

      Trace.WriteLine(String.Format("MessageDispatch type.ToString() {0} - ServerSide: {1}", type, isServerSide));

      MessageDispatch mesgDisp;

      if (MessageDispatchDictionary.TryGetValue((isServerSide ? "[S]" : "[C]") + type.ToString(), out mesgDisp) == true)
      {
        mesgDisp.MessageDelegate = messageDelegate;
      }
      else
      {
        MessageDispatchDictionary.Add(((isServerSide ? "[S]" : "[C]") + type.ToString()), this);
      }
    }

    /// <summary>
    /// Has the same effect as the constructor, but makes no new object when the key already exists.
    /// </summary>
    public static void AssignDelegate(bool isServerSide, Type type, MessageDelegate messageDelegate)
    {
      Trace.WriteLine(String.Format("AssignDelegate type.ToString() {0}- ServerSide: {1}", type, isServerSide));

      MessageDispatch mesgDisp;

      if (MessageDispatchDictionary.TryGetValue((isServerSide ? "[S]" : "[C]") + type.ToString(), out mesgDisp) == false)
      {
        new MessageDispatch(isServerSide, type, messageDelegate);
      }
      else
      {
        mesgDisp.MessageDelegate = messageDelegate;
      }
    }

    /// <summary>
    /// The prefix lets one type have separate server and client handlers.
    /// </summary>
    public static Dictionary<string, MessageDispatch> MessageDispatchDictionary = new Dictionary<string, MessageDispatch>();
    public static object SyncVar = new object();
  }
}
