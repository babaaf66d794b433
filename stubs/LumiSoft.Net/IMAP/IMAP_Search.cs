// Replacement for LumiSoft.Net (not served by NuGet), written from this project's callers: IMAP SEARCH keys as MailKit queries.
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit.Search;

namespace LumiSoft.Net.IMAP
{
    public abstract class IMAP_Search_Key
    {
        internal Func<SearchQuery> Query;

        // An empty value matches every mail, as the server answers it.
        internal static Func<SearchQuery> Contains(string value, Func<string, SearchQuery> query) => () => string.IsNullOrEmpty(value) ? SearchQuery.All : query(value);
    }

    public class IMAP_Search_Key_Group : IMAP_Search_Key
    {
        public IMAP_Search_Key_Group() { Query = () => Keys.Count == 0 ? SearchQuery.All : Keys.Select(k => k.Query()).Aggregate(SearchQuery.And); }

        public List<IMAP_Search_Key> Keys { get; } = new List<IMAP_Search_Key>();
    }

    public class IMAP_Search_Key_Or : IMAP_Search_Key
    {
        public IMAP_Search_Key_Or(IMAP_Search_Key key1, IMAP_Search_Key key2) { Query = () => SearchQuery.Or(key1.Query(), key2.Query()); }
    }

    public class IMAP_Search_Key_Subject : IMAP_Search_Key
    {
        public IMAP_Search_Key_Subject(string value) { Query = Contains(value, SearchQuery.SubjectContains); }
    }

    public class IMAP_Search_Key_Body : IMAP_Search_Key
    {
        public IMAP_Search_Key_Body(string value) { Query = Contains(value, SearchQuery.BodyContains); }
    }

    public class IMAP_Search_Key_From : IMAP_Search_Key
    {
        public IMAP_Search_Key_From(string value) { Query = Contains(value, SearchQuery.FromContains); }
    }

    public class IMAP_Search_Key_To : IMAP_Search_Key
    {
        public IMAP_Search_Key_To(string value) { Query = Contains(value, SearchQuery.ToContains); }
    }

    public class IMAP_Search_Key_Since : IMAP_Search_Key
    {
        public IMAP_Search_Key_Since(DateTime date) { Query = () => SearchQuery.DeliveredAfter(date); }
    }

    public class IMAP_Search_Key_Before : IMAP_Search_Key
    {
        public IMAP_Search_Key_Before(DateTime date) { Query = () => SearchQuery.DeliveredBefore(date); }
    }

    public class IMAP_Search_Key_Larger : IMAP_Search_Key
    {
        public IMAP_Search_Key_Larger(int value) { Query = () => SearchQuery.LargerThan(value); }
    }

    public class IMAP_Search_Key_Smaller : IMAP_Search_Key
    {
        public IMAP_Search_Key_Smaller(int value) { Query = () => SearchQuery.SmallerThan(value); }
    }

    public class IMAP_Search_Key_Unseen : IMAP_Search_Key
    {
        public IMAP_Search_Key_Unseen() { Query = () => SearchQuery.NotSeen; }
    }

    public class IMAP_Search_Key_Undraft : IMAP_Search_Key
    {
        public IMAP_Search_Key_Undraft() { Query = () => SearchQuery.NotDraft; }
    }

    public class IMAP_Search_Key_Header : IMAP_Search_Key
    {
        public IMAP_Search_Key_Header(string fieldName, string value) { Query = () => SearchQuery.HeaderContains(fieldName, value); }
    }

    public class IMAP_Search_Key_Keyword : IMAP_Search_Key
    {
        public IMAP_Search_Key_Keyword(string value) { Query = () => SearchQuery.HasKeyword(value); }
    }
}
