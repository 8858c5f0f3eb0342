// Stands in for Xamarin.Essentials (the served package throws on this platform): the cache folder,
// experimental feature switches, and e-mail, where the "mail app" is the folder $HOME/outbox/:
// each composed message gets its own sub-folder with message.txt and copies of its attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's cache folder, $HOME/.cache/Ralvitra, created when asked for.</summary>
        public static string CacheDirectory
        {
            get
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache", "Ralvitra");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class ExperimentalFeatures
    {
        private static readonly HashSet<string> enabled = new HashSet<string>(StringComparer.Ordinal);

        public static void Enable(params string[] featureNames)
        {
            lock (enabled) foreach (var f in featureNames ?? Array.Empty<string>()) enabled.Add(f);
        }

        internal static void VerifyEnabled(string featureName)
        {
            lock (enabled)
                if (!enabled.Contains(featureName))
                    throw new FeatureNotEnabledException($"This feature is experimental: call ExperimentalFeatures.Enable(\"{featureName}\") first.");
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<string> Cc { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath, string contentType = null)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
        public string FileName => Path.GetFileName(FullPath);
    }

    public static class Email
    {
        private static readonly object gate = new object();

        /// <summary>Hands the message to the "mail app": $HOME/outbox/&lt;time&gt;[-n]/ receives
        /// message.txt (recipients, subject, body) and a copy of each attachment.</summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            message ??= new EmailMessage();
            var attachments = message.Attachments ?? new List<EmailAttachment>();
            if (attachments.Count > 0) ExperimentalFeatures.VerifyEnabled("EmailAttachments_Experimental");
            var missing = attachments.FirstOrDefault(a => !File.Exists(a.FullPath));
            if (missing != null) throw new FileNotFoundException("Attachment not found.", missing.FullPath);

            var outbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "outbox");
            string dir;
            lock (gate)
            {
                var stem = Path.Combine(outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
                dir = stem;
                // Two messages composed within the same millisecond get the folders <time> and
                // <time>-1. The lock keeps two threads from choosing the same free name before
                // either of them creates it.
                for (var n = 1; Directory.Exists(dir); n++) dir = $"{stem}-{n}";
                Directory.CreateDirectory(dir);
            }

            var names = new List<string>();
            foreach (var a in attachments)
            {
                var name = a.FileName;
                // A name already used in this message (ignoring case), or the name message.txt,
                // gets a counter before its extension. A second photo.jpg is copied as
                // photo-1.jpg, and a third as photo-2.jpg.
                for (var n = 1; names.Contains(name, StringComparer.OrdinalIgnoreCase) || name == "message.txt"; n++)
                    name = $"{Path.GetFileNameWithoutExtension(a.FileName)}-{n}{Path.GetExtension(a.FileName)}";
                File.Copy(a.FullPath, Path.Combine(dir, name));
                names.Add(name);
            }

            string Join(List<string> l) => string.Join(", ", l ?? new List<string>());
            var text = new StringBuilder()
                .Append("To: ").AppendLine(Join(message.To))
                .Append("Cc: ").AppendLine(Join(message.Cc))
                .Append("Bcc: ").AppendLine(Join(message.Bcc))
                .Append("Subject: ").AppendLine(message.Subject ?? "")
                .Append("Attachments: ").AppendLine(string.Join(", ", names))
                .AppendLine()
                .AppendLine(message.Body ?? "");
            File.WriteAllText(Path.Combine(dir, "message.txt"), text.ToString());
            return Task.CompletedTask;
        }
    }
}
