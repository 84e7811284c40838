using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;


namespace IpcElements
{
  public delegate void MessageLogged (string str);


  /// <summary>
  /// Summary description for Log.
  /// </summary>
  public class Log
  {
    public event MessageLogged MessageLogged;     // used to pump messages to any subscribers, such as dataflows

    public int LogLevel = 0;                      // used to set the logging level for the system, set by the user scripts

    private FileStream m_LogStream;              // handle to the log file
    private int m_LogWriteCount;                 // log entries written since last file size check
    private int m_LoggingFileSizeMB = 10;        // default mb before cycle
    private int m_LoggingFileSize = 10 * 1024 * 1024; // size in bytes of log file before cycle
    private string m_LogName;                    // the name of the log file

    private bool m_AlwaysExpanded = false;       // will cause all messages to display [TNAME-Mgr-Identifier1-Identifier2]


    /// <summary>
    /// ThreadStatic: each thread sees its own value. Write pads both into the line whenever either
    /// is non-null.
    /// </summary>
    [ThreadStatic]
    public static string Identifier1;


    [ThreadStatic]
    public static string Identifier2;

    // ========================================================
    //               logging methods


    public Log(string logname)
    {
      m_LogName = logname;
      // Must run before Write, because Write skips file output while m_LogStream is null.
      OpenLog();

      //log file opened, and ready to go.  Start recording info
      Write("Initializing Logging Class");
      Write("Log Name: " + m_LogName);
    }

    public bool AlwaysExpanded
    {
      get { return m_AlwaysExpanded; }
      set { m_AlwaysExpanded = value; }
    }

    private void OpenLog()
    {
      lock (this)
      {
        // Append creates the file if missing. FileShare.Read lets others read the log while it is
        // open. A buffer size of 1 leaves the stream unbuffered.
        m_LogStream = new FileStream(m_LogName, FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read, 1);
        m_LogWriteCount = 0;
        m_LoggingFileSizeMB = IpcElements.Properties.Settings.Default.LoggingFileSizeMB;
        // Setting 10 gives 10 * 1024 * 1024 = 10,485,760 bytes. Settings above 2047 overflow int.
        m_LoggingFileSize = m_LoggingFileSizeMB * 1024 * 1024;
      }
    }


    /// <summary>
    /// Closes the log file
    /// </summary>
    public void CloseLog()
    {
      lock (this)
      {
        if (m_LogStream != null)
        {
          m_LogStream.Close();
          m_LogStream = null;
        }
      }
    }


    /// <summary>
    /// Closes the current log file, and moves it to LogName.YYYYMMDD.hh.mm.ss.
    /// Also checks for any files of the log format that exceed the settings, and deletes them
    /// </summary>
    private void CycleLog()
    {
      // Reached only from Write, which already holds this lock. The monitor is reentrant.
      lock (this)
      {
        //---- close the currently opened log file
        m_LogStream.Close();

        //---- Flag to say the move must be skipped because an archive file of that name
        //     already exists and could not be deleted
        bool deleteAtEnd = false;
        // "logs\app.log" archives as "logs\app" + ".yyyyMMdd.HH.mm.ss.fff" + ".log".
        string directoryPath = System.IO.Path.GetDirectoryName(m_LogName);
        string fileName = System.IO.Path.GetFileNameWithoutExtension(m_LogName);
        string fileNameExtension = System.IO.Path.GetExtension(m_LogName);
        string moveName;

        // With no directory part, the archive name stays relative to the current directory.
        if (directoryPath == null || directoryPath == String.Empty)
        {
          //--- generate new archive file name
          moveName = fileName + DateTime.Now.ToString(".yyyyMMdd.HH.mm.ss.fff") + fileNameExtension;
        }
        else
        {
          moveName = System.IO.Path.Combine(directoryPath, fileName) + DateTime.Now.ToString(".yyyyMMdd.HH.mm.ss.fff") + fileNameExtension;
        }

        //--- move the current log to the archived name
        if (File.Exists(moveName))
        {
          try
          {
            File.Delete(moveName);
          }
          catch
          {
            deleteAtEnd = true;
          }
        }
        // When an older archive of that name can't be deleted, the live log is not moved, and
        // OpenLog keeps appending to it.
        if (!deleteAtEnd)
        {
          try
          {
            File.Move(m_LogName, moveName);
          }
          catch
          {
            // the log could not be moved (held open elsewhere, say): OpenLog appends to it again,
            // and a later size check tries once more
          }
        }

        OpenLog();                // Open a new log, as we need to write to one. (also resets file size, and write count)

        //---- perform archived logfile  cleanup, based on the file history count
        int historyCount = 2;
        // The settings value replaces the default of 2.
        historyCount = IpcElements.Properties.Settings.Default.LoggingFileHistoryCount;
        if (historyCount <= 1)
        {
          historyCount = 2;   // must have at least 2 for logic to work
        }

        //--- get a list of the files just moved, so they can be cleaned up
        string[] files = null;
        if (directoryPath == null || directoryPath == String.Empty)
        {
          files = Directory.GetFiles(Environment.CurrentDirectory, fileName + ".*" + fileNameExtension, SearchOption.TopDirectoryOnly);
        }
        else
        {
          files = Directory.GetFiles(directoryPath, fileName + ".*" + fileNameExtension, SearchOption.TopDirectoryOnly);
        }

        // --- sort by name - since YYYYMMDD at the end we can then just delete files at the front until we have history count left
        if (files != null)
        {
          List<string> sortedFiles = new System.Collections.Generic.List<string>();

          foreach (string str in files)
          {
            sortedFiles.Add(str);
          }

          // The timestamp is fixed-width digits, so name order is chronological.
          sortedFiles.Sort();                                   // sorted low to high

          // With historyCount 3 and five matching files, deleteCount is 3 and the oldest three go.
          // A zero or negative count deletes nothing.
          int deleteCount = sortedFiles.Count - (historyCount-1);   // -1 allows for new log file we just archived

          for (int i = 0; i < deleteCount; i += 1)
          {
            try
            {
              File.Delete(sortedFiles[i]);
            }
            catch
            {
              // ignore exception - we are already recycling the log here.
            }
          }
        }
      }
    }




    /// <summary>
    /// Write message to the log file with the following format
    /// "     YY/MM/DD - HH/MM/SS.fff - [CalleeMethodName] - message "
    /// </summary>
    public void WriteWithFrame(string LogEntry)
    {
      lock (this)
      {
        ExtractDecoration(LogEntry);
        // Frame 1 is the method that called WriteWithFrame. Passing false skips file and line
        // lookup.
        StackFrame caller = new StackFrame(1, false);

        string callingMethodName = caller.GetMethod().Name;
        Write("(" + callingMethodName + ") - " + LogEntry);
      }
    }


    public void WriteWithFrame(int logLevel, string LogEntry)
    {
      lock (this)
      {
        ExtractDecoration(LogEntry);
        StackFrame caller = new StackFrame(1, false);

        string callingMethodName = caller.GetMethod().Name;
        Write(logLevel, "(" + callingMethodName + ") - " + LogEntry);
      }
    }

    // this one takes paramters just like String.Format
    public void Write(string s, params object[] args)
    {
      lock (this)
      {
        string returnValue;

        // string.Format throws FormatException on malformed placeholders, so literal braces in s
        // must be doubled.
        returnValue = string.Format(s, args);
        Write(returnValue);
      }
    }

    public void Write(int logLevel, string s, params object[] args)
    {
      lock (this)
      {
        string returnValue;

        returnValue = string.Format(s, args);
        Write(logLevel, returnValue);
      }
    }

    /// <summary>
    /// Writes to the log file, and also displays in the debug window.  Will not
    /// output when not logging, that is why it is used over debug.writeline()
    /// </summary>
    public void WriteWithId(string id, string s, params object[] args)
    {
      lock (this)
      {
        string returnValue;

        returnValue = id + ": " + string.Format(s, args);
        Write(returnValue);
      }
    }

    public void WriteWithId(int logLevel, string id, string s, params object[] args)
    {
      lock (this)
      {
        string returnValue;

        returnValue = id + ": " + string.Format(s, args);
        Write(logLevel, returnValue);
      }
    }

    /// <summary>
    /// Writes the exception information, and a message.  Used when there is an exception
    /// that is not fatal, or not process ending, and you want it as a warning, not fatal to the service.
    /// </summary>
    public void WriteException(Exception ex, string s, params object[] args)
    {
      lock (this)
      {
        String returnValue = String.Format(s, args);
        WriteException(ex, returnValue);   // will throw the right error, whether an inner exception or not
      }
    }

    public void WriteException(int logLevel, Exception ex, string s, params object[] args)
    {
      lock (this)
      {
        String returnValue = String.Format(s, args);
        WriteException(logLevel, ex, returnValue);   // will throw the right error, whether an inner exception or not
      }
    }

    /// <summary>
    /// Writes the exception information, and a message.  Used when there is an exception
    /// that is not fatal, or not process ending, and you want it as a warning, not fatal to the service.
    /// </summary>
    public void WriteException(Exception ex, string message)
    {
      // ex must not be null. Only the first level of InnerException is written.
      if (ex.InnerException == null)
      {
        Write(message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace);
      }
      else
      {
	      Write(message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace + "\r\n IEx: " + ex.InnerException.Message +  "\r\n" + ex.InnerException.StackTrace);
      }
    }

    public void WriteException(int logLevel, Exception ex, string message)
    {
      if (ex.InnerException == null)
      {
        Write(logLevel, message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace);
      }
      else
      {
	      Write(logLevel, message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace + "\r\n IEx: " + ex.InnerException.Message +  "\r\n" + ex.InnerException.StackTrace);
      }
    }


    /// <summary>
    /// Writes out logging information  yy/MM/dd - HH:mm:ss.fff (TID Thread Name) Text
    /// </summary>
    public void Write(string LogEntry)
    {
      Write(0, LogEntry);
    }

    public void Write(int logLevel, string LogEntry)
    {
      // Checked before taking the lock. Write(string) uses level 0, so any LogLevel above 0 drops
      // it.
      if (logLevel < LogLevel) return;          // skip message if not high enough

      string fileString = "";

      lock (this)
      {
        ExtractDecoration(LogEntry);              // does all the extra logging, Tech, OPS, etc

        if (m_LogStream != null)
        {
          // get the current time stamp
          string curTime = DateTime.Now.ToString("yy/MM/dd - HH:mm:ss.fff");

          string thread;
          if (Thread.CurrentThread.Name == null)
          {
            // Managed id in 4 hex digits: id 26 becomes "001A".
            thread = Thread.CurrentThread.ManagedThreadId.ToString("X4") + " (no thread name)";
          }
          else
          {
            thread = Thread.CurrentThread.ManagedThreadId.ToString("X4") + " " + Thread.CurrentThread.Name;
          }

          // Fixed 25-character column, truncated or padded, so the message text lines up.
          if (thread.Length > 25) thread = thread.Substring(0, 25); else thread = thread.PadRight(25);

          // Identifier columns are fixed at 30 and 15 characters, truncated or padded.
          if (AlwaysExpanded || Identifier1 != null || Identifier2 != null)
          {
            string id1 = Identifier1;
            if (id1 == null) id1 = "";
            if (id1.Length > 30) id1 = id1.Substring(0, 30); else id1 = id1.PadRight(30);

            string id2 = Identifier2;
            if (id2 == null) id2 = "";
            if (id2.Length > 15) id2 = id2.Substring(0, 15); else id2 = id2.PadRight(15);

            fileString =
              string.Format("{0} {1} {2} {3} {4}{5}",
                            curTime,
                            thread,
                            id1,
                            id2,
                            LogEntry,
                            "\r\n");
          }
          else
          {
            fileString =
              string.Format("{0} {1} {2}{3}", curTime, thread, LogEntry, "\r\n");
          }


          //---- write the text data to the log, including \r\n
          m_LogStream.Write(Encoding.ASCII.GetBytes(fileString), 0, fileString.Length);

          //---- flush the buffer
          m_LogStream.Flush();

          Trace.Write(fileString);                  // send to the console as well, if one exists


          //---- check the file size, if above desired roll the log
          m_LogWriteCount++;
          // The count reaches 11 before the check, so size is examined on every 11th write. The
          // file can overshoot the limit by up to ten entries.
          if (m_LogWriteCount > 10)
          {
            m_LogWriteCount = 0;
            // Length includes content that was already in the file when it was opened for append.
            if (m_LogStream.Length > m_LoggingFileSize)
            {
              string messageString = "Recycling Log\r\n";

              string cycleString = DateTime.Now.ToString("yy/MM/dd - HH:mm:ss.fff");

              cycleString = cycleString + " /" + m_LogName + "/ " + messageString;

              // The marker lands at the end of the file about to be archived, not in the new one.
              m_LogStream.Write(Encoding.ASCII.GetBytes(cycleString), 0, cycleString.Length);
              CycleLog();
            }
          }
        }
      }
      // Copied to a local so an unsubscribe between the null check and the call can't throw.
      // Subscribers get "" when no file is open.
      MessageLogged messageLogged = MessageLogged;
      if (messageLogged != null)
      {
        messageLogged(fileString);             // send log message up to subscribers.
      }
    }


    /// <summary>
    /// Parses out Tech, Ops, and levels to use separated by commas  example - [tech, ops]Message to log.
    /// </summary>
    private void ExtractDecoration(string message)
    {
      lock (this)
      {
        try
        {
          // A null message throws here and lands in the catch below. The texts this method writes
          // start with "Unknown", so writing them cannot re-enter decoration parsing.
          if (!message.StartsWith("[")) return;          // all decoration must start with this char

          int i = message.IndexOf("]", 0);                // find the end of the decoration
          // i can't be 0 because message starts with "[". -1 means there is no closing bracket.
          if (i <= 0) return;                             // no end bracket, treead as normal string
          string messageString = message.Substring(i + 1);  // get the message part of the string
          string decoration = message.Substring(1, i - 1);  // strip off the first [, and ending ]

          char[] deliniators = " ,".ToCharArray();  // allow decorations in form [tech,ops] or [tech ops]

          // "[tech, ops]" splits to "tech", "" and "ops". The empty part is skipped below.
          string[] parts = decoration.Split(deliniators);
          foreach (string part in parts)
          {
            if (part.Length == 0)
            {
              continue;     // skip empty strings
            }

            switch (part.ToUpperInvariant())
            {
              case "TECH":
                try
                {
                }
                catch (Exception ex)
                {
                  Write("Exception Emailing Tech Department: " + ex.Message);
                }
                break;

              case "OPS":
                try
                {
                }
                catch (Exception ex)
                {
                  Write("Exception Emailing Ops Department: " + ex.Message);
                }
                break;

              default:
                Write("Unknown Decoration! \r\n  Original Message: " + message);
                break;
            }
          }
        }
        catch (Exception ex)
        {
          Write("Unknown Error In Extract Decoration! \r\n   Error: " + ex.Message + "\r\n   Original Message: " + message);
        }
      }
    }
  }
}
