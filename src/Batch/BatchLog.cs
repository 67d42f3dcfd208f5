using System;
using System.IO;
using System.Text;
using kernel;
using kernel.Enums;
using Entities;

namespace Business.Batch
{
    /// <summary>
    /// Batch log manager
    /// </summary>
    public class BatchLog
    {
        /// <summary>
        /// Define batch log Event Viewer public file name
        /// </summary>
        protected String PublicFileName { get; set; }

        /// <summary>
        /// Define batch log file name
        /// </summary>
        protected String FileName { get; set; }

        private string SubRepositoryLog { get; set; }

        /// <summary>
        /// Define batch log path
        /// </summary>
        protected String PathFileName
        {
            get
            {
                // The file name ends in "_True" or "_False" from Success. Calling SetAsError after
                // Write has run would point later writes at a different file.
                return CfgVar.FILER_PATH + "log\\"+SubRepositoryLog + FileName + "_" + Success + ".txt";
            }
        }

        /// <summary>
        /// Log level
        /// </summary>
        protected LogLevel LogLevel { get; set; }

        /// <summary>
        /// Log String Builder
        /// </summary>
        protected StringBuilder logBuilder { get; set; } = new StringBuilder();

        /// <summary>
        /// Send email when log is written
        /// </summary>
        private bool SendMail { get; set; } = true;

        /// <summary>
        /// Set log as success or not
        /// </summary>
        private bool Success { get; set; } = true;

        /// <summary>
        /// Debug actually in Console output
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// BatchLog constructor
        /// </summary>
        /// <param name="publicFileName">Name that represent the event in the file auto mail.</param>
        /// <param name="fileName">Name of the file to write log.</param>
        /// <param name="debug">if it's true debug output will be enable.</param>
        public BatchLog(string publicFileName, string fileName, bool debug) : this(publicFileName, fileName, LogLevel.Information, debug) { }

        /// <summary>
        /// BatchLog constructor
        /// </summary>
        /// <param name="publicFileName">Name that represent the event in the file auto mail.</param>
        /// <param name="fileName">Name of the file to write log.</param>
        /// <param name="level">Level of log. If lesser than you define with is log not return.</param>
        /// <param name="debug">if it's true debug output will be enable.</param>
        public BatchLog(string publicFileName, string fileName, LogLevel level, bool debug)
        {
            if (debug)
                Debug = true;

            // The timestamp is only precise to the second. Two logs with the same name started in
            // the same second share a path, so the second Write finds the file already there and
            // skips writing.
            FileName = (DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + fileName)
                .Replace(" ", "_")
                .Replace("/", "_")
                .Replace(":", "_");

            // This is the name shown in the mail subject. It is not part of the file path.
            PublicFileName = publicFileName;
            LogLevel = level;
        }

        /// <summary>
        /// Append message to log
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="level">Level</param>
        public void Append(string message,  LogLevel level = LogLevel.Information)
        {
            Append(message, 0, level, false);
        }

        /// <summary>
        /// Prepend message to log
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="level">Level</param>
        public void Prepend(string message, LogLevel level = LogLevel.Information)
        {
            Append(message, 0, level, true);
        }

        /// <summary>
        /// Append message with line number to log
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="lineNumber">Line number</param>
        /// <param name="level">Level</param>
        /// <param name="prepend">Prepend</param>
        public void Append(string message, int lineNumber, LogLevel level = LogLevel.Information, bool prepend = false)
        {
            // Console is always displayed in debug mode; no logLevel filter
            var log = DateTime.Now + " - " + level + " - " + (lineNumber > 0 ? "#" + lineNumber + " - " : "") + message;
                
            if (Debug) Console.WriteLine(log);


            // Levels without a case below, such as Information, keep the "dark" colour.
            var color = "dark";
            switch (level)
            {
                case LogLevel.OK:
                    color = "green";
                    break;
                case LogLevel.Error:
                    color = "darkred";
                    break;
                case LogLevel.Critical:
                    color = "red";
                    break;
                case LogLevel.Warning:
                    color = "orange";
                    break;
            }
    


            // Log is kept only if its level passes the LogLevel filter
            if (level <= LogLevel)
            {
                // A prepended line goes before every line kept so far, so the newest prepended
                // entry ends up first.
                if (prepend) logBuilder.Insert(0, "<span style=\"color:" + color + "\">" + log + "</span>\n");
                else logBuilder.Append("<span style=\"color:" + color + "\">" + log + "</span>\n");
            }
        }

        /// <summary>
        /// Catch exception and add lines to log
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="message">Message</param>
        public void Catch(Exception exception, string message = "")
        {
            // The job is marked failed before the message is appended. This happens even when the
            // configured LogLevel filters the Error line out of the builder.
            SetAsError();
            Append("Message " + exception.Message + " InnerException " + exception.InnerException + " StackTrace " + exception.StackTrace + " " + ((!String.IsNullOrWhiteSpace(message)) ? "Developer message " + message : ""), LogLevel.Error);
        }

        /// <summary>
        /// Catch exception and prepend lines to log
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="message">Message</param>
        public void CatchPrepend(Exception exception, string message = "")
        {
            // Like Catch, the job is marked failed whether or not the prepended line passes the
            // level filter.
            SetAsError();
            Prepend("Message " + exception.Message + " InnerException " + exception.InnerException + " StackTrace " + exception.StackTrace + " " + ((!String.IsNullOrWhiteSpace(message)) ? "Developer message " + message : ""), LogLevel.Error);
        }

        /// <summary>
        /// Write batch log
        /// </summary>
        public void Write()
        {
            // An existing file is never overwritten. The note added to logBuilder then reaches
            // only the mail, not any file.
            if (!File.Exists(PathFileName))
            {
                try
                {
                    mltctrl.Utils.CreateDirectoryFromFilePath(PathFileName);
                    // The handle from File.Create is closed before WriteAllText opens the same
                    // path again.
                    File.Create(PathFileName).Close();
                    File.WriteAllText(PathFileName, logBuilder.ToString());
                }
                catch (Exception e)
                {
                    // A failure to create the directory or file is recorded in the log text, not
                    // thrown to the caller.
                    logBuilder.Append("log file cannot be created " + e.Message);
                }
            }

            else
            {
                logBuilder.Append("log file cannot be created file already exist");
            }

            // Send the mail with log: always on error, on success unless disabled
            if (SendMail || !Success)
            {
                var subject = "Success";

                if (!Success)
                {
                    subject = "Error !!!";
                }
                BusinessEmail.SendBodyEmailAsync(new EntityEmailAsynchrone()
                {
                    To = CfgVar.MAIL_LOG_TO,
                    Subject = subject + " - " + PublicFileName,
                    Body = logBuilder.ToString().Replace("\n", "<br/>"),
                    Parameters = String.Empty
                });
            }
        }

        /// <summary>
        /// Disable send mail when write log
        /// </summary>
        public void DisableMail()
        {
            // This only stops the mail for a successful run. SetAsError enables it again.
            SendMail = false;
        }

        /// <summary>
        /// Set log as error
        /// </summary>
        public void SetAsError()
        {
            Success = false;
            // Marking an error turns mail back on, even after DisableMail.
            SendMail = true;
        }

        public void AddSubRepositoryLog(string folderName)
        {
            // Only the first non-blank folder name is kept, and later calls are ignored. The
            // trailing backslash is needed because PathFileName joins the parts directly.
            if(String.IsNullOrWhiteSpace(SubRepositoryLog))
            {
                SubRepositoryLog = folderName + "\\";
            }
      
        }
    }
}
