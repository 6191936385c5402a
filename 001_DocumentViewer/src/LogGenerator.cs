/*
 * Appends timestamped diagnostic lines to a text log file for one name prefix. A system-wide named
 * mutex per prefix makes writes from every instance and process that share the prefix take turns.
 * The file path is chosen on the first write and replaced by a new timestamped file once the
 * current one grows past the size limit. All errors are swallowed, so logging never breaks the
 * caller.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using DocumentOprations.Models;
using LicenseApi;

public class LogGenerator
{

    private string m_FilePath = "";
    private string m_FileName = "";
    private Mutex? m_objMutex = null;
    private string CurrentFilePath = "";
    private int m_MaxFileSize = 10 * 1024 * 1024; //10MB
    private string m_JobId = "";

    public LogGenerator(string FileNamePrefix)
    {
        m_FileName = FileNamePrefix;
        // The named mutex is shared by every LogGenerator with the same prefix, in any process.
        m_objMutex = new Mutex(false, "MTXF" + FileNamePrefix);
    }
    public void WriteLog(string text, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string FunName = "")
    {
        try
        {
            m_objMutex.WaitOne();

            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Produces lines such as "dd MM yy HH:mm:ss : Method : threadId : line : text".
            string log = string.Join(" : ",
                DateTime.Now.ToString("dd MM yy HH:mm:ss"),
                FunName,
                threadId,
                lineNumber.ToString(),
                text);



            if (string.IsNullOrEmpty(CurrentFilePath))
            {
                // The prefix is the separator of Join, so the name becomes
                // "<yyyyMMdd_HHmmss>DocumentConverter.txt".
                string logFileName = string.Join(m_FileName,
                    DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    ".txt");
                CurrentFilePath = Document_Viewer.Services.PathHelper.GetLogFilePath(logFileName);
            }
            FileInfo fileInfo = new FileInfo(CurrentFilePath);
            if (!File.Exists(CurrentFilePath))
            {
                File.Create(CurrentFilePath).Close();
            }

            // Above 10 MB, this and later lines go to a new timestamped file and the old file
            // stays as it is.
            if (fileInfo.Length > m_MaxFileSize)
            {
                string logFileName = string.Join(m_FileName,
                    DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    ".txt");
                CurrentFilePath = Document_Viewer.Services.PathHelper.GetLogFilePath(logFileName);
            }
            File.AppendAllText(CurrentFilePath, Environment.NewLine + log);

        }
        catch (Exception)
        {
        }
        finally
        {
            try
            {
                // ReleaseMutex throws when the mutex is not held, for example if WaitOne failed;
                // that exception is ignored.
                m_objMutex.ReleaseMutex();
            }
            catch (Exception)
            {
            }
        }
    }


}
