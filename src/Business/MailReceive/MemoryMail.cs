/*
 * Keeps downloaded mail bodies in memory, mapping folder name to a per-folder dictionary keyed by
 * message UID, and fetches missing bodies through the shared receiver in StaticVariable. CacheBody
 * returns a cached entry that already has its Mime; otherwise it selects the folder, downloads the
 * body, and stores or updates the entry. No sender-specific body rebuilding is done and no
 * exceptions are caught.
 */
using System;
using System.Collections.Generic;
using GarraRex.Core.Common;
using GarraRex.Entity;

namespace GarraRex.Business.MailReceive
{
    /// <summary>
    /// 通过内存的方式来缓存邮件体
    /// </summary>
    public class MemoryMail : ICacheMail
    {
        //邮件夹名字=邮件夹各邮件
        private IDictionary<string, MemoryMailDictory> m_cacheMail = new Dictionary<string, MemoryMailDictory>();

        /// <summary>
        /// 邮件夹对象
        /// </summary>
        public override IMailDictory this[string folder]
        {
            get
            {
                try
                {
                    if (m_cacheMail.ContainsKey(folder))
                    {
                        return m_cacheMail[folder];
                    }
                }
                catch (Exception ex)
                {
                    Log4Net.Log.Error(ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// 是否已经包含邮件夹
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public override bool ContainsKey(string folder)
        {
            try
            {
                if (m_cacheMail.ContainsKey(folder))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 添加一个邮件夹对象
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public override IMailDictory Add(string folder)
        {
            // Returns null when the folder already exists, so CacheBody uses this[folder] ??
            // Add(folder).
            if (!m_cacheMail.ContainsKey(folder))
            {
                MemoryMailDictory mmd = new MemoryMailDictory();
                m_cacheMail.Add(folder, mmd);
                return mmd;
            }
            else
                return null;
        }

        //缓存邮件体，从服务器下载正文及附件到本地
        public override MailHeaderAndBody CacheBody(string folder, string sMID)
        {
            IMailDictory imd = null;
            if (m_cacheMail.ContainsKey(folder)) imd = m_cacheMail[folder];
            MailHeaderAndBody mib = imd == null ? null : imd[sMID];
            if (mib != null && mib.Mime != null) return mib;

            StaticVariable.s_bllmrCurr.SelectFolder(folder);//文件夹可能不同
            MailHeaderAndBody homb = StaticVariable.s_bllmrCurr.ReceiveCacheBody(sMID, null);
            
            // If the download returns null and nothing was cached, both are null and null is
            // returned.
            if (!object.ReferenceEquals(mib, homb))
            {
                //内存中没有则添加
                if (mib == null)
                {
                    imd = this[folder] ?? Add(folder);
                    imd.Add(sMID, homb);
                    mib = homb;
                }
                else
                {
                    // An existing entry without Mime receives both Mime and BodyText from the
                    // download, and the cached instance itself is kept.
                    mib.Mime = homb.Mime;
                    mib.BodyText = homb.BodyText;
                }
            }

            return mib;
        }

        /// <summary>
        /// 缓存邮件体
        /// </summary>
        /// <param name="folder">必需已经存在</param>
        /// <param name="lssMID"></param>
        /// <returns></returns>
        public override void GetUidListCacheBody(string folder, List<string> lssMID)
        {
            // A null or empty list returns at once. Nothing here catches, so an exception on one
            // UID stops the remaining ones.
            if (lssMID == null || lssMID.Count == 0) return;

            foreach (string s in lssMID)
            {
                CacheBody(folder, s);
            }
        }
    }
}
