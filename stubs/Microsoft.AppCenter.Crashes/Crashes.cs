// Stands in for Microsoft.AppCenter.Crashes: a tracked error is written to the log with its
// properties and attachments, not sent. Once started (AppCenter.Start), a crash - an exception
// nobody caught - is written the same way with the attachments GetErrorAttachments gives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        internal ErrorReport() { }
    }

    public class ErrorAttachmentLog
    {
        ErrorAttachmentLog(byte[] data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        internal byte[] Data { get; }

        internal string FileName { get; }

        internal string ContentType { get; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
            => new ErrorAttachmentLog(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty), fileName, "text/plain");

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType)
            => new ErrorAttachmentLog(data, fileName, contentType);

        public override string ToString() => $"{FileName} ({ContentType}, {Data.Length} bytes)";
    }

    public static class Crashes
    {
        static Crashes()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                var exception = e.ExceptionObject as Exception;
                // Unlike App Center, which calls GetErrorAttachments when it sends the report on a
                // later start, this stub calls it at crash time.
                Write("crash", exception, null, GetErrorAttachments?.Invoke(new ErrorReport()));
            };
        }

        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Write("error", exception, properties, attachments);
        }

        static void Write(string kind, Exception exception, IDictionary<string, string> properties, IEnumerable<ErrorAttachmentLog> attachments)
        {
            var line = $"{kind} {exception?.GetType().FullName}: {exception?.Message}";
            if (properties != null && properties.Count > 0)
                line += " | " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            if (attachments != null && attachments.Any())
                line += " | attachments: " + string.Join(", ", attachments);
            AppCenter.Write(line);
        }
    }
}
