using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace IpcElements
{
  /// <summary>
  /// Wire layout: int 22765, the type name from ToString(), the 16-byte ConnectionGuid, then
  /// subclass fields. DeserializeMessage must read exactly what SerializeMessage appends after the
  /// base, in the same order.
  /// </summary>
  public abstract class Message
  {
    /// <summary>
    /// Not written by SerializeMessage, so it never travels on the wire.
    /// </summary>
    internal object Sender = null; //same as connection, but maybe doesnt return null if sender is ipc
                                 //using this eliminates the need for the host to forward this message to the app
                                 //that expects it
    public Connection Connection = null; //copied from ipcreceivedmessageargs.connection, may be null if sender is ipc
    public Session Session = null;

    //----- This API Guid helps us maintain a unique state on a per connection basis.
    public Guid ConnectionGuid = Guid.Empty;


    protected Message()
    { }


    // The binder lets the formatter make only the types that messages carry.
    private static BinaryFormatter _BinaryFormatter = new BinaryFormatter() { Binder = new PayloadBinder() };
    public static BinaryFormatter BinaryFormatter { get { return _BinaryFormatter; } }

    /// <summary>
    /// A true flag means null with nothing following. A false flag is followed by a formatter
    /// payload written straight to the base stream.
    /// </summary>
    public static void Serialize (BinaryWriter bw, object obj)
    {
      if (obj == null)
      {
        bw.Write(true);
      }
      else
      {
        bw.Write(false);
        // Any serializable type writes here. The reading side admits only the types PayloadBinder
        // allows.
        _BinaryFormatter.Serialize(bw.BaseStream, obj);
      }
    }

    public static object Deserialize (BinaryReader br)
    {
      bool nullValue;

      nullValue = br.ReadBoolean();

      if (nullValue)
      {
        return null;
      }
      else
      {
        return _BinaryFormatter.Deserialize(br.BaseStream);
      }
    }

    public static String ReadNullableString (BinaryReader br)
    {
      bool nullValue;

      nullValue = br.ReadBoolean();

      if (nullValue)
      {
        return null;
      }
      else
      {
        // ReadString expects the length-prefixed form written by BinaryWriter.Write(string).
        return br.ReadString();
      }
    }

    public static void WriteNullableString (BinaryWriter bw, String s)
    {
      if (s == null)
      {
        bw.Write(true);
      }
      else
      {
        bw.Write(false);
        bw.Write(s);
      }
    }

    public static Message FromBinaryReader (BinaryReader br, out MessageDispatch messageDispatch, bool receivedByServer)
    {
      int magicNumber;

      magicNumber = br.ReadInt32();

      // Must match the constant written in SerializeMessage.
      if (magicNumber != 22765)
      {
        string strData = "none";
        try
        {
          // Only for the error text: up to 10 bytes, read as 5 UTF-16 chars. Any failure leaves
          // "none".
          byte[] btData = (br.ReadBytes(10));
          strData = Encoding.Unicode.GetString(btData);
        }
        catch
        {
        }
        throw new ApplicationException("Message::FromBinaryReader() Bad Magic Number!  Value = " + magicNumber.ToString() + " Data: " + strData);
      }

      // SerializeMessage sends ToString(), and MessageDispatch keys use type.ToString(). A message
      // class that overrides ToString therefore no longer matches its key. The prefix selects
      // server-side or client-side registrations.
      string key = (receivedByServer ? "[S]" : "[C]") + br.ReadString();

      if (MessageDispatch.MessageDispatchDictionary.TryGetValue(key, out messageDispatch) == false)
      {
        throw new ApplicationException(String.Format("Message Type {0} is not in the MessageDispatchDictionary.", key));
      }

      Message returnValue;

      // The registered type needs a public parameterless constructor.
      returnValue = (Message) Activator.CreateInstance(messageDispatch.Type);
      // Reverses ConnectionGuid.ToByteArray() from SerializeMessage.
      returnValue.ConnectionGuid = new Guid(br.ReadBytes(16));
      returnValue.DeserializeMessage(br, receivedByServer);
      return returnValue;
    }

    protected abstract void DeserializeMessage (BinaryReader br, bool receivedByServer);



    public virtual void SerializeMessage (BinaryWriter bw)
    {
      bw.Write(22765);
      bw.Write(ToString());
      bw.Write(ConnectionGuid.ToByteArray());
    }
  }

  /// <summary>
  /// The types a message's payload fields and error replies hold: Version, exceptions and an
  /// exception's Data dictionary. Any other type in a received payload is refused.
  /// </summary>
  internal class PayloadBinder : SerializationBinder
  {
    /// <summary>
    /// Runtime type of an exception's Data dictionary, fetched once for comparison.
    /// </summary>
    private static Type DataDictionaryType = new Exception().Data.GetType();

    public override Type BindToType (string assemblyName, string typeName)
    {
      // Unresolvable names give null and fall through to the throw. Any Exception subclass is
      // admitted.
      Type type = Type.GetType(typeName + ", " + assemblyName, false);
      if (type == typeof(Version) || type == DataDictionaryType || (type != null && typeof(Exception).IsAssignableFrom(type)))
      {
        return type;
      }
      throw new SerializationException("A message may not carry a " + typeName + ".");
    }
  }

    /// <summary>
    /// MConnectInvoke message is sent by the client to initially negotiate a connection with the server.
    ///   MConnecInvoke
    ///     int              ProcessId;                 // client side int            
    ///     Version          ClientVersion;
    ///     byte[]           ConnectionData
    /// </summary>

#region - Message: MConnectInvoke


    public class MConnectInvoke : Message
    {
      public int ProcessId
      {
        get { return m_ProcessId; }
        set { m_ProcessId = value; }
      }
      private int m_ProcessId;

      public Version ClientVersion
      {
        get { return m_ClientVersion; }
        set { m_ClientVersion = value; }
      }
      private Version m_ClientVersion;

      public byte[] ConnectionData
      {
        get { return m_ConnectionData; }
        set { m_ConnectionData = value; }
      }
      private byte[] m_ConnectionData;

      public MConnectInvoke()
      { }


      public override void SerializeMessage (BinaryWriter bw)
      {
        // Base header first, then fields in the order DeserializeMessage reads them.
        base.SerializeMessage(bw);
        bw.Write(m_ProcessId);
        Message.Serialize(bw, m_ClientVersion);
        Message.Serialize(bw, m_ConnectionData);
      }


      protected override void DeserializeMessage (BinaryReader br, bool receivedByServer)
      {
        m_ProcessId = br.ReadInt32();
        m_ClientVersion = (Version) Message.Deserialize(br);
        m_ConnectionData = (byte[]) Message.Deserialize(br);
      }
    }


#endregion - Message: MConnectInvoke


    /// <summary>
    /// MOkRely message is used by both the client and server to indicate that they accept the connection attempt
    /// </summary>

#region - Message: MOkReply


    public class MOkReply : Message
    {
      /// <summary>
      /// One shared instance. Changing Ok on it changes it for every user of Value.
      /// </summary>
      public static MOkReply Value = null;


      static MOkReply()
      {
        Value = new MOkReply();
      }

      public int Ok
      {
        get { return m_Ok; }
        set { m_Ok = value; }
      }
      private int m_Ok;

      public MOkReply()
      {
        m_Ok = 0;
      }

      public override void SerializeMessage (BinaryWriter bw)
      {
        base.SerializeMessage(bw);
        bw.Write(m_Ok);
      }

      protected override void DeserializeMessage (BinaryReader br, bool receivedByServer)
      {
        m_Ok = br.ReadInt32();
      }
    }


#endregion - Message: MOkReply







    /// <summary>
    /// MAsyncInvoke message is used to make a method invocation to one "side" of the connection asynchronously.
    ///   MAsyncInvoke
    ///      Object EmbeddedMessage
    /// </summary>

#region - Message: MAsyncInvoke

    public class MAsyncInvoke : Message
    {
      public Message EmbeddedMessage
      {
        get { return m_EmbeddedMessage; }
        set { m_EmbeddedMessage = value; }
      }
      private Message m_EmbeddedMessage = null;

      public int UniqueId
      {
        get { return m_UniqueId; }
        set { m_UniqueId = value; }
      }
      private int m_UniqueId;

      public MessageDispatch EmbeddedMessageDispatch
      {
        get { return m_EmbeddedMessageDispatch; }
        set { m_EmbeddedMessageDispatch = value; }
      }
      private MessageDispatch m_EmbeddedMessageDispatch = null;


      public MAsyncInvoke()
      { }


      public override void SerializeMessage (BinaryWriter bw)
      {
        base.SerializeMessage(bw);
        bw.Write(m_UniqueId);
        // The embedded message is written inline with its own full header, not through the
        // formatter. True marks null.
        if (m_EmbeddedMessage == null)
        {
          bw.Write(true);
        }
        else
        {
          bw.Write(false);
          m_EmbeddedMessage.SerializeMessage(bw);
        }
      }

      protected override void DeserializeMessage (BinaryReader br, bool receivedByServer)
      {
        m_UniqueId = br.ReadInt32();

        bool isNull;

        isNull = br.ReadBoolean();

        if (isNull)
        {
          m_EmbeddedMessage = null;
          m_EmbeddedMessageDispatch = null;
        }
        else
        {
          // Recurses with the same side flag, so the embedded type must be registered for the
          // receiving side.
          m_EmbeddedMessage = Message.FromBinaryReader(br, out m_EmbeddedMessageDispatch, receivedByServer);
        }
      }
    }

#endregion - Message: MAsyncInvoke






    /// <summary>
    /// MAsyncReply message is used when replying to an a method invocation issued asynchronously.
    ///    MAsyncReply
    ///       UniqeId
    ///       ReturnValue
    /// </summary>

#region - Message: MAsyncReply

    public class MAsyncReply : Message
    {
      public Message EmbeddedMessage
      {
        get { return m_EmbeddedMessage; }
        set { m_EmbeddedMessage = value; }
      }
      private Message m_EmbeddedMessage;

      public int UniqueId
      {
        get { return m_UniqueId; }
        set { m_UniqueId = value; }
      }
      private int m_UniqueId;

      public MessageDispatch MessageDispatch
      {
        get { return m_MessageDispatch; }
        set { m_MessageDispatch = value; }
      }
      private MessageDispatch m_MessageDispatch = null;

      public Exception Exception
      {
        get { return m_Exception; }
        set { m_Exception = value; }
      }
      private Exception m_Exception = null;


      public MAsyncReply()
      { }


      public override void SerializeMessage (BinaryWriter bw)
      {
        base.SerializeMessage(bw);
        bw.Write(m_UniqueId);
        if (m_EmbeddedMessage == null)
        {
          bw.Write(true);
        }
        else
        {
          bw.Write(false);
          m_EmbeddedMessage.SerializeMessage(bw);
        }
        // Written after the embedded message and read back in that order.
        Message.Serialize(bw, m_Exception);
      }


      protected override void DeserializeMessage (BinaryReader br, bool receivedByServer)
      {
        m_UniqueId = br.ReadInt32();

        bool isNull;

        isNull = br.ReadBoolean();

        if (isNull)
        {
          m_EmbeddedMessage = null;
          m_MessageDispatch = null;
        }
        else
        {
          m_EmbeddedMessage = Message.FromBinaryReader(br, out m_MessageDispatch, receivedByServer);
        }
        m_Exception = (Exception) Message.Deserialize(br);
      }
    }

#endregion - Message: MAsyncReply



    /// <summary>
    /// MPing is used for communications timeout detection - no response required
    ///   MPing
    ///      PingId
    /// </summary>

#region - Message: MPing

    public class MPing : Message
    {
      public int PingId
      {
        get { return m_PingId; }
        set { m_PingId = value; }
      }
      private int m_PingId;

      public MPing()
      { }


      public override void SerializeMessage (BinaryWriter bw)
      {
        base.SerializeMessage(bw);
        bw.Write(m_PingId);
      }


      protected override void DeserializeMessage (BinaryReader br, bool receivedByServer)
      {
        m_PingId = br.ReadInt32();
      }
    }


#endregion - Message: MPing



    /// <summary>
    /// MRaw is used for application developers to send RAW bytes using their own API.
    ///   MRaw   - length of onthe wire packet is embedded above this layer.
    ///      byte[]         Raw
    /// </summary>

#region - Message: MRaw


    public class MRaw : Message
    {
      public byte[] RawPacket
      {
        get { return m_RawPacket; }
        set { m_RawPacket = value; }
      }
      private byte[] m_RawPacket;

      public MRaw()
      { }


      public override void SerializeMessage (BinaryWriter bw)
      {
        base.SerializeMessage(bw);
        Message.Serialize(bw, m_RawPacket);
      }


      protected override void DeserializeMessage (BinaryReader br, bool receivedByServer)
      {
        m_RawPacket = (byte[]) Message.Deserialize(br);
      }
    }


#endregion - Message: MRaw
}
