/*
 * Abstract per-folder mail cache: ContainsKey and Add must be overridden, while the indexer and
 * CacheBody return null and GetUidListCacheBody does nothing unless a subclass overrides them.
 */
using System.Collections.Generic;
using GarraRex.Entity;

namespace GarraRex.Business.MailReceive
{
    public abstract class ICacheMail
    {
        public abstract bool ContainsKey(string folder);

        public abstract IMailDictory Add(string folder);

        public virtual IMailDictory this[string folder]
        {
            get { return null; }
        }

        public virtual MailHeaderAndBody CacheBody(string folder,string mailId)
        {
            return null;
        }

        public virtual void GetUidListCacheBody(string folder, List<string> uidList)
        {
        }
    }
}
