// Replacement for LumiSoft.Net (not served by NuGet), written from this project's callers: an IMAP client on MailKit's ImapClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace LumiSoft.Net.IMAP.Client
{
    public class IMAP_ClientException : Exception
    {
        public IMAP_ClientException(string message, Exception inner) : base(message, inner) { }
    }

    public class IMAP_Client_SelectedFolder
    {
        readonly IMailFolder m_folder;

        internal IMAP_Client_SelectedFolder(IMailFolder folder) { m_folder = folder; }

        public long UidNext => m_folder.UidNext?.Id ?? 0;
        public int MessagesCount => m_folder.Count;
    }

    public class IMAP_Client_Fetch_Rfc822_EArgs : EventArgs
    {
        public Stream Stream { get; set; }

        public event EventHandler StoringCompleted;

        internal void OnStoringCompleted() { StoringCompleted?.Invoke(this, EventArgs.Empty); }
    }

    public class IMAP_Client_FetchHandler
    {
        public event EventHandler<IMAP_Client_Fetch_Rfc822_EArgs> Rfc822;

        internal void OnRfc822(IMAP_Client_Fetch_Rfc822_EArgs e) { Rfc822?.Invoke(this, e); }
    }

    public class IMAP_Client
    {
        // The project's server has a self-signed certificate, so any certificate is taken.
        readonly ImapClient m_client = new ImapClient { ServerCertificateValidationCallback = (s, c, h, e) => true, CheckCertificateRevocation = false };
        IMailFolder m_selected;

        public bool IsConnected => m_client.IsConnected;
        public bool IsAuthenticated => m_client.IsAuthenticated;
        public IMAP_Client_SelectedFolder SelectedFolder => m_selected == null ? null : new IMAP_Client_SelectedFolder(m_selected);

        IMailFolder Sel => m_selected ?? throw new InvalidOperationException("No folder is selected.");

        public void Connect(string host, int port, bool ssl)
        {
            m_client.Connect(host, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        public void Login(string userName, string password)
        {
            try { m_client.Authenticate(userName, password); }
            catch (AuthenticationException ex) { throw new IMAP_ClientException(ex.Message, ex); }
        }

        public void Noop() { m_client.NoOp(); }

        public void Disconnect()
        {
            m_selected = null;
            if (m_client.IsConnected) m_client.Disconnect(true);
        }

        public void SelectFolder(string folder)
        {
            IMailFolder f = m_client.GetFolder(folder);
            f.Open(FolderAccess.ReadWrite);
            m_selected = f;
        }

        /// <summary>
        /// The filter is ignored and every folder under the first personal namespace is returned,
        /// unlike LumiSoft, which sends the filter as the LIST pattern.
        /// </summary>
        public IMAP_r_u_List[] GetFolders(string filter)
        {
            return m_client.GetFolders(m_client.PersonalNamespaces[0]).Select(f => new IMAP_r_u_List(f.FullName)).ToArray();
        }

        IMailFolder Parent(string path, out string name)
        {
            FolderNamespace ns = m_client.PersonalNamespaces[0];
            int i = path.LastIndexOf(ns.DirectorySeparator);
            name = path.Substring(i + 1);
            return i < 0 ? m_client.GetFolder(ns) : m_client.GetFolder(path.Substring(0, i));
        }

        public void CreateFolder(string folder) { Parent(folder, out string name).Create(name, true); }

        public void DeleteFolder(string folder) { m_client.GetFolder(folder).Delete(); }

        public void RenameFolder(string folder, string newFolder)
        {
            IMailFolder parent = Parent(newFolder, out string name);
            m_client.GetFolder(folder).Rename(parent, name);
        }

        public IMAP_r[] GetFolderQuotaRoots(string folder)
        {
            FolderQuota q = m_client.GetFolder(folder).GetQuota();
            List<IMAP_Quota_Entry> entries = new List<IMAP_Quota_Entry>();
            if (q.StorageLimit != null) entries.Add(new IMAP_Quota_Entry(q.CurrentStorageSize ?? 0, q.StorageLimit.Value));
            if (q.MessageLimit != null) entries.Add(new IMAP_Quota_Entry(q.CurrentMessageCount ?? 0, q.MessageLimit.Value));
            return new IMAP_r[] { new IMAP_r_u_Quota(entries.ToArray()) };
        }

        // Returns UIDs, or sequence numbers when uid is false; the charset is chosen by MailKit.
        public int[] Search(bool uid, Encoding charset, IMAP_Search_Key criteria)
        {
            IList<UniqueId> ids = Sel.Search(criteria == null ? SearchQuery.All : criteria.Query());
            if (uid) return ids.Select(u => (int)u.Id).ToArray();
            return Sel.Fetch(ids, new FetchRequest(MessageSummaryItems.UniqueId)).Select(s => s.Index + 1).ToArray();
        }

        // UID ranges (an open end is "*"), or the 0-based indexes of sequence numbers.
        IEnumerable<IList<UniqueId>> Uids(IMAP_t_SeqSet set)
        {
            return set.Ranges.Select(r => new UniqueIdRange(new UniqueId(r[0]), new UniqueId(r[1])));
        }

        IList<int> Indexes(IMAP_t_SeqSet set)
        {
            uint n = (uint)Sel.Count;
            // only "*" stands for the last mail: a number past it is refused, as the server answers BAD
            if (set.Ranges.Any(r => r.Any(v => v > n && v != uint.MaxValue))) throw new IMAP_ClientException("Invalid messageset", null);
            return Enumerable.Range(1, (int)n).Where(i => set.Ranges.Any(r => i >= Math.Min(r[0], n) && i <= Math.Min(r[1], n))).Select(i => i - 1).ToList();
        }

        // Calls back once per message with an IMAP_r_u_Fetch.
        public void Fetch(bool uid, IMAP_t_SeqSet seqSet, IMAP_t_Fetch_i[] items, EventHandler<EventArgs<IMAP_r_u>> callback)
        {
            FetchRequest req = new FetchRequest(items.Aggregate(MessageSummaryItems.UniqueId, (a, i) => a | i.Items));
            IEnumerable<IMessageSummary> list = uid ? Uids(seqSet).SelectMany(u => Sel.Fetch(u, req)).ToList() : Sel.Fetch(Indexes(seqSet), req);
            bool whole = items.Any(i => i is IMAP_t_Fetch_i_Rfc822);
            // unsolicited FETCH responses (flag changes from other sessions) carry only some of the items
            foreach (IMessageSummary s in list.Where(m => (m.Fields & req.Items) == req.Items))
            {
                Stream message = null;
                if (whole)
                {
                    message = Sel.GetStream(s.UniqueId);
                    Sel.Store(new[] { s.UniqueId }, new StoreFlagsRequest(StoreAction.Add, MessageFlags.Seen) { Silent = true });
                }
                callback(this, new EventArgs<IMAP_r_u>(new IMAP_r_u_Fetch(s, message)));
            }
        }

        public void Fetch(bool uid, IMAP_SequenceSet seqSet, IMAP_Fetch_DataItem[] items, IMAP_Client_FetchHandler handler)
        {
            Fetch(uid, seqSet.Set, new IMAP_t_Fetch_i[] { new IMAP_t_Fetch_i_Rfc822() }, (s, e) =>
            {
                IMAP_Client_Fetch_Rfc822_EArgs args = new IMAP_Client_Fetch_Rfc822_EArgs();
                handler.OnRfc822(args);
                if (args.Stream == null) return;
                ((IMAP_r_u_Fetch)e.Value).Rfc822.Stream.CopyTo(args.Stream);
                args.OnStoringCompleted();
            });
        }

        public void StoreMessageFlags(bool uid, IMAP_t_SeqSet seqSet, IMAP_Flags_SetType setType, IMAP_t_MsgFlags flags)
        {
            StoreAction action = setType == IMAP_Flags_SetType.Add ? StoreAction.Add : StoreAction.Remove;
            StoreFlagsRequest req = new StoreFlagsRequest(action, flags.System, flags.Keywords) { Silent = true };
            if (uid) foreach (IList<UniqueId> u in Uids(seqSet)) Sel.Store(u, req);
            else Sel.Store(Indexes(seqSet), req);
        }

        public void StoreMessageFlags(bool uid, IMAP_SequenceSet seqSet, IMAP_Flags_SetType setType, string[] flags)
        {
            StoreMessageFlags(uid, seqSet.Set, setType, new IMAP_t_MsgFlags(flags));
        }

        public void StoreMessageFlags(bool uid, IMAP_SequenceSet seqSet, IMAP_Flags_SetType setType, IMAP_MessageFlags flags)
        {
            StoreMessageFlags(uid, seqSet.Set, setType, Flags(flags));
        }

        static IMAP_t_MsgFlags Flags(IMAP_MessageFlags flags)
        {
            return new IMAP_t_MsgFlags((MessageFlags)Enum.Parse(typeof(MessageFlags), flags.ToString()), null);
        }

        /// <summary>
        /// expungeIfNoMove is ignored here and MailKit's MoveTo chooses its own fallback, unlike
        /// LumiSoft, which uses the flag to decide whether copied messages are expunged when the
        /// server lacks MOVE.
        /// </summary>
        public void MoveMessages(bool uid, IMAP_t_SeqSet seqSet, string targetFolder, bool expungeIfNoMove)
        {
            IMailFolder target = m_client.GetFolder(targetFolder);
            if (uid) foreach (IList<UniqueId> u in Uids(seqSet)) Sel.MoveTo(u, target);
            else Sel.MoveTo(Indexes(seqSet), target);
        }

        public void CopyMessages(bool uid, IMAP_t_SeqSet seqSet, string targetFolder)
        {
            IMailFolder target = m_client.GetFolder(targetFolder);
            if (uid) foreach (IList<UniqueId> u in Uids(seqSet)) Sel.CopyTo(u, target);
            else Sel.CopyTo(Indexes(seqSet), target);
        }

        public void Expunge() { Sel.Expunge(); }

        // APPEND of count bytes read from the message stream.
        public void StoreMessage(string folder, IMAP_t_MsgFlags flags, DateTime internalDate, Stream message, int count)
        {
            byte[] buf = new byte[count];
            int n = 0, r;
            while (n < count && (r = message.Read(buf, n, count - n)) > 0) n += r;
            MimeMessage msg = MimeMessage.Load(new MemoryStream(buf, 0, n));
            m_client.GetFolder(folder).Append(new AppendRequest(msg, flags.System, flags.Keywords, internalDate));
        }

        public void StoreMessage(string folder, IMAP_MessageFlags flags, DateTime internalDate, Stream message, int count)
        {
            StoreMessage(folder, Flags(flags), internalDate, message, count);
        }
    }
}
