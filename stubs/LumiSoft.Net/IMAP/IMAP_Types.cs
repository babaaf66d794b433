// Replacement for LumiSoft.Net (not served by NuGet), written from this project's callers: IMAP sets, flags, fetch items and responses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MimeKit;

namespace LumiSoft.Net.IMAP
{
    public class IMAP_t_SeqSet
    {
        internal List<uint[]> Ranges = new List<uint[]>();

        public static IMAP_t_SeqSet Parse(string value)
        {
            IMAP_t_SeqSet set = new IMAP_t_SeqSet();
            foreach (string part in value.Split(','))
            {
                uint[] r = part.Split(':').Select(v => v.Trim() == "*" ? uint.MaxValue : uint.Parse(v.Trim())).ToArray();
                set.Ranges.Add(new uint[] { Math.Min(r[0], r[r.Length - 1]), Math.Max(r[0], r[r.Length - 1]) });
            }
            return set;
        }
    }

    public class IMAP_SequenceSet
    {
        internal IMAP_t_SeqSet Set;

        public void Parse(string value) { Set = IMAP_t_SeqSet.Parse(value); }
    }

    public enum IMAP_Flags_SetType { Add, Remove }

    [Flags]
    public enum IMAP_MessageFlags { Seen = 1, Answered = 2, Flagged = 4, Draft = 16 }

    // System flags are kept as "\Seen" etc. (with or without the backslash on input), anything else is a keyword.
    public class IMAP_t_MsgFlags : IEnumerable<string>
    {
        public const string Seen = "Seen", Deleted = "Deleted";
        static readonly string[] s_system = { "Seen", "Answered", "Flagged", "Deleted", "Draft", "Recent" };
        readonly List<string> m_flags = new List<string>();

        public IMAP_t_MsgFlags(params string[] flags)
        {
            foreach (string f in flags.Where(f => !string.IsNullOrEmpty(f)))
            {
                string s = s_system.FirstOrDefault(x => x.Equals(f.TrimStart('\\'), StringComparison.OrdinalIgnoreCase));
                m_flags.Add(s != null ? "\\" + s : f);
            }
        }

        internal IMAP_t_MsgFlags(MessageFlags flags, IEnumerable<string> keywords)
            : this(s_system.Where(s => flags.HasFlag((MessageFlags)Enum.Parse(typeof(MessageFlags), s))).Concat(keywords ?? new string[0]).ToArray()) { }

        public static IMAP_t_MsgFlags Parse(string value)
        {
            return new IMAP_t_MsgFlags(value.Trim('(', ')').Split(' '));
        }

        internal MessageFlags System => m_flags.Where(f => f[0] == '\\').Aggregate(MessageFlags.None, (a, f) => a | (MessageFlags)Enum.Parse(typeof(MessageFlags), f.Substring(1)));

        internal string[] Keywords => m_flags.Where(f => f[0] != '\\').ToArray();

        public IEnumerator<string> GetEnumerator() { return m_flags.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class IMAP_t_Fetch_i
    {
        internal MessageSummaryItems Items;
    }

    public class IMAP_t_Fetch_i_Envelope : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_Envelope() { Items = MessageSummaryItems.Envelope; } }

    public class IMAP_t_Fetch_i_InternalDate : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_InternalDate() { Items = MessageSummaryItems.InternalDate; } }

    public class IMAP_t_Fetch_i_Rfc822Size : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_Rfc822Size() { Items = MessageSummaryItems.Size; } }

    public class IMAP_t_Fetch_i_Flags : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_Flags() { Items = MessageSummaryItems.Flags; } }

    public class IMAP_t_Fetch_i_Uid : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_Uid() { Items = MessageSummaryItems.UniqueId; } }

    public class IMAP_t_Fetch_i_Rfc822Header : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_Rfc822Header() { Items = MessageSummaryItems.Headers; } }

    public class IMAP_t_Fetch_i_Body : IMAP_t_Fetch_i { public IMAP_t_Fetch_i_Body() { Items = MessageSummaryItems.Body; } }

    // The whole message; fetched, like RFC822, with \Seen set on it.
    public class IMAP_t_Fetch_i_Rfc822 : IMAP_t_Fetch_i { }

    public abstract class IMAP_Fetch_DataItem { }

    public class IMAP_Fetch_DataItem_Rfc822 : IMAP_Fetch_DataItem { }

    public abstract class IMAP_r { }

    public abstract class IMAP_r_u : IMAP_r { }

    public class IMAP_r_u_List : IMAP_r_u
    {
        public IMAP_r_u_List(string folderName) { FolderName = folderName; }

        public string FolderName { get; }
    }

    public class IMAP_Quota_Entry
    {
        public IMAP_Quota_Entry(long currentUsage, long maxUsage) { CurrentUsage = currentUsage; MaxUsage = maxUsage; }

        public long CurrentUsage { get; }
        public long MaxUsage { get; }
    }

    public class IMAP_r_u_Quota : IMAP_r_u
    {
        public IMAP_r_u_Quota(IMAP_Quota_Entry[] entries) { Entries = entries; }

        public IMAP_Quota_Entry[] Entries { get; }
    }

    public class IMAP_t_Fetch_r_i_Uid { public long UID { get; internal set; } }

    public class IMAP_t_Fetch_r_i_InternalDate { public DateTime Date { get; internal set; } }

    public class IMAP_t_Fetch_r_i_Rfc822Size { public int Size { get; internal set; } }

    public class IMAP_t_Fetch_r_i_Flags { public IMAP_t_MsgFlags Flags { get; internal set; } }

    public class IMAP_t_Fetch_r_i_Rfc822Header { public Stream Stream { get; internal set; } }

    public class IMAP_t_Fetch_r_i_Rfc822 { public Stream Stream { get; internal set; } }

    // One message of a FETCH; items that were not asked for are null.
    public class IMAP_r_u_Fetch : IMAP_r_u
    {
        internal IMAP_r_u_Fetch(IMessageSummary s, Stream message)
        {
            UID = new IMAP_t_Fetch_r_i_Uid { UID = s.UniqueId.Id };
            if (s.InternalDate != null) InternalDate = new IMAP_t_Fetch_r_i_InternalDate { Date = s.InternalDate.Value.LocalDateTime };
            if (s.Size != null) Rfc822Size = new IMAP_t_Fetch_r_i_Rfc822Size { Size = (int)s.Size.Value };
            if (s.Flags != null) Flags = new IMAP_t_Fetch_r_i_Flags { Flags = new IMAP_t_MsgFlags(s.Flags.Value, s.Keywords) };
            // The header block is rewritten from MimeKit's parsed headers with CRLF line ends
            // rather than passed on as the bytes the server sent.
            if (s.Headers != null)
            {
                MemoryStream ms = new MemoryStream();
                FormatOptions fo = FormatOptions.Default.Clone();
                fo.NewLineFormat = NewLineFormat.Dos;
                s.Headers.WriteTo(fo, ms);
                ms.Position = 0;
                Rfc822Header = new IMAP_t_Fetch_r_i_Rfc822Header { Stream = ms };
            }
            if (message != null) Rfc822 = new IMAP_t_Fetch_r_i_Rfc822 { Stream = message };
        }

        public IMAP_t_Fetch_r_i_Uid UID { get; }
        public IMAP_t_Fetch_r_i_InternalDate InternalDate { get; }
        public IMAP_t_Fetch_r_i_Rfc822Size Rfc822Size { get; }
        public IMAP_t_Fetch_r_i_Flags Flags { get; }
        public IMAP_t_Fetch_r_i_Rfc822Header Rfc822Header { get; }
        public IMAP_t_Fetch_r_i_Rfc822 Rfc822 { get; }
    }
}
