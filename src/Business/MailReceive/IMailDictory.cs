/*
 * Abstract store of MailHeaderAndBody entries keyed by uId; subclasses supply lookup, removal,
 * both Add forms and the backing dictionary, and the indexer returns null unless overridden.
 */
using System.Collections.Generic;
using GarraRex.Entity;

namespace GarraRex.Business.MailReceive
{
    public abstract class IMailDictory
    {
        public abstract bool ContainsKey(string uId);

        public abstract bool Remove(string uId);

        public abstract void Add(string uId,MailHeaderAndBody mailBody);

        public abstract void Add(KeyValuePair<string, MailHeaderAndBody> one);

        public abstract IDictionary<string, MailHeaderAndBody> CacheMail { get; set; }
        public virtual MailHeaderAndBody this[string uId]
        {
            get { return null;}
        }
    }
}
