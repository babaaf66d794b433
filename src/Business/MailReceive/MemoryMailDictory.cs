/*
 * Keeps mail in an in-memory dictionary keyed by uId, implementing IMailDictory. Adds skip keys
 * already present, so the first entry stays. The indexer and ContainsKey log and swallow
 * exceptions and answer null or false, while Remove and Add let them through.
 */
using System;
using System.Collections.Generic;
using GarraRex.Entity;
using GarraRex.Core.Common.Log4Net;

namespace GarraRex.Business.MailReceive
{
    public class MemoryMailDictory : IMailDictory
    {
        private IDictionary<string, MailHeaderAndBody>
            m_cacheMail = new Dictionary<string, MailHeaderAndBody>();
        /// <summary>
        /// Assigning CacheMail swaps the whole store, so every later lookup, add and remove acts on
        /// the assigned dictionary.
        /// </summary>
        public override IDictionary<string, MailHeaderAndBody> CacheMail { get { return m_cacheMail; } set { m_cacheMail = value; } }

        public override MailHeaderAndBody this[string uId]
        {
            get {
                try
                {
                    // A missing uId yields null instead of KeyNotFoundException; with the default
                    // Dictionary, a null uId throws ArgumentNullException, which is logged and
                    // also yields null.
                    if (m_cacheMail.ContainsKey(uId))
                    {
                        return m_cacheMail[uId];
                    }
                }catch(Exception ex)
                {
                    Log.Error(ex.Message);
                }
                return null;
            }
        }

        public override  bool ContainsKey(string uId)
        {
            try
            {
                if (m_cacheMail.ContainsKey(uId))
                {
                    return true;
                }
            }catch(Exception ex)
            {
                Log.Error(ex.Message);
            }
            return false;
        }

        public override  bool Remove(string uId)
        {
            // Unlike the lookups this has no try/catch, so an exception from the dictionary
            // reaches the caller.
            if (!m_cacheMail.ContainsKey(uId)) return false;
            m_cacheMail.Remove(uId);
            return true;
        }

        public override void Add(string uId,MailHeaderAndBody mailBody)
        {
            // A duplicate uId is ignored rather than overwritten: Add("7", a) then Add("7", b)
            // leaves a stored under "7".
            if (!m_cacheMail.ContainsKey(uId))
            {
                m_cacheMail.Add(uId, mailBody);                
            }
        }

        public override void Add(KeyValuePair<string,MailHeaderAndBody> one)
        {
            if (!m_cacheMail.ContainsKey(one.Key))
            {
                m_cacheMail.Add(one.Key, one.Value);
            }
        }
    }
}
