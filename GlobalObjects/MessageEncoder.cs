/*
 * Converts a task to and from a single line of '|'-separated fields. Fourteen fields form the
 * transaction-log line, and the status form appends Percent and Info. Every text field is cleaned
 * of '|' and line breaks, so the field count that decoding checks stays fixed. Decoding returns
 * null instead of throwing on a malformed line.
 */
using System;
using System.Globalization;

namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// A task as one line of '|'-separated fields: the transaction-log line, or with Percent and
    /// Info added, the status that a SendTaskStatusToClient message carries.
    /// </summary>
    public static class MessageEncoder
    {
        /// <summary>
        /// Keeps millisecond precision, and the same pattern parses the text back.
        /// </summary>
        const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        const int LogFields = 14;

        public static string EncodeAsyncTaskToString(AsyncTask task, bool isTransactionLog)
        {
            // Field order is id, type, state, local name, remote name, size, start offset,
            // transferred, rate, start, end, user, process and error. These match indexes 0 to 13
            // in DecodeAsyncTask.
            string text = string.Join("|", task.TaskId, task.TaskType, task.State, Clean(task.LocalFileName), Clean(task.RemoteFileName),
                task.FileSize, task.StartOffset, task.TransferredSize, task.TransferRate,
                task.StartTime.ToString(TimeFormat), task.EndTime.ToString(TimeFormat),
                Clean(task.UserName), Clean(task.ProcessName), Clean(task.LastError));
            if (!isTransactionLog)
            {
                text += "|" + task.Percent + "|" + Clean(task.Info);
            }
            return text;
        }

        /// <summary>
        /// Returns null when the text is not a task.
        /// </summary>
        public static AsyncTask DecodeAsyncTask(string text, bool isTransactionLog)
        {
            try
            {
                string[] f = text.Split('|');
                // A wrong count is rejected; for example, a 16-field status line read as a log
                // line returns null.
                if (f.Length != (isTransactionLog ? LogFields : LogFields + 2))
                {
                    return null;
                }
                // Fields the line does not carry get fixed values: no SiteInfo, a MinValue file
                // time and no attributes. The new TaskId set by the constructor is replaced below,
                // and so is its Info, but only for status lines.
                AsyncTask task = new AsyncTask((TaskType)Enum.Parse(typeof(TaskType), f[1]), null, f[3], f[4], long.Parse(f[5]),
                    DateTime.MinValue, 0, long.Parse(f[6]), f[11], f[12]);
                task.TaskId = f[0];
                task.State = (TaskState)Enum.Parse(typeof(TaskState), f[2]);
                task.TransferredSize = long.Parse(f[7]);
                task.TransferRate = long.Parse(f[8]);
                task.StartTime = DateTime.ParseExact(f[9], TimeFormat, CultureInfo.InvariantCulture);
                task.EndTime = DateTime.ParseExact(f[10], TimeFormat, CultureInfo.InvariantCulture);
                task.LastError = f[13];
                if (!isTransactionLog)
                {
                    task.Percent = int.Parse(f[14]);
                    task.Info = f[15];
                }
                return task;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string Clean(string text)
        {
            // Null becomes empty; '|' and line breaks become spaces.
            return (text ?? string.Empty).Replace('|', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
