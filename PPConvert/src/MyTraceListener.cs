/*
 * A trace listener that writes only when it was built with IsDebug true. In that case the
 * constructor empties the log file, and each write opens it in append mode, adds a timestamped
 * entry and closes it again, so the file is not held open between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace PPConvert
{
    public class MyTraceListener : TextWriterTraceListener
    {
        private TextWriter m_objTextWriter;
        private string m_strlogPath;
        bool m_IsDebug;

        public MyTraceListener(string logPath, bool IsDebug)
        {
            if (!IsDebug)
                return;

            m_strlogPath = logPath;
            
            // new StreamWriter(path) without append creates the log file or truncates an existing
            // one.
            m_objTextWriter = new StreamWriter(m_strlogPath);
            m_objTextWriter.Close();
            m_objTextWriter = null;

            m_IsDebug = IsDebug;
        }

        public override void Write(string str)
        {
            if (!m_IsDebug)
                return;

            if (m_objTextWriter == null)
            {
                m_objTextWriter = new StreamWriter(m_strlogPath, true);
            }

            // Write ends each entry with a comma and no newline, so successive Write calls stay on
            // one line until WriteLine is called.
            m_objTextWriter.Write("[" + DateTime.Now.ToString() + "] " + str + ",");
            m_objTextWriter.Close();
            m_objTextWriter = null;
        }

        public override void WriteLine(string str)
        {
            if (!m_IsDebug)
                return;

            if (m_objTextWriter == null)
            {
                m_objTextWriter = new StreamWriter(m_strlogPath, true);
            }
            
            m_objTextWriter.WriteLine("[" + DateTime.Now.ToString() + "] " + str);
            m_objTextWriter.Close();
            m_objTextWriter = null;
        }
    }
}
