/*
 * Writes timestamped, thread-tagged lines to an append-mode log file and rotates that file by
 * size. Every Write overload formats its text and funnels into Write(int, string). That method
 * filters by LogLevel, builds the line, then writes and flushes it under lock(this), mirrors it to
 * Trace, and raises MessageLogged after the lock is released. Every 101 writes it checks the file
 * length; past the configured size, CycleLog renames the file with a timestamp, reopens a fresh
 * one through OpenLog and prunes older copies. The locks nest freely because the same thread can
 * re-enter lock(this).
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace VoiceElements.Common
{
   public delegate void MessageLogged(string message);

   public class Log
   {
      /// <summary>
      /// Raised after each written line with the formatted text, outside the lock; handlers get an
      /// empty string when the stream has been closed.
      /// </summary>
      public event MessageLogged MessageLogged;

      /// <summary>
      /// When set, the constructor places a log name that has no directory part inside this folder.
      /// </summary>
      public static string LogPath = null;

      private FileStream m_LogStream;
      private int m_LogWriteCount;
      private string m_LogName;
      /// <summary>
      /// Minimum level written: Write(int, string) drops entries whose level is lower, and the
      /// overloads without a level use level 0.
      /// </summary>
      public int LogLevel = 0;
      bool m_AlwaysExpanded = false;

      /// <summary>
      /// Thread-static, so each thread carries its own values, printed in fixed-width columns of 30
      /// and 15 characters.
      /// </summary>
      [ThreadStatic]
      public static string Identifier1;
      [ThreadStatic]
      public static string Identifier2;

      /// <summary>
      /// Set when a file write fails; the next successful write is prefixed with a data-loss marker
      /// and clears the flag.
      /// </summary>
      volatile bool m_PotentialDataLoss = false;

      int m_LoggingFileSizeMB = 10;
      /// <summary>
      /// Byte threshold for rotation, recomputed from LoggingFileSizeMB in OpenLog; for example, 10
      /// MB gives 10485760.
      /// </summary>
      int m_LoggingFileSize = 10 * 1024 * 1024;

      /// <summary>
      /// Opens the file at once, so a path that can't be opened makes construction throw. For
      /// example, with LogPath set, "app.log" becomes the full path under LogPath, while
      /// "logs\app.log" is used as given.
      /// </summary>
      public Log(string logname)
      {
         // If we have a logpath, put the logfile into this location!
         if (LogPath != null && Path.GetDirectoryName(logname) == String.Empty)
            logname = Path.GetFullPath(Path.Combine(LogPath, logname));

         m_LogName = logname;

         OpenLog();
         Write("Initializing Logging Class");
         Write("Log Name: " + m_LogName);
      }

      /// <summary>
      /// This opens the log file.  Locks itself!
      /// </summary>
      private void OpenLog()
      {
         lock (this)
         {
            // Make sure the settings are loaded?
            Properties.Settings.Default.Reload();

            // Append mode keeps earlier content, FileShare.Read lets other processes read the file
            // while it is open, and a buffer size of 1 disables FileStream buffering.
            m_LogStream = new FileStream(m_LogName, FileMode.Append, FileAccess.Write, FileShare.Read, 1);
            // A fresh file restarts the write counter, so the size check in Write waits another
            // 101 writes.
            m_LogWriteCount = 0;

            m_LoggingFileSizeMB = Properties.Settings.Default.LoggingFileSizeMB;
            m_LoggingFileSize = m_LoggingFileSizeMB * 1024 * 1024;
         }
      }

      public void CloseLog()
      {
         lock (this)
         {
            // Clearing the field makes later writes skip both the file and the Trace output, while
            // MessageLogged is still raised with an empty string.
            if (m_LogStream != null)
            {
               m_LogStream.Close();
               m_LogStream = null;
            }
         }
      }

      private void CycleLog()
      {
         lock (this)
         {
            string dir = Path.GetDirectoryName(m_LogName);
            string name = Path.GetFileNameWithoutExtension(m_LogName);
            string ext = Path.GetExtension(m_LogName);

            // The stream must be closed before File.Move can rename the file.
            m_LogStream.Close();
            try
            {
               // If a file with the target name exists and can't be deleted, the rename is skipped
               // and logging continues in the same file.
               bool skip = false;
               string newname = null;

               if (dir == null || dir == String.Empty)
                  newname = name + DateTime.Now.ToString(".yyyyMMdd.HH.mm.ss.fff") + ext;
               else
                  newname = Path.Combine(dir, name) + DateTime.Now.ToString(".yyyyMMdd.HH.mm.ss.fff") + ext;

               if (File.Exists(newname))
               {
                  try
                  {
                     File.Delete(newname);
                  }
                  catch
                  {
                     skip = true;
                  }
               }

               if (!skip)
                  File.Move(m_LogName, newname);
            }
            finally
            {
               // Reopening in finally means a failed rename still leaves an open stream for later
               // writes.
               OpenLog();
            }

            int LoggingFileHistoryCount = 2;
            LoggingFileHistoryCount = VoiceElements.Properties.Settings.Default.LoggingFileHistoryCount;
            // Values of one or less become 2, so at least one rotated file is always kept.
            if (LoggingFileHistoryCount <= 1)
               LoggingFileHistoryCount = 2;

            // Clear out old log files!
            string[] flst = null;
            // The pattern matches the timestamped copies named name.<stamp>ext; when the log name
            // has no directory, the current directory is searched.
            if (dir == null || dir == String.Empty)
               flst = Directory.GetFiles(Environment.CurrentDirectory, name + ".*" + ext, SearchOption.TopDirectoryOnly);
            else
               flst = Directory.GetFiles(dir, name + ".*" + ext, SearchOption.TopDirectoryOnly);

            if (flst != null)
            {
               List<string> slst = new List<string>();
               foreach (string str in flst)
                  slst.Add(str);

               // The stamps are zero-padded and year-first, so sorting puts the oldest files
               // first.
               slst.Sort();

               // Deletes all but the last LoggingFileHistoryCount - 1 entries. For example, 5
               // files with a count of 3 give end = 3, so the three oldest are deleted and two are
               // kept; a negative end deletes nothing.
               int end = slst.Count - (LoggingFileHistoryCount - 1);
               for (int x = 0; x < end; x++)
               {
                  try
                  {
                     File.Delete(slst[x]);
                  }
                  catch
                  {
                     // Ignore It.
                  }
               }
            }
         }
      }

      public void WriteWithFrame(string LogEntry)
      {
         lock (this)
         {
            ExtractDecoration(LogEntry);

            // Frame 1 is the caller of WriteWithFrame, so that method's name prefixes the entry,
            // as in "(Start) - text".
            StackFrame stackFrame = new StackFrame(1, false);
            string procname = stackFrame.GetMethod().Name;

            Write("(" + procname + ") - " + LogEntry);
         }
      }

      public void WriteWithFrame(int logLevel, string LogEntry)
      {
         lock (this)
         {
            ExtractDecoration(LogEntry);

            StackFrame stackFrame = new StackFrame(1, false);
            string procname = stackFrame.GetMethod().Name;

            Write(logLevel, "(" + procname + ") - " + LogEntry);
         }
      }

      public void Write(string s, params object[] args)
      {
         lock (this)
         {
            string x = string.Format(s, args);
            Write(x);
         }
      }

      public void Write(int logLevel, string s, params object[] args)
      {
         lock (this)
         {
            string x = string.Format(s, args);

            Write(logLevel, x);
         }
      }

      public void WriteWithId(string id, string s, params object[] args)
      {
         lock (this)
         {
            // Max Width For Id Should Be 35 Characters
            string x = id + ": " + string.Format(s, args);
            Write(x);
         }
      }

      public void WriteWithId(int logLevel, string id, string s, params object[] args)
      {
         lock (this)
         {
            // Max Width For Id Should Be 35 Characters
            string x = id + ": " + string.Format(s, args);

            Write(logLevel, x);
         }
      }

      public void WriteException(Exception ex, string s, params object[] args)
      {
         lock (this)
         {
            string x = string.Format(s, args);
            WriteException(ex, x);
         }
      }

      public void WriteException(int logLevel, Exception ex, string s, params object[] args)
      {
         lock (this)
         {
            string x = string.Format(s, args);
            WriteException(logLevel, ex, x);
         }
      }

      public void WriteException(Exception ex, string message)
      {
         // Only one level of inner exception is included; any deeper inner exceptions are not
         // written.
         if (ex.InnerException == null)
         {
            Write(message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace);
         }
         else
         {
            Write(message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace + "\r\n IEx: " + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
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
            Write(logLevel, message + "\r\n Ex: " + ex.Message + "\r\n" + ex.StackTrace + "\r\n IEx: " + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
         }
      }

      /// <summary>
      /// if true, identifier1(the job) and identifier2(the phone number) will be show on every log message.
      /// </summary>
      public bool AlwaysExpanded
      {
         get { return (m_AlwaysExpanded); }
         set { m_AlwaysExpanded = value; }
      }

      public void Write(string LogEntry)
      {
         Write(0, LogEntry);
      }

      public void Write(int logLevel, string LogEntry)
      {
         // For example, with LogLevel 2, Write(1, ...) returns here and raises no MessageLogged
         // event.
         if (logLevel < LogLevel)
            return;

         string str = "";

         // We have to lock out the entire message writing process because otherwise we get
         // messages in the wrong order because of thread blocking.  The rest holding
         // the log message message is just for the very rare case of the log file
         // being closed out.
         lock (this)
         {
            ExtractDecoration(LogEntry);

            if (m_LogStream != null)
            {
               string timeSection = DateTime.Now.ToString("yy/MM/dd - HH:mm:ss.fff");
               string threadSection = "";

               // The thread id is shown as four hex digits (id 26 becomes 001A), and the whole
               // section is cut or padded to 25 characters so the columns line up.
               if (Thread.CurrentThread.Name == null)
               { threadSection = Thread.CurrentThread.ManagedThreadId.ToString("X4") + " (no thread name)"; }
               else
               { threadSection = Thread.CurrentThread.ManagedThreadId.ToString("X4") + " " + Thread.CurrentThread.Name; }

               if (threadSection.Length > 25)
                  threadSection = threadSection.Substring(0, 25);
               else
                  threadSection = threadSection.PadRight(25);

               // The identifier columns appear when AlwaysExpanded is set or the current thread
               // has either identifier; a missing identifier prints as blanks.
               if (AlwaysExpanded || Identifier1 != null || Identifier2 != null)
               {
                  string id1 = Identifier1;
                  if (id1 == null)
                     id1 = "";

                  if (id1.Length > 30)
                     id1 = id1.Substring(0, 30);
                  else
                     id1 = id1.PadRight(30);

                  string id2 = Identifier2;
                  if (id2 == null)
                     id2 = "";

                  if (id2.Length > 15)
                     id2 = id2.Substring(0, 15);
                  else
                     id2 = id2.PadRight(15);

                  str = string.Format("{0} {1} {2} {3} {4}{5}", timeSection, threadSection, id1, id2, LogEntry, "\r\n");
               }
               else
               {
                  str = string.Format("{0} {1} {2}{3}", timeSection, threadSection, LogEntry, "\r\n");
               }

               try
               {
                  if (m_PotentialDataLoss == true)
                  {
                     str = "***POTENTIAL DATALOSS***\r\n" + str;
                  }
                  // The character count is passed as the byte count, which matches because ASCII
                  // encodes one byte per character; characters outside ASCII are written as '?'.
                  m_LogStream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                  m_LogStream.Flush();
                  m_PotentialDataLoss = false;
               }
               catch (Exception)
               {
                  // On failure the line is appended to a sibling file named with .err added to the
                  // log name, and any error there is swallowed so a failed write does not throw
                  // from Write.
                  m_PotentialDataLoss = true;
                  try
                  {
                     // We can assume this is a critical error, so lets open a special log file
                     // In this case, we will just tack on an extra .err on the end.
                     using (FileStream fs = new FileStream(m_LogName + ".err", FileMode.Append, FileAccess.Write, FileShare.Read, 1))
                     {
                        fs.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
                        fs.Flush();
                     }
                  }
                  catch (Exception)
                  {
                  }
               }

               Trace.Write(str);

               // Cycle the log file, when we exceed the configured size.
               if (++m_LogWriteCount > 100)
               {
                  m_LogWriteCount = 0;
                  try
                  {
                     if (m_LogStream.Length > m_LoggingFileSize)
                     {
                        string cyclemsg = "Recycling Log\r\n";
                        string logtimeSection = DateTime.Now.ToString("yy/MM/dd - HH:mm:ss.fff");
                        // The recycle notice goes into the old file just before it is renamed;
                        // failures while writing it or cycling are swallowed, leaving the current
                        // file in use.
                        string cyclestr = logtimeSection + " /" + m_LogName + "/ " + cyclemsg;
                        try
                        {
                           m_LogStream.Write(Encoding.ASCII.GetBytes(cyclestr), 0, cyclestr.Length);

                           CycleLog();
                        }
                        catch
                        {
                        }
                     }
                  }
                  catch
                  {
                  }
               }
            }
         }

         // Copying the delegate to a local keeps a handler removed between the null check and the
         // call from causing a null call, and the handlers run after the lock is released.
         MessageLogged messageLogged = MessageLogged;
         if (messageLogged != null)
            messageLogged(str);
      }

      /// <summary>
      /// Parses an optional leading tag list such as "[TECH,OPS] text". The part between the
      /// brackets is split on spaces and commas, empty pieces are skipped, and any tag other than
      /// TECH or OPS produces a warning line.
      /// </summary>
      void ExtractDecoration(string message)
      {
         lock (this)
         {
            try
            {
               if (!message.StartsWith("["))
                  return;

               int pos = message.IndexOf("]", 0);
               // IndexOf returns -1 when there is no closing bracket, so an unterminated tag list
               // is ignored.
               if (pos <= 0)
                  return;

               string msg = message.Substring(pos + 1);

               string decor = message.Substring(1, pos - 1);

               string separators = " ,";
               char[] charSeparators = separators.ToCharArray();
               string[] decors = decor.Split(charSeparators);

               foreach (string dc in decors)
               {
                  if (dc.Length == 0)
                     continue;

                  switch (dc)
                  {
                     // Is a Technical Log
                     case "TECH":
                        break;

                     // Is an Operator Log
                     case "OPS":
                        break;

                     default:
                        // The warning text does not start with a bracket, so the nested Write call
                        // finds no tags and does not recurse again.
                        Write("Unknown Decoration! \r\n  Original Message: " + message);
                        break;
                  }
               }
            }
            catch (Exception err)
            {
               Write("Unknown Error In Extract Decoration! \r\n   Error: " + err.Message + "\r\n   Original Message: " + message);
            }
         }
      }
   }
}
