/*
 * Wraps an ImapCommand connection to one IMAP account and keeps a per-folder cache of
 * MailHeaderAndBody objects, keyed by the canonical name of the folder from the last successful
 * SelectFolder. Callers connect, log in and select a folder first; header and body fetches then
 * fill the cache through MHABMap, which every cache-based method looks up again for the current
 * folder. GetBody copies custom header fields and in-body approval data into the cached object and
 * can rewrite HTML font sizes. ReceiveAttachments loads the body, then collects attachment bytes
 * from MIME parts, uuencoded text and winmail.dat containers, and parses any text/calendar part
 * into meeting fields. The remaining methods run folder, flag, move, store and search commands on
 * the server, and several of them bypass the cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LumiSoft.Net.Mail;
using LumiSoft.Net.IMAP;
using LumiSoft.Net.MIME;
using GarraRex.Entity;
using GarraRex.Core;
using GarraRex.Core.NetWork;
using GarraRex.Core.Common;
using GarraRex.Core.ControlRelated;
using GarraRex.Core.Common.ConstData;
using GarraRex.Core.Common.Log4Net;

namespace GarraRex.Business.MailReceive
{
    public class BllMailReceive
    {
        ICacheMail m_icm;//缓存邮件 
        /// <summary>
        /// Stored and returned through AttachLimit; no other member of this class reads it.
        /// </summary>
        string m_strAttachLimit;

        string m_serverIP="mail01.corp.example";

        /// <summary>
        /// 993 is the well-known port for IMAP over implicit TLS, and Connect passes it unchanged
        /// to CmdConnect.
        /// </summary>
        int m_serverPort=993;

        string m_userName="";
        string m_passWord="";

        /// <summary>
        /// There is one command object per instance, so every server call here shares its single
        /// connection and its selected folder; copy builds a second instance to get a separate
        /// connection.
        /// </summary>
        ImapCommand m_imapcmd = new ImapCommand();

        /// <summary>
        /// Canonical name of the last folder selected successfully, used as the key into m_icm. It
        /// stays empty until SelectFolder succeeds, and while it is empty GetDicMail,
        /// AddMailToDicMail and Search throw ArgumentException.
        /// </summary>
        string m_sSelectCanonicalFolderNameCurr = "";

        public BllMailReceive()
        {
            // Only the exact setting "File" gives FileMail; any other value, including a different
            // case such as "file", gives MemoryMail.
            if (GarraRex.Properties.Settings.Default.cacheType == "File")
            {
                m_icm = new FileMail();
            }
            else
            {
                m_icm = new MemoryMail();
            }
        }

        /// <summary>
        /// 邮件服务器IP
        /// </summary>
        public string ServerIP
        {
            get { return m_serverIP; }
            set { m_serverIP = value; }
        }
        /// <summary>
        /// 邮件服务器端口
        /// </summary>
        public int ServerPort
        {
            get { return m_serverPort; }
            set { m_serverPort = value; }
        }
        /// <summary>
        /// 登陆账号
        /// </summary>
        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }
        /// <summary>
        /// 登陆密码
        /// </summary>
        public string PassWord
        {
            get { return m_passWord; }
            set { m_passWord = value; }
        }
        /// <summary>
        /// 附件大小限制
        /// </summary>
        public string AttachLimit
        {
            get { return m_strAttachLimit; }
            set { m_strAttachLimit = value; }
        }
        /// <summary>
        /// 判断IMAP是否连接
        /// </summary>
        public bool IsConnected
        {
            get { return m_imapcmd.IMAP_Client.IsConnected; }
        }
        /// <summary>
        /// 普通邮件头缓存
        /// </summary>
        public Dictionary<string, MailHeaderAndBody> MHABMap
        {
            get
            {
                // The map is looked up again on every access, so after SelectFolder switches
                // folders the same expression refers to the other folder's cache; it throws while
                // no folder has been selected.
                return GetDicMail(m_icm);
            }
        }

        /// <summary>
        /// 获取缓存的Mail集合（文件/内存）
        /// </summary>
        /// <returns></returns>
        Dictionary<string, MailHeaderAndBody> GetDicMail(ICacheMail icm)
        {
            if (String.IsNullOrEmpty(m_sSelectCanonicalFolderNameCurr)) throw new ArgumentException("'m_curSelectfold' is NULL/empty");
            // A folder entry is created on first use so a dictionary is always returned, unless
            // CacheMail has another type, in which case the as-cast yields null.
            IMailDictory imd = icm[m_sSelectCanonicalFolderNameCurr];
            if (imd == null)
            {
                icm.Add(m_sSelectCanonicalFolderNameCurr);
                imd = icm[m_sSelectCanonicalFolderNameCurr];
            }
            return imd.CacheMail as Dictionary<string, MailHeaderAndBody>;
        }

        /// <summary>
        /// Merges fetched headers into the current folder's cache, keyed by Uid. Without
        /// IsRefreshForced an entry already cached is kept and the fetched copy dropped; with it,
        /// the old entry is removed first so the fetched copy replaces it. For duplicate Uids
        /// within one list, the first copy is kept normally and the last copy when refresh is
        /// forced, because each later copy removes the one before it.
        /// </summary>
        void AddMailToDicMail(List<MailHeaderAndBody> lsmhab, bool IsRefreshForced = false)
        {
            if (String.IsNullOrEmpty(m_sSelectCanonicalFolderNameCurr)) throw new ArgumentException("'m_curSelectfold' is NULL/empty");
            if (!m_icm.ContainsKey(m_sSelectCanonicalFolderNameCurr))
            {
                m_icm.Add(m_sSelectCanonicalFolderNameCurr);
            }
            IMailDictory imd = m_icm[m_sSelectCanonicalFolderNameCurr];
            for (int i = 0; i < lsmhab.Count; i++)
            {
                if (IsRefreshForced) imd.Remove(lsmhab[i].Uid);
                if (!imd.ContainsKey(lsmhab[i].Uid))
                {
                    m_icm[m_sSelectCanonicalFolderNameCurr].Add(lsmhab[i].Uid, lsmhab[i]);
                }
                
            }
        }

        /// <summary>
        /// Builds a second instance with its own connection, the same server settings and the same
        /// credentials, and logs it in at once. AttachLimit and the selected folder are not carried
        /// over, so the new instance must call SelectFolder before any cache-based method. A failed
        /// login disconnects before throwing; a failed connect throws with the address and port in
        /// the message.
        /// </summary>
        public static BllMailReceive copy(BllMailReceive bllMailReceive)
        {
            BllMailReceive newBllMailReceive = new BllMailReceive();
            newBllMailReceive.ServerIP = bllMailReceive.ServerIP;
            newBllMailReceive.ServerPort = bllMailReceive.ServerPort;
            newBllMailReceive.UserName = bllMailReceive.UserName;
            newBllMailReceive.PassWord = bllMailReceive.PassWord;
            if (newBllMailReceive.Connect())
            {
                if (!newBllMailReceive.Login()) { newBllMailReceive.Disconnect(); throw new Exception("不能认证"); }
            }
            else
            {
                throw new Exception("ip:" + bllMailReceive.ServerIP + " port: " + bllMailReceive.ServerPort + ":连接失败");
            }
            return newBllMailReceive;
        }
        
#region 同服务器交互函数集
        /// <summary>
        /// 连接邮件服务器
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // Any exception from CmdConnect is written to the console and reported as false, so
            // callers only see a boolean.
            try
            {
                m_imapcmd.CmdConnect(ServerIP, ServerPort);//连接
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }
        /// <summary>
        /// 与邮件服务器断开连接
        /// </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            // Errors are swallowed the same way as in Connect, which lets SelectFolder drop a
            // broken session without an exception.
            try
            {
                m_imapcmd.CmdDisconnect();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }

        /// <summary>
        ///  使用IMAP协议登陆
        /// </summary>
        /// <returns></returns>
        /// 
        public bool Login()
        {
            // The transformed password is tried first, and only while the process-wide
            // StaticVariable.s_IsEncryptedLogin flag is set; after that the plain password is
            // tried. A successful plain login clears the flag, so later logins from every instance
            // skip the transformed attempt. Example: flag true, transformed login fails, plain
            // login succeeds, so the method returns true and the flag becomes false.
            bool isEnLogin = false;
            if (StaticVariable.s_IsEncryptedLogin)//加密登录
            {
                isEnLogin = EnLogin();
            }
            if (!isEnLogin)
            {
                isEnLogin = m_imapcmd.CmdLogOn(UserName, PassWord);
                if (isEnLogin)
                {
                    StaticVariable.s_IsEncryptedLogin = false;
                }
            }
            return isEnLogin;
        }

        private bool EnLogin()
        {
            // The password goes through MailProtect.PrefixAndSuffix before logon; the user name is
            // sent unchanged.
            string password = MailProtect.PrefixAndSuffix(PassWord);
            return m_imapcmd.CmdLogOn(UserName, password);
        }

        /// <summary>
        ///  获取所有邮件头,保存至MHABMap
        /// </summary>
        /// <returns></returns>
        /// 
        public void ReceiveHead(bool IsCacheCleared = true)
        {
            // By default the current folder's cache is emptied before the full header list is
            // fetched, so mails no longer on the server drop out of the cache; with false, fetched
            // headers are merged and cached entries are kept.
            if (IsCacheCleared) MHABMap.Clear();
            List<MailHeaderAndBody> lsmhab = m_imapcmd.CmdReceiveAllHead();
            AddMailToDicMail(lsmhab);
        }

        public string ReceiveHeadBySearchSubjects(string[] asSearchedTwoSubjects)
        {
            // The matching ids are joined with commas, so {3, 7, 12} becomes "3,7,12" and an empty
            // result becomes an empty string.
            int[] arr = m_imapcmd.CmdSearchMail(asSearchedTwoSubjects);
            return string.Join(",", Array.ConvertAll<int, string>(arr, t => t.ToString()));
        }

        public int[] Search(string sFolderName)
        {
            // A folder must already have been selected. The method then selects sFolderName,
            // possibly reconnecting, and runs the search with two empty strings as terms; it
            // returns null when the folder cannot be selected.
            if (String.IsNullOrEmpty(m_sSelectCanonicalFolderNameCurr)) throw new ArgumentException("'m_curSelectfold' is NULL/empty");
            if (!this.SelectFolder(sFolderName))
                return null;
            else
                return m_imapcmd.CmdSearchMail(new string[] { "", "" });
        }

        /// <summary>
        ///  获取指定邮件头,保存至MHABMap
        /// </summary>
        /// <returns></returns>
        public MailHeaderAndBody ReceiveHead(string sMID, bool IsRefreshForced=false)
        {
            // The cached header is returned when present, and the server is asked only on a miss.
            // IsRefreshForced evicts the entry first and is also passed on to CmdReceiveHead; a
            // missing folder entry is created.
            if (String.IsNullOrEmpty(sMID)) throw new ArgumentException("'id' is NULL/empty");
            if (!m_icm.ContainsKey(m_sSelectCanonicalFolderNameCurr))
            {
                m_icm.Add(m_sSelectCanonicalFolderNameCurr);
            }
            IMailDictory imd = m_icm[m_sSelectCanonicalFolderNameCurr];

            if (IsRefreshForced) imd.Remove(sMID);
            if (!imd.ContainsKey(sMID))
            { 

                MailHeaderAndBody mhab = m_imapcmd.CmdReceiveHead(sMID, IsRefreshForced);
                imd.Add(sMID, mhab);
            }
            return imd[sMID];
        }

        public void ReceiveHead(long startId, long endId, bool IsRefreshForced = false)
        {
            // Fetches headers for the ids from startId to endId, as CmdReceiveAllHead reads that
            // range, and merges them by Uid; existing entries are replaced only when refresh is
            // forced.
            List<MailHeaderAndBody> lsmhab = m_imapcmd.CmdReceiveAllHead(startId, endId);
            AddMailToDicMail(lsmhab, IsRefreshForced);
        }

        public void ReceiveHeadFromIdStart(long startid, bool IsRefreshForced = false)
        {
            // Does the same merge as the range overload, with only a start id passed to
            // CmdReceiveAllHead.
            List<MailHeaderAndBody> lsmhab = m_imapcmd.CmdReceiveAllHead(startid);
            AddMailToDicMail(lsmhab, IsRefreshForced);
         }

        /// <summary>
        /// 提取body，并和mhab整合,然后保存到MHABMap
        /// </summary>
        /// <param name="sMID">邮件ID</param>
        public MailHeaderAndBody ReceiveCacheBody(string sMID, MailHeaderAndBody mhabOut = null)
        {
            // Uses the caller's header object if one is given, otherwise the cached one, otherwise
            // a fetched header. The body itself is always fetched from the server, and the
            // returned object overwrites the cache entry for sMID.
            if (mhabOut == null)
            {
                if (MHABMap.ContainsKey(sMID)) mhabOut = MHABMap[sMID];
                else
                    mhabOut = ReceiveHead(sMID,false);
            }
            MailHeaderAndBody mhabWithBody = m_imapcmd.CmdReceiveBody(sMID, mhabOut);
            MHABMap[sMID] = mhabWithBody;
            return mhabWithBody;
        }
        public MailHeaderAndBody ReceiveBody(string sMID)
        {
            // Unlike ReceiveCacheBody, this hands the request to the cache store's CacheBody for
            // the current folder and returns its result.
            return m_icm.CacheBody(m_sSelectCanonicalFolderNameCurr, sMID);
        }
        //获取邮件体
        public void ReceiveSomeMailBody(List<string> lssMID)
        {
            // Passes the whole id list to the cache store in one call; nothing is returned, and
            // the results stay in the store.
            m_icm.GetUidListCacheBody(m_sSelectCanonicalFolderNameCurr, lssMID);
        }

        public List<MailHeaderAndBody> ReceiveHeadFromServerWithoutCache(string sMIDList)
        {
            // Fetches headers for a comma-separated uid list straight from the server; none of
            // them is added to the cache.
            return m_imapcmd.CmdReceiveHeadByUidListWithoutCache(sMIDList);
        }

        public List<string> GetFolder()
        {
            List<string> res = new List<string>();
            IMAP_r_u_List[] arr = m_imapcmd.CmdGetFolder();
            // A null server reply gives null rather than an empty list, so callers must check for
            // both.
            if (arr == null)
                return null;
            foreach (var v in arr)
            {
                res.Add(v.FolderName);
            }
            return res;
        } 

        /// <summary>
        /// 获取收件箱下一封邮件id
        /// </summary>
        /// <returns></returns>
        public long GetCurrentFolderNextMailId()
        {
            return m_imapcmd.CmdGetCurrentFolderNextMailId();
        }

        /// <summary>
        /// 获取目录下邮件总数量
        /// </summary>
        /// <returns></returns>
        public int GetCurrentFolderMailTotalCount()
        {
            return m_imapcmd.CmdGetCurrentFolderMailTotalCount();
        }

        /// <summary>
        /// 获取目录下未读邮件数量
        /// </summary>
        /// <returns></returns>
        public int GetCurrentFolderUnSeenMailCount()
        {
            return m_imapcmd.CmdGetCurrentFolderUnSeenMailCount();
        }

        /// <summary>
        /// 获取空间大小
        /// </summary>
        /// <returns></returns>
        public long GetQuotaUser(out long allQuota, string path)
        {
            // Both outputs start at -1, which also means no data on every early exit. Responses
            // are matched by runtime type name, not by cast. The first IMAP_r_u_Quota with
            // non-null Entries wins, and only its first entry is read: MaxUsage goes to allQuota
            // and CurrentUsage is returned.
            allQuota = -1;
            var arr = m_imapcmd.CmdGetUserQuota(path);
            if (arr == null)
                return -1;
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].GetType().Name == "IMAP_r_u_Quota")
                {
                    IMAP_r_u_Quota quotaObj = (IMAP_r_u_Quota)arr[i];
                    if (quotaObj.Entries != null)
                    {
                        allQuota = quotaObj.Entries[0].MaxUsage;
                        return quotaObj.Entries[0].CurrentUsage;
                    }

                }
            }
            return -1;
        }
        //获取邮件内容
        public string GetBody(string sMID,bool isNeedChangeFontSize)
        {
            // Loads the body if needed, copies custom header fields into the cached object, pulls
            // out in-body approval data and returns the body text, with font sizes normalised on
            // request. Any exception is logged and gives null, as does an entry or header that is
            // still missing after loading.
            try
            {
                // When the entry is missing or has no parsed MIME, the cache store is asked to
                // load the body. The map is read again afterwards because that call is what fills
                // it.
                if (!MHABMap.ContainsKey(sMID) || MHABMap[sMID].Mime == null)
                {
                    m_icm.CacheBody(m_sSelectCanonicalFolderNameCurr, sMID);
                    if (!MHABMap.ContainsKey(sMID)) { return null; }
                    if (MHABMap[sMID].Mime == null || MHABMap[sMID].Mime.Header == null) { return null; }
                }

                #region
                FileEncrypt fileEncrypt = FileEncrypt.GetInstance();
                // One B-encoding UTF-8 decoder is reused for the encoded-word values of
                // savSubject, csbg and csbu below.
                MIME_Encoding_EncodedWord mewencb = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);

                #region 提取邮件头 加密邮件

                MIME_h_Collection myHrds = MHABMap[sMID].Mime.Header;
                // Header names are compared with exact, case-sensitive equality. Each match
                // assigns to the cached object, so a header that appears twice ends up with the
                // value of its last occurrence.
                foreach (MIME_h myHrd in myHrds)
                {
                    string str_Name = myHrd.Name;
                    if (string.IsNullOrEmpty(str_Name))
                    {//跳过解析 in case: Header field name contains non ansi characters
                        continue;
                    }
                    string extraHeaderStr = myHrd.ValueToString().Trim();

                    #region//提取被加密邮件头
                    // These two header names are not literals: FileEncrypt.EncryptCode produces
                    // them at run time from the tag, and the header name must equal that output.
                    if (fileEncrypt.EncryptCode(fileEncrypt.EncryptTag).Equals(str_Name))
                    {
                        MHABMap[sMID].Encrypt = extraHeaderStr;
                    }
                    if (fileEncrypt.EncryptCode("BanDownReadTag").Equals(str_Name))
                    {
                        MHABMap[sMID].BanDownRead = extraHeaderStr;
                    }
                    #endregion
                    if ("MoodMark".Equals(str_Name))
                    {
                        MHABMap[sMID].MoodMark = extraHeaderStr;
                    }
                    // NeedNotice is set only for the exact value "1" and is never cleared here, so
                    // a cached true stays true.
                    if (str_Name == "ReturnReceipt" && "1".Equals(extraHeaderStr))
                    {
                        MHABMap[sMID].NeedNotice = true;
                    }
                    if (str_Name == "savEnterSendTo")
                    {
                        // The three audit recipient fields go through FilterExtraStrInHeaderVal,
                        // while the other fields keep the trimmed raw value.
                        MHABMap[sMID].SavEnterSendToVal = PublicMethod.FilterExtraStrInHeaderVal(extraHeaderStr);
                    }
                    if (str_Name == "savEnterCopyTo")//Cc: [audit] inner
                    {
                        MHABMap[sMID].SavEnterCopyToVal = PublicMethod.FilterExtraStrInHeaderVal(extraHeaderStr);
                    }
                    if (str_Name == "savEnterBlindTo")//bcc: [audit] inner
                    {
                        MHABMap[sMID].SavEnterBlindTo = PublicMethod.FilterExtraStrInHeaderVal(extraHeaderStr);
                    }
                    if (str_Name == "savSubject")//Title: [audit] outer
                    {
                        // The raw value is stored first, so if decoding throws the field still
                        // holds the undecoded text and the error is only logged.
                        MHABMap[sMID].SavSubjectVal = extraHeaderStr;
                        try
                        {
                            Log4Net.Log.Info("savSubject Encoding is:" + extraHeaderStr + ",from:" + MHABMap[sMID].From + ",Receivers:" + MHABMap[sMID].Received + "," + MHABMap[sMID].CC + "," + MHABMap[sMID].Bcc);
                            
                            MHABMap[sMID].SavSubjectVal = mewencb.Decode(extraHeaderStr);
                        }
                        catch (Exception e1)
                        {
                            Log4Net.Log.Error(string.Format("ConstData.MailHeaderExtraSign.AuditMailOrgSubjHeaderSign: sMID = {0}, header-value = {2}: EXP = {1}", sMID, e1.Message, extraHeaderStr));
                        }
                    }
                    if (str_Name == "CCType")
                    {
                        MHABMap[sMID].CCType = extraHeaderStr;
                    }
                    if (str_Name == "CCList")
                    {
                        MHABMap[sMID].CCList = extraHeaderStr;
                    }
                    #region self-audit

                    #region   internet self-audit
                    if (str_Name == "csnewbg")
                    {
                        MHABMap[sMID].BGApprover = extraHeaderStr;
                        // A mail counts as one to audit when either approver header equals the
                        // user name of StaticVariable.s_bllmrCurr, compared without regard to
                        // case.
                        if (!string.IsNullOrEmpty(extraHeaderStr) && string.Equals(extraHeaderStr, StaticVariable.s_bllmrCurr.UserName, StringComparison.OrdinalIgnoreCase))
                        {
                            MHABMap[sMID].IsAuditEmail = true;
                        }
                    }
                    if (str_Name == "intSecondApp")
                    {
                        MHABMap[sMID].ApprovalIntSecondApp = extraHeaderStr;
                        if (!string.IsNullOrEmpty(extraHeaderStr) && string.Equals(extraHeaderStr, StaticVariable.s_bllmrCurr.UserName, StringComparison.OrdinalIgnoreCase))
                        {
                            MHABMap[sMID].IsAuditEmail = true;
                        }
                    }
                    if (str_Name == "csflag")
                    {
                        MHABMap[sMID].IsInternetMail = extraHeaderStr;
                    }
                    if (str_Name == "cswhite")
                    {
                        MHABMap[sMID].IsInternetSenderWhiteList = extraHeaderStr;
                    }
                    if (str_Name == "csbg")
                    {
                        // Uses the same store-then-decode pattern as savSubject, so a failed
                        // decode leaves the raw value in place.
                        MHABMap[sMID].ApprovalBG = extraHeaderStr;
                        try
                        {
                            MHABMap[sMID].ApprovalBG = mewencb.Decode(extraHeaderStr);
                        }
                        catch (Exception ex)
                        {
                            Log4Net.Log.Error(string.Format("ConstData.MailHeaderExtraSign.ApprovalBG: sMID = {0}, header-value = {2}: EXP = {1}", sMID, ex.Message, extraHeaderStr));
                        }
                    }
                    if (str_Name == "csbu")
                    {
                        MHABMap[sMID].ApprovalBU = extraHeaderStr;
                        try
                        {
                            MHABMap[sMID].ApprovalBU = mewencb.Decode(extraHeaderStr);
                        }
                        catch (Exception ex)
                        {
                            Log4Net.Log.Error(string.Format("ConstData.MailHeaderExtraSign.ApprovalBU: sMID = {0}, header-value = {2}: EXP = {1}", sMID, ex.Message, extraHeaderStr));
                        }
                    }
                    if (str_Name == "internetapprover")
                    {
                        MHABMap[sMID].InternetApprover = extraHeaderStr;
                    }

                    if (str_Name == "CsWhiteKeyFlag")
                    {
                        MHABMap[sMID].HasWhiteKey = extraHeaderStr;
                    }
                    if (str_Name == "whiteKeyApprover")
                    {
                        MHABMap[sMID].WhiteKeyApprover = extraHeaderStr;
                    }
                    if (str_Name == "whiteKeySecurityBcc")
                    {
                        MHABMap[sMID].WhiteKeySecurityBcc = extraHeaderStr;
                    }
                    #endregion

                    if (str_Name == "PriorityFlag")
                    {
                        MHABMap[sMID].Priority = extraHeaderStr;
                    }
                    if (str_Name == "ConfidentialityFlag")
                    {
                        MHABMap[sMID].Confidentiality = extraHeaderStr;
                    }
                    if (str_Name == "ImportantFlag")
                    {
                        // The Important flag is sent to the server and added to the cached State
                        // list through SetMailFlags, and only when the list lacks it. NoForward
                        // works the same way when Sensitivity is exactly "Private".
                        if (MHABMap[sMID].State.Where(o => o == "Important").Count() < 1)
                        {
                            SetMailFlags(sMID, "Important");
                        }
                    }
                    if (str_Name == "Sensitivity" && "Private".Equals(extraHeaderStr))
                    {
                        if (MHABMap[sMID].State.Where(o => o == "NoForward").Count() < 1)
                            SetMailFlags(sMID, "NoForward");
                    }
                    if (str_Name == "NpiAuditNotice")
                    {
                        MHABMap[sMID].NpiAuditNotice = extraHeaderStr;
                    }
                    if (str_Name == "NpiAuditRefuseFlag")
                    {
                        MHABMap[sMID].NpiSendOuterFlag = extraHeaderStr;
                    }
                    #endregion

                }
                #endregion

                // Approval data in the body is extracted only for mails already marked as ones to
                // audit. This check runs after the header loop, so the approver headers above can
                // enable it; the body is then cut down to the part before the first marker.
                if (!string.IsNullOrEmpty(MHABMap[sMID].BodyText) && MHABMap[sMID].IsAuditEmail && MHABMap[sMID].BodyText.Contains("{~#approve#~}"))
                {
                    MHABMap[sMID].BodyText = SplitApproveInfoForNotes(sMID);
                }
                // Font rewriting applies only to the returned string; the cached BodyText keeps
                // its original sizes.
                return isNeedChangeFontSize ? GetHtmlDoRex(MHABMap[sMID].BodyText) : MHABMap[sMID].BodyText;
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message + ex.StackTrace);
            }
            #endregion

            return null;
        }

        private string GetHtmlDoRex(string bodyhtml)
        {
            // Each pattern uses a lookbehind and a lookahead so that only the value between them
            // is replaced, ignoring case. Examples: <FONT size=5> becomes <FONT size=3>; <FONT
            // color=#800080 face=Arial> becomes <FONT color=#800080 size=2>; <TD width="50%">
            // becomes <TD width="33%">; a three-digit width before " height=1>" becomes 1; every
            // <UL> and </UL> tag is removed. Null input is returned as null.
            if (bodyhtml != null)
            {
                bodyhtml = Regex.Replace(bodyhtml, @"(?<=<FONT size=).+?(?=>)", "3", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(?<=<FONT color=#800080 ).+?(?=>)", "size=2", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(?<=<FONT color=#0000ff ).+?(?=>)", "size=2", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(?<=<FONT color=#cc3399 ).+?(?=>)", "size=3", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(?<=<TD width="")\d{1,3}(?=%"">)", "33", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(?<="" width=)\d{3}(?= height=1>)", "1", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(<UL>)", "", RegexOptions.IgnoreCase);
                bodyhtml = Regex.Replace(bodyhtml, @"(</UL>)", "", RegexOptions.IgnoreCase);
            }
            return bodyhtml;
        }

        private string SplitApproveInfoForNotes(string id)
        {
            // Splits on the {~#approve#~} marker and drops empty pieces. The first piece becomes
            // the new body, and every piece, the first included, is tried as key=value. Example:
            // "<p>Hi</p>{~#approve#~}csbg=Dept A<br>{~#approve#~}savSubject=Hello</body></html>"
            // returns "<p>Hi</p>", sets ApprovalBG to "Dept A" and sets SavSubjectVal to "Hello".
            string bodyHtml = MHABMap[id].BodyText;
            string[] sp = bodyHtml.Split(new string[] { "{~#approve#~}" }, StringSplitOptions.RemoveEmptyEntries);
            bodyHtml = sp[0];
            if (sp.Length > 1)
            {
                foreach (string s in sp)
                {
                    string ss = s.Replace("<br>", "").Replace("\r\n", "").Trim().Replace("</body></html>", "");
                    // Splitting into at most two parts keeps any later '=' inside the value, so
                    // "CCList=a=b" gives key CCList and value "a=b".
                    string[] sss = ss.Split(new char[] { '=' }, 2);
                    if (sss.Length > 1)
                    {
                        // Values here are taken as written, without the encoded-word decoding or
                        // filtering that GetBody applies to the same fields in headers. The key
                        // csinternetapp fills InternetApprover, which the header pass fills from
                        // internetapprover.
                        switch (sss[0].Trim())
                        {
                            case "savEnterSendTo":
                                MHABMap[id].SavEnterSendToVal = sss[1].Trim();
                                break;
                            case "savEnterCopyTo":
                                MHABMap[id].SavEnterCopyToVal = sss[1].Trim();
                                break;
                            case "savEnterBlindTo":
                                MHABMap[id].SavEnterBlindTo = sss[1].Trim();
                                break;
                            case "savSubject":
                                MHABMap[id].SavSubjectVal = sss[1].Trim();
                                break;
                            case "CCType":
                                MHABMap[id].CCType = sss[1].Trim();
                                break;
                            case "CCList":
                                MHABMap[id].CCList = sss[1].Trim();
                                break;
                            case "csbg":
                                MHABMap[id].ApprovalBG = sss[1].Trim();
                                break;
                            case "csbu":
                                MHABMap[id].ApprovalBU = sss[1].Trim();
                                break;
                            case "csflag":
                                MHABMap[id].IsInternetMail = sss[1].Trim();
                                break;
                            case "cswhite":
                                MHABMap[id].IsInternetSenderWhiteList = sss[1].Trim();
                                break;
                            case "csnewbg":
                                MHABMap[id].BGApprover = sss[1].Trim();
                                // Uses the same case-insensitive match against the current user
                                // name as the header pass in GetBody.
                                if (!string.IsNullOrEmpty(MHABMap[id].BGApprover) && string.Equals(MHABMap[id].BGApprover, StaticVariable.s_bllmrCurr.UserName, StringComparison.OrdinalIgnoreCase))
                                {
                                    MHABMap[id].IsAuditEmail = true;
                                }
                                break;
                            case "csinternetapp":
                                MHABMap[id].InternetApprover = sss[1].Trim();
                                break;
                            case "intSecondApp":
                                MHABMap[id].ApprovalIntSecondApp = sss[1].Trim();
                                if (!string.IsNullOrEmpty(MHABMap[id].ApprovalIntSecondApp) && string.Equals(MHABMap[id].ApprovalIntSecondApp, StaticVariable.s_bllmrCurr.UserName, StringComparison.OrdinalIgnoreCase))
                                {
                                    MHABMap[id].IsAuditEmail = true;
                                }
                                break;
                            case "CsWhiteKeyFlag":
                                MHABMap[id].HasWhiteKey = sss[1].Trim();
                                break;
                            case "whiteKeyApprover":
                                MHABMap[id].WhiteKeyApprover = sss[1].Trim();
                                break;
                            case "whiteKeySecurityBcc":
                                MHABMap[id].WhiteKeySecurityBcc = sss[1].Trim();
                                break;
                            case "NpiAuditNotice":
                                MHABMap[id].NpiAuditNotice = sss[1].Trim();
                                break;
                        }
                    }
                }
            }
            return bodyHtml;
        }

        private bool IsBodytextContainHtmlFlag(string bodyHtmlContent)
        {
            // Upper-casing with the invariant culture makes <br>, <Br> and <BR> all match. Only
            // the exact tags <BR>, <DIV> and <BODY> count, so <br/> or <div class=x> do not.
            if (!string.IsNullOrEmpty(bodyHtmlContent))
            {
                bodyHtmlContent = bodyHtmlContent.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                if (bodyHtmlContent.Contains("<BR>") || bodyHtmlContent.Contains("<DIV>") || bodyHtmlContent.Contains("<BODY>"))
                    return true;
            }
            return false;
        }

        private void ProcessWinmail(string id, Dictionary<string, byte[]> dic)
        {
            // Every entry whose key ends with winmail.dat and that parses into at least one
            // attachment is replaced by those attachments, keyed by their own names with no GUID
            // prefix; entries that fail to parse or hold no attachments stay. Removals and
            // additions are collected first and applied after the loop, because changing a
            // Dictionary while enumerating it throws InvalidOperationException.
            IList<string> rmvKeys = new List<string>();
            Dictionary<string, byte[]> addkeys = new Dictionary<string, byte[]>();
            foreach (var v in dic)
            {
                if (v.Key.EndsWith("winmail.dat"))
                {
                    WinmailParse cwpr = WinmailParse.ParseEmail(v.Value);
                    if (cwpr != null)
                    {
                        if (cwpr.LstAttatchemnt.Count > 0)
                        {
                            foreach (WinAttatchemnt z in cwpr.LstAttatchemnt)
                            {
                                addkeys.Add(z.Name, z.Data);
                            }
                            rmvKeys.Add(v.Key);

                        }
                    }
                }
            }
            foreach (string k in rmvKeys)
            {
                dic.Remove(k);
            }
            foreach (var z in addkeys)
            {
                dic.Add(z.Key, z.Value);
            }

            addkeys.Clear();
            rmvKeys.Clear();
        }

        private bool ProcessUUAtt(string id, Dictionary<string, byte[]> dic)
        {
            // Looks for a uuencoded block in the plain-text source body; when one converts, it
            // becomes an attachment and is removed from the body text. The return value tells
            // whether a line starting with "begin " was seen, even when no attachment came of it.
            if (MHABMap[id].Mime.BodyText == null)
            {
                return false;
            }
            string[] items = MHABMap[id].SrcBodyText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            bool needProcess = false;
            List<string> li = new List<string>();

            StringBuilder bodytext = new StringBuilder();
            StringBuilder UUstr = new StringBuilder();
            bool IsItemGeted = false;
            // Lines before the first "begin " line, and lines after the first exact "end" line
            // that follows it, go to bodytext; the begin line through that end line go to UUstr
            // and li. Example: "Hi", "begin 644 a.txt", two data lines, "`", "end", "Bye" leaves
            // "Hi" and "Bye" in the body and a six-line block.
            foreach (string one in items)
            {

                if (one.StartsWith("begin "))
                {
                    needProcess = true;
                }
                if (needProcess)
                {
                    if (!IsItemGeted)
                    {
                        if (one != "end")
                        {
                            UUstr.Append(one);
                            UUstr.Append("\r\n");
                            li.Add(one);
                        }
                        else
                        {
                            UUstr.Append(one);
                            UUstr.Append("\r\n");
                            li.Add(one);
                            IsItemGeted = true;
                        }

                    }
                    else
                    {

                        bodytext.AppendLine(one);
                    }
                }
                else
                {
                    bodytext.AppendLine(one);
                }
            }
            items = li.ToArray();
            bool isUUConvertSuccess = false;
            // Conversion also needs a message with no HTML body, a block of more than four lines
            // and an exact "end" line at an index above 0; otherwise the body is left as it was.
            if (MHABMap[id].Mime.BodyHtmlText == null & needProcess)
            {
                if (items.Length > 4)
                {
                    bool isNeedConvert = false;
                    for (int i = items.Length - 1; i > 0; i--)
                    {
                        if (items[i] == "end")
                        {
                            isNeedConvert = true;
                            break;
                        }
                    }
                    if (isNeedConvert)
                    {
                        // The file name is the last space-separated token of the begin line, so
                        // "begin 644 report.txt" gives report.txt. A GUID and an underscore are
                        // put in front so identical names get distinct keys, and the key goes
                        // through GetOverlengthFileName with 140.
                        string[] s = items[0].Split(new char[] { ' ' });
                        string key = Guid.NewGuid().ToString() + "_" + PublicMethod.GetRecivedFileName(s[s.Length - 1]);
                        key = PublicMethod.GetOverlengthFileName(key, 140);
                        // The key is reserved with a one-byte array before decoding. If UUDecode
                        // throws, that placeholder stays in the result and BodyText is unchanged,
                        // because the finally block rewrites the body only after a successful
                        // decode.
                        dic.Add(key, new byte[1]);
                        try
                        {
                            string uustr = UUstr.ToString();
                            byte[] msgbyte = System.Text.Encoding.Default.GetBytes(uustr);
                            MemoryStream ms = new MemoryStream(msgbyte);
                            MemoryStream toms = new MemoryStream();
                            Core.Common.UUEncoding.UUDecode(ms, toms);
                            dic[key] = toms.ToArray();
                            ms.Close();
                            toms.Close();
                            isUUConvertSuccess = true;
                        }
                        catch (Exception ex)
                        {
                            Log4Net.Log.Error(ex.Message + ex.StackTrace);
                        }
                        finally
                        {
                            if (isUUConvertSuccess)
                            {
                                MHABMap[id].BodyText = bodytext.ToString();
                            }

                        }

                    }
                }
            }
            li.Clear();
            items = null;
            return needProcess;
        }

        private void ProcessMeet(string id, Dictionary<string, byte[]> dic, Dictionary<string, string> dicNames)
        {
            // Walks every MIME entity, not just those listed as attachments, and the first
            // matching branch wins. Calendar text is parsed into meeting fields. Application,
            // image, audio or video parts whose disposition is present and not exactly
            // "attachment" are saved, and so are multipart entities that are not plain or HTML
            // text and have a disposition other than attachment. Multipart/appledouble entities
            // that reach the last branch have each single-part child saved. An exception on one
            // entity is logged and the loop goes on.
            foreach (var v in MHABMap[id].Mime.AllEntities)
            {
                try
                {
                    #region 会议
                    if (v.ContentType != null && v.ContentType.TypeWithSubtype == "text/calendar")
                    {
                        MIME_b_Text ltext = v.Body as MIME_b_Text;
                        if (ltext != null && !string.IsNullOrEmpty(ltext.Text) && ltext.Text.Contains("BEGIN:VCALENDAR"))
                        {
                            GetCalendarInformation(id, ltext.Text);
                        }
                    }
                    else if (v.ContentDisposition != null
                     && v.ContentType != null && v.ContentType.Type != null &&
                     (
                      v.ContentType.Type.ToLower() == "application"
                     || v.ContentType.Type.ToLower() == "image"
                     || v.ContentType.Type.ToLower() == "audio"
                     || v.ContentType.Type.ToLower() == "video")
                     && v.ContentDisposition.DispositionType != "attachment"
                    )
                    {
                        ProcessCommonAttment(id, dic, dicNames, v);
                    }
                    else if (v.ContentType != null
                     && v.ContentType.TypeWithSubtype != null
                     && v.ContentType.TypeWithSubtype.ToLower() != "text/plain"
                     && v.ContentType.TypeWithSubtype.ToLower() != "text/html"
                     && v.ContentType.Type.ToLower() == "multipart"
                     && v.ContentDisposition != null
                     && v.ContentDisposition.DispositionType != null
                     && v.ContentDisposition.DispositionType.ToLower() != "attachment"
                    )
                    {
                        ProcessCommonAttment(id, dic, dicNames, v);
                    }
                    else if (v.ContentType != null && v.ContentType.TypeWithSubtype == "multipart/appledouble")
                    {
                        MIME_b_Multipart mulpart = v.Body as MIME_b_Multipart;
                        if (mulpart != null && mulpart.BodyParts != null)
                        {
                            for (int i = 0; i < mulpart.BodyParts.Count; i++)
                            {
                                MIME_b_SinglepartBase entity = mulpart.BodyParts[i].Body as MIME_b_SinglepartBase;
                                if (entity != null)
                                {
                                    ProcessCommonAttment(id, dic, dicNames, mulpart.BodyParts[i]);
                                }
                            }
                        }
                    }
                    #endregion
                }
                catch (Exception exp)
                {
                    Log4Net.Log.Error(exp.Message + exp.StackTrace);
                }
            }
        }

        private void GetCalendarInformation(string id, string content)
        {
            try
            {
                // Picks a block by trying the VEVENT, then VCALENDAR, then VTODO markers, keeping
                // the first pair where both begin and end are found. The text before the block is
                // handled first (a METHOD:REQUEST line there sets MeetingType), then the block
                // itself, then the attendee, organizer and description slices, so later steps
                // overwrite fields set earlier. Any exception is logged and ends parsing, keeping
                // the fields set so far.
                int startIndex = content.IndexOf("BEGIN:VEVENT");
                int endIndex = content.IndexOf("END:VEVENT");

                if (startIndex == -1 || endIndex == -1)
                {
                    startIndex = content.IndexOf("BEGIN:VCALENDAR");
                    endIndex = content.IndexOf("END:VCALENDAR");
                }
                if (startIndex == -1 || endIndex == -1)
                {
                    startIndex = content.IndexOf("BEGIN:VTODO");
                    endIndex = content.IndexOf("END:VTODO");
                }

                string tmpContent = content.Substring(0, startIndex);

                string[] items = tmpContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                // When any line of the text before the block contains the fixed NONSGML marker
                // text, every RRULE line there is reduced to "RRULE:", which then sets MeetingRule
                // to an empty string. Neither loop visits the last line.
                for (int i = 0; i < items.Length - 1; i++)
                {
                    if (items[i].Contains("NONSGML Notes 8.5.3"))
                    {
                        for (int j = 0; j < items.Length - 1; j++)
                        {
                            if (items[j].Contains("RRULE:"))
                            {
                                items[j] = "RRULE:";
                            }
                        }
                    }
                }
                SplitMeetingInformation(id, items);

                // The length adds 10, the length of "END:VEVENT", so for a VEVENT block the slice
                // ends right after its end marker.
                string vcStr = content.Substring(startIndex, endIndex - startIndex + 10);

                items = vcStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // Unfolds long lines. A line of 75 or more characters takes in each following line
                // that starts with a space, with that space trimmed, and the lines taken in are
                // blanked. 75 matches the iCalendar line-folding width; shorter lines are not
                // joined even when a continuation follows.
                for (int i = 0; i < items.Length - 1; i++)
                {
                    if (items[i].Length >= 75)
                    {
                        for (int j = i + 1; j < items.Length; j++)
                        {
                            if (items[j].StartsWith(" "))
                            {
                                items[i] += items[j].TrimStart();
                                items[j] = string.Empty;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                SplitMeetingInformation(id, items);
                string attendeeStr = string.Empty;
                startIndex = vcStr.IndexOf("ATTENDEE;");
                endIndex = vcStr.IndexOf("CLASS:");
                if (startIndex > 0)
                {
                    // Without a CLASS line after them, the attendees end with the last ATTENDEE's
                    // line and its folded continuations.
                    if (endIndex < startIndex) endIndex = new Regex("\r\n(?! )").Match(vcStr, vcStr.LastIndexOf("ATTENDEE;")).Index;
                    // All line breaks in the slice are removed, which joins folded lines, and a
                    // break is put back before each ATTENDEE, so every attendee ends up as one
                    // item such as "ATTENDEE;ROLE=REQ-PARTICIPANT;CN=Ann:mailto:…".
                    attendeeStr = vcStr.Substring(startIndex, endIndex - startIndex).Replace("\r\n", "").Replace("ATTENDEE;", "\r\nATTENDEE;");
                    items = attendeeStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                    SplitMeetingInformation(id, items);
                }

                // The organizer slice runs from ORGANIZER; to the first UID: and is rebuilt the
                // same way as the attendees.
                startIndex = vcStr.IndexOf("ORGANIZER;");
                endIndex = vcStr.IndexOf("UID:");
                if (startIndex > 0)
                {
                    attendeeStr = vcStr.Substring(startIndex, endIndex - startIndex).Replace("\r\n", "").Replace("ORGANIZER;", "\r\nORGANIZER;");
                    items = attendeeStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    SplitMeetingInformation(id, items);
                }

                // The description runs up to the first SUMMARY property; if that slice also
                // contains DTEND:, it is cut again from DESCRIPTION: to DTEND:. Substring(12)
                // removes the 12 characters of "DESCRIPTION:" or "DESCRIPTION;", so parameters of
                // the semicolon form stay in the text. The slice comes from the raw block, so
                // folded line breaks remain, and it overwrites any description
                // SplitMeetingInformation set.
                startIndex = vcStr.IndexOf("DESCRIPTION;");
                if (startIndex == -1)
                {
                    startIndex = vcStr.IndexOf("DESCRIPTION:");
                }
                endIndex = vcStr.IndexOf("SUMMARY:");
                if (endIndex == -1)
                {
                    endIndex = vcStr.IndexOf("SUMMARY;");
                }

                if (startIndex > 0)
                {
                    attendeeStr = vcStr.Substring(startIndex, endIndex - startIndex);

                    if (attendeeStr.Contains("DTEND:"))
                    {
                        startIndex = vcStr.IndexOf("DESCRIPTION:");
                        endIndex = vcStr.IndexOf("DTEND:");
                        attendeeStr = vcStr.Substring(startIndex, endIndex - startIndex);
                    }
                        MHABMap[id].MeetingDescription = attendeeStr.Substring(12);
                }
            }
            catch (Exception e)
            {
                Log4Net.Log.Error(e.Message + e.StackTrace);
            }
        }

        private void SplitMeetingInformation(string id, string[] information)
        {
            // Routes each line by property name. Organizer, attendee and location lines with
            // parameters go to their own parsers. DTSTART; and DTEND; lines are split on ';', so
            // "DTSTART;TZID=X:VALUE" gives MeetingStartTime "TZID=X:VALUE". Every other line is
            // split on ':' and used only when that gives exactly two parts, so "LOCATION:Room 3:2"
            // or a value holding a URL is ignored.
            foreach (string item in information)
            {

                if (!item.Contains("ORGANIZER;") && !item.Contains("ATTENDEE;") && !item.Contains("LOCATION;"))
                {
                    if (item.Contains("DTSTART;") || item.Contains("DTEND;"))
                    {
                        GetParameterValueSplitBySgin(';', id, item);
                    }
                    else
                    {
                        GetParameterValueSplitBySgin(':', id, item);
                    }
                }
                else if (item.Contains("ORGANIZER;"))
                {
                    // The organizer is whatever follows "mailto:" (7 characters), found without
                    // regard to case; a mailto: at index 0, or none at all, leaves MeetingOrgnizer
                    // unchanged.
                    int i = item.IndexOf("mailto:", StringComparison.CurrentCultureIgnoreCase);
                    if (i > 0)
                    {
                        MHABMap[id].MeetingOrgnizer = item.Substring(i + 7);
                    }

                }
                else if (item.Contains("ATTENDEE;"))
                {
                    SplitMeetingAttendee(id, item);
                }
                else if (item.Contains("LOCATION;"))
                {
                    MHABMap[id].MeetingLocation = SplitMeetingLocation(item);
                }
            }
        }

        private string SplitMeetingLocation(string orignLocation)
        {
            // Backslashes are removed first. For each parameter after the property name that lacks
            // ALTREP=, the value after the first ':' is taken, so "LOCATION;LANGUAGE=en:Room 5"
            // gives "Room 5". When every parameter is an ALTREP the result is an empty string;
            // when there is no ':', the index error is logged and the whole line is returned.
            string normalLocation = string.Empty;
            orignLocation = orignLocation.Replace("\\", "");
            string[] messageBeginFlags = orignLocation.Split(new char[] { ';' });
            for (int i = 1; i < messageBeginFlags.Length; i++)
            {
                if (!messageBeginFlags[i].Contains("ALTREP="))
                {
                    try
                    {
                        normalLocation = orignLocation.Split(new char[] { ':' }, 2)[1];
                    }
                    catch (Exception exp)
                    {
                        Log4Net.Log.Error(exp.Message + exp.StackTrace);
                        normalLocation = orignLocation;
                    }
                }
            }
            return normalLocation;
        }

        private void SplitMeetingAttendee(string id, string strAttendee)
        {
             // Parameters are split on ';' and each one on '=', and only exact key=value pairs are
             // kept, so a parameter whose value holds another '=' is skipped. CN and RSVP often
             // carry a trailing ":mailto:address": "CN=Ann:mailto:x" gives address x and CN "Ann",
             // with Substring(0, i - 1) dropping the ':' before mailto.
             MeetingAttendee meetingAttendee = new MeetingAttendee();
            string[] attendeeFlags = strAttendee.Split(new char[] { ';' });
            foreach (string attendeeFlag in attendeeFlags)
            {
                string[] itemFlag = attendeeFlag.Split(new char[] { '=' });
                if (itemFlag.Length == 2)
                {
                    switch (itemFlag[0])
                    {
                        case "ROLE":
                            meetingAttendee.AttendeeRole = itemFlag[1];
                            break;
                        case "PARTSTAT":
                            meetingAttendee.AttendeeStatus = itemFlag[1];
                            break;
                        case "CN":
                            int i = itemFlag[1].IndexOf("mailto:", StringComparison.CurrentCultureIgnoreCase);
                            if (i > 0)
                            {
                                meetingAttendee.AttendeeAddress = itemFlag[1].Substring(i + 7);
                                meetingAttendee.AttendeeCN = itemFlag[1].Substring(0, i - 1);
                            }
                            else
                            {
                                meetingAttendee.AttendeeCN = itemFlag[1].Replace("\"", "");
                            }
                            break;
                        case "DELEGATED-TO":
                            // Delegation values are unquoted and passed to
                            // GetParameterValueSplitBySgin, which returns what follows MAILTO: in
                            // any case, so "\"mailto:x\"" gives x and any other form gives an
                            // empty string.
                            meetingAttendee.AttendeeDelegatedTo = GetParameterValueSplitBySgin(':', id, itemFlag[1].Replace("\"", ""));
                            break;
                        case "DELEGATED-FROM":
                            meetingAttendee.AttendeeDelegatedFrom = GetParameterValueSplitBySgin(':', id, itemFlag[1].Replace("\"", ""));
                            break;
                        case "RSVP":
                            int j = itemFlag[1].IndexOf("mailto:", StringComparison.CurrentCultureIgnoreCase);
                            if (j > 0)
                            {
                                meetingAttendee.AttendeeAddress = itemFlag[1].Substring(j + 7);
                                meetingAttendee.AttendeeRSVP = itemFlag[1].Substring(0, j - 1);
                            }
                            else
                            {
                                meetingAttendee.AttendeeRSVP = itemFlag[1];
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Attendees without an address are dropped, the first attendee with a given address
            // wins, and the dictionary is created when the first address is seen.
            if (MHABMap[id].MeetingAttendee != null && meetingAttendee.AttendeeAddress != null)
            {
                if(!MHABMap[id].MeetingAttendee.ContainsKey(meetingAttendee.AttendeeAddress))
                    MHABMap[id].MeetingAttendee.Add(meetingAttendee.AttendeeAddress, meetingAttendee);
            }
            else if (meetingAttendee.AttendeeAddress!=null)
            {
                MHABMap[id].MeetingAttendee = new Dictionary<string, MeetingAttendee>();
                MHABMap[id].MeetingAttendee.Add(meetingAttendee.AttendeeAddress, meetingAttendee);
            }
        }

        private string GetParameterValueSplitBySgin(char sign, string id, string str)
        {
            // Needs exactly two parts after splitting on sign. The key is trimmed and upper-cased,
            // so "summary:" and "SUMMARY:" both fill MeetingSummary. Known keys write into the
            // cached mail object, and only MAILTO produces a return value, which is empty
            // otherwise.
            string[] itemFlag = str.Split(new char[] { sign });
            string mailtoValue = string.Empty;
            if (itemFlag.Length == 2)
            {
                switch (itemFlag[0].Trim().ToUpper())
                {
                    case "METHOD":
                        MHABMap[id].MeetingType = itemFlag[1].Trim();
                        break;
                    case "UID":
                        MHABMap[id].MeetingUID = itemFlag[1].Trim();
                        break;
                    case "DTSTART":
                        MHABMap[id].MeetingStartTime = itemFlag[1].Trim();
                        break;
                    case "DTEND":
                        MHABMap[id].MeetingEndTime = itemFlag[1].Trim();
                        break;
                    case "RRULE":
                        MHABMap[id].MeetingRule = itemFlag[1].Trim();
                        break;
                    case "LOCATION":
                        MHABMap[id].MeetingLocation = itemFlag[1].Trim();
                        break;
                    case "STATUS":
                        MHABMap[id].MeetingStatus = itemFlag[1].Trim();
                        break;
                    case "SUMMARY":
                        MHABMap[id].MeetingSummary = itemFlag[1].Trim();
                        break;
                    case "DESCRIPTION":
                        MHABMap[id].MeetingDescription = itemFlag[1].Trim();
                        break;
                    case "MAILTO":
                        mailtoValue = itemFlag[1].Trim();
                        break;
                    case "SEQUENCE":
                        MHABMap[id].MeetingSequence = itemFlag[1].Trim();
                        break;
                    case "RECURRENCE-ID":
                        MHABMap[id].MeetingRecurrenceId = itemFlag[1].Trim();
                        break;
                    case "ORANGETIME":
                        MHABMap[id].MeetingOrangeTime = itemFlag[1].Trim();
                        break;
                    case "CONTINUETYPE":
                        MHABMap[id].ContinueContent = itemFlag[1].Trim();
                        break;
                    default:
                        break;

                }

            }
            return mailtoValue;
        }

        private void ProcessCommonAttment(string id, Dictionary<string, byte[]> dic, Dictionary<string, string> dicNames, MIME_Entity v)
        {
            // Saves one MIME entity into dic under a key made of a new GUID, an underscore and the
            // received file name, passed through GetOverlengthFileName with 140. The Random is
            // seeded with a constant and supplies a name only when GetRecivedFileName returns null
            // or empty.
            Random r = new Random(20000);
            string eml_filename = v.ContentType.Param_Name;
            if (string.IsNullOrEmpty(eml_filename))
            {
                eml_filename = Guid.NewGuid().ToString();
            }
            eml_filename = PublicMethod.GetRecivedFileName(eml_filename);
            if (eml_filename != null)
            {
                // dicNames gets each distinct cleaned name once; this method only adds to it.
                if (!dicNames.ContainsKey(eml_filename))
                {
                    dicNames.Add(eml_filename, eml_filename);
                }
            }
            if (string.IsNullOrEmpty(eml_filename))
            {
                eml_filename = r.Next().ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            string key = System.Guid.NewGuid().ToString() + "_" + eml_filename;
            key = PublicMethod.GetOverlengthFileName(key, 140);
            try
            {
                MIME_b_SinglepartBase singlepart = v.Body as MIME_b_SinglepartBase;
                MIME_b_MessageRfc822 rfc822 = v.Body as MIME_b_MessageRfc822;

                // Single-part data is stored in most cases. A part with a Content-ID is kept when
                // the ID contains mys_super or the sender contains a fixed partner domain, and is
                // otherwise dropped when its disposition is exactly "inline"; a part without a
                // Content-ID is always kept.
                if (singlepart != null)
                {
                    if (!string.IsNullOrEmpty(v.ContentID))
                    {
                        if (v.ContentID.Contains("mys_super"))
                        {
                            dic.Add(key, new byte[1]);
                            dic[key] = singlepart.Data;
                            return;

                        }

                        if (MHABMap[id].From.Contains("@partner-one.example"))
                        {
                            dic.Add(key, new byte[1]);
                            dic[key] = singlepart.Data;
                            return;

                        }

                        if (v.ContentDisposition != null && v.ContentDisposition.DispositionType == "inline")
                        {
                            return;
                        }
                    }
                    dic.Add(key, new byte[1]);
                    dic[key] = singlepart.Data;
                }
                else if (rfc822 != null)
                {
                    // An attached message is named from its Content-Type name, else the outer
                    // mail's cached subject, else the inner message's subject, else a GUID, and
                    // ".eml" is appended only in those fallback cases. The placeholder key is
                    // removed and a new GUID key is built from the final name; the message is
                    // serialized in UTF-8 with MIME_EncodedWordEncoding.NONE.
                    dic.Add(key, new byte[1]);
                    eml_filename = v.ContentType.Param_Name;
                    if (string.IsNullOrEmpty(eml_filename))
                    {
                        if (MHABMap.ContainsKey(id) && !string.IsNullOrEmpty(MHABMap[id].Sub))
                        {
                            eml_filename = MHABMap[id].Sub;
                        }
                        else
                        {
                            eml_filename = rfc822.Message.Subject;
                        }
                        if (string.IsNullOrEmpty(eml_filename))
                        {
                            eml_filename = Guid.NewGuid().ToString();
                        }
                        eml_filename = eml_filename + ".eml";
                    }
                    eml_filename = PublicMethod.GetRecivedFileName(eml_filename);
                    dic.Remove(key);
                    key = PublicMethod.GetOverlengthFileName(System.Guid.NewGuid().ToString() + "_" + eml_filename, 140);
                    MIME_EncodedWordEncoding type = MIME_EncodedWordEncoding.NONE;
                    MIME_Encoding_EncodedWord EncoderB = new MIME_Encoding_EncodedWord(type, Encoding.UTF8);

                    dic[key] = rfc822.Message.ToByte(EncoderB, Encoding.UTF8);
                }
            }
            catch (Exception exp)
            {
                Log4Net.Log.Error(exp.Message + exp.StackTrace);
            }
        }
#endregion

        #region 从缓存中依据条件选取符合条件的邮件

        /// <summary>
        ///  依据标题或发件人获取列表中的邮件
        /// </summary>
        /// <returns></returns>
        public Dictionary<String, MailHeaderAndBody> GetCachedMailToTable(string sSearchKey_SFR)
        {
            // Matches the key as a case-sensitive substring of the subject, sender or Received
            // field of every mail cached for the current folder, so "report" matches "Q3 report"
            // but not "Report". Results are keyed by Uid, so a duplicate Uid keeps the first
            // match.
            var matchedMails = MHABMap.Values.Where(o => o.Sub.Contains(sSearchKey_SFR) || o.From.Contains(sSearchKey_SFR) || o.Received.Contains(sSearchKey_SFR));
            Dictionary<string, MailHeaderAndBody> lFoundMails = new Dictionary<string, MailHeaderAndBody>();
            foreach (MailHeaderAndBody mhab in matchedMails)
            {
                if (!lFoundMails.ContainsKey(mhab.Uid))
                {
                    lFoundMails.Add(mhab.Uid, mhab);
                }
            }
            return lFoundMails;
        }

        #endregion

        #region 邮箱操作

        public bool SelectFolder(string sFolderName)
        {
            // The display name is converted to its canonical form before selecting. On failure the
            // connection is dropped, reopened and logged in again, and the select is retried once.
            // Only a successful select updates the current folder, so a failed call leaves the
            // previous folder's cache in use.
            string s = PublicMethod.ConvertFolderChineseNameToCanonicalName2(sFolderName);
            if (!m_imapcmd.CmdSelectFolder(s))
            {
                this.Disconnect();
                if (this.Connect() && this.Login())
                {
                    if (m_imapcmd.CmdSelectFolder(s))
                    {
                        m_sSelectCanonicalFolderNameCurr = s;
                        return true;
                    }
                }
            }
            else
            {
                m_sSelectCanonicalFolderNameCurr = s;
                return true;
            }
            return false;
        }

        public bool CreateFolder(string folderFullPath)
        {
            // Create, delete and rename pass the full path to the server as given, without the
            // canonical-name conversion that SelectFolder, move and copy use, and they leave the
            // cache untouched.
            return m_imapcmd.CmdCreateFolder(folderFullPath);
        }

        public void DeleteFolder(string folderFullPath)
        {
            m_imapcmd.CmdDeleteFolder(folderFullPath);
        }

        public void RenameFolder(string oldFolderFullPath, string newFolderFullPath)
        {
            m_imapcmd.CmdRenameFolder(oldFolderFullPath, newFolderFullPath);
        }

        public bool SetMailSeenStatus(string sMID, bool IsUnseen)
        {
            try
            {
                // IsUnseen true marks the mail unread. Drafts track this with a custom "Unseen"
                // entry in State and CmdSetDraftMailSeenStatus; other mails add or remove "\Seen"
                // and use CmdSetMailSeenStatus. The cached State changes before the server call,
                // and a mail missing from the cache, or any thrown error, gives false.
                if (MHABMap[sMID].State.Where(o => o == "\\Draft").Count() > 0)
                {
                    if (IsUnseen)
                    {
                        MHABMap[sMID].State.Add("Unseen");
                        return m_imapcmd.CmdSetDraftMailSeenStatus(sMID, true);
                    }
                    else
                    {
                        MHABMap[sMID].State.RemoveAll(o => o == "Unseen");
                        return m_imapcmd.CmdSetDraftMailSeenStatus(sMID, false);
                    }
                }
                else
                {
                    if (IsUnseen)
                    {
                        MHABMap[sMID].State.RemoveAll(o => o == "\\" + IMAP_t_MsgFlags.Seen);
                        return m_imapcmd.CmdSetMailSeenStatus(sMID, true);
                    }
                    else
                    {
                        MHABMap[sMID].State.Add("\\" + IMAP_t_MsgFlags.Seen);
                        return m_imapcmd.CmdSetMailSeenStatus(sMID, false);
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public bool SetAllMailSeenStatus(string sMID, bool IsUnseen)
        {
            try
            {
                // Sends the request straight to the server for the given id or set, and touches no
                // cached State.
                if (IsUnseen)
                    return m_imapcmd.CmdSetMailSeenStatus(sMID, true);
                else
                    return m_imapcmd.CmdSetMailSeenStatus(sMID, false);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public bool HasTheMailFlag(string sMID, string sFlag)
        {
            // Flags are compared exactly, case included, against the cached State only; the server
            // is not asked, and an uncached mail or any error gives false.
            if (!MHABMap.ContainsKey(sMID)) return false;
            try
            {
                if (MHABMap[sMID].State.Where(o => o == sFlag).Count() > 0)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public void SetMailFlags(string sMID, params string[] asFlag)
        {
            if (!MHABMap.ContainsKey(sMID)) return;
            try
            {
                // Flags already in the cached State are skipped, so repeated calls send nothing.
                // Each new flag goes to the server before it is added locally, and the first
                // exception silently stops the loop, keeping the flags already applied.
                foreach (string sFlagEach in asFlag)
                {
                    if (MHABMap[sMID].State.Where(o => o == sFlagEach).Count() > 0) continue;
                    m_imapcmd.CmdSetMailFlags(sMID, sFlagEach);
                    MHABMap[sMID].State.Add(sFlagEach);
                }
            }
            catch
            {
            }
        }

        public bool DeleteMailFlags(string sMID, params string[] asFlag)
        {
            if (!MHABMap.ContainsKey(sMID)) return false;
            try
            {
                // Only flags present in the cached State are sent for removal, and List.Remove
                // drops the first matching entry. The method returns true even when no flag was
                // present, and false for an uncached mail or on the first exception.
                foreach (string sFlagEach in asFlag)
                {
                    if (MHABMap[sMID].State.Where(o => o == sFlagEach).Count() == 0) continue;
                    m_imapcmd.CmdDeleteMailFlags(sMID, sFlagEach);
                    MHABMap[sMID].State.Remove(sFlagEach);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool MoveMailToFolder(string sMIDSeqSet, string sFolderName)
        {
            try
            {
                // Move and copy convert the folder name to its canonical form, as SelectFolder
                // does, and log any failure and report it as false. The current folder's cache is
                // not updated.
                string sCanonicalname = PublicMethod.ConvertFolderChineseNameToCanonicalName2(sFolderName);
                m_imapcmd.CmdMoveMailToFolder(sMIDSeqSet, sCanonicalname);
                return true;
            }
            catch (Exception e)
            {
                Log4Net.Log.Error(e.Message + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// 移动邮件至回收站
        /// </summary>
        /// <param name="sMIDSeqSet"></param>
        /// <returns></returns>
        public bool DeleteMail(string sMIDSeqSet)
        {
            try
            {
                // The id set goes to the server unchanged, and the cached entries stay in place.
                m_imapcmd.CmdDeleteMail(sMIDSeqSet);
                return true;
            }
            catch (Exception e)
            {
                Log4Net.Log.Error(e.Message + e.StackTrace);
            }
            return false;
        }
        public bool CopyMail(string sMID, string sFolderName)
        {
            try
            {
                string sCanonicalname = PublicMethod.ConvertFolderChineseNameToCanonicalName2(sFolderName);
                m_imapcmd.CmdCopyMail(sMID, sCanonicalname);
                return true;
            }
            catch (Exception e)
            {
                Log4Net.Log.Error(e.Message + e.StackTrace);
            }
            return false;
        }

        public bool SaveDraftAndMail(string folder, LumiSoft.Net.Mail.Mail_Message msg, MailSaveType type = MailSaveType.Draft)
        {
            // The message is serialized with B-encoded UTF-8 header words, its length is taken as
            // an int, and the stream is rewound to 0 so the store reads from the start. The
            // message is disposed after the store attempt, so callers must not use msg afterwards.
            MemoryStream ms = new MemoryStream();

            msg.ToStream(ms, new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8), Encoding.UTF8);
            int c = (int)ms.Length;
            ms.Position = 0;

            bool isok = m_imapcmd.CmdStoreMail(folder, ms, c, type);
            ms.Close();
            msg.Dispose();
            return isok;
        }

        #region 类似 AddMailAddress、ConvertString2email
        static void AddToMsg(Mail_t_AddressList msg, MIME_Encoding_EncodedWord ee, string one)
        {
            int idx = one.IndexOf('@');
            if (idx > 0)
            {
                string tmpstr = one.Substring(0, idx);
                string tmpDomain = one.Substring(idx, one.Length - idx);
                msg.Add(new Mail_t_Mailbox("", ee.Encode(tmpstr) + tmpDomain));
            }
            else
            {
                msg.Add(new Mail_t_Mailbox("", ee.Encode(one)));
            }
        }
        #endregion

#endregion

        #region 获取日程安排

        public List<MailHeaderAndBody> GetCalendarArrangementsMailHeadInfor(string folder, string monthKey)
        {
            List<MailHeaderAndBody> arrangeList = new List<MailHeaderAndBody>();
            // Searches the given folder by month key and joins the uids with commas: {5, 9}
            // becomes "5,9," and then "5,9" after TrimEnd. Those headers are then fetched without
            // caching; an empty or null search result, or a failed fetch, gives an empty list.
            int[] idArray = m_imapcmd.CmdSearchCalendarArrangementsByMonthKey(folder, monthKey);

            if (idArray == null || idArray.Length == 0) return arrangeList;

            string strMailId = string.Empty;

            foreach (int id in idArray)
            {
                try { strMailId += id.ToString() + ","; }
                catch {/**/}
            }
            strMailId = strMailId.TrimEnd(new char[] { ','});
                try
                {
                  arrangeList = m_imapcmd.CmdReceiveHeadByUidListWithoutCache(strMailId);
                }
                catch (Exception e)
                {

                    Log4Net.Log.Error("CmdReceiveHeadByUidListNotInvolveCache() happen exception! " + e.Message + e.StackTrace);
                }
            return arrangeList;
        }

        #endregion

        #region 获取会议

        public List<MailHeaderAndBody> GetMeetingsMailHeadInfor(string folderName, string monthVal)
        {
            List<MailHeaderAndBody> meetingsList = new List<MailHeaderAndBody>();
            // Follows the same search, join and fetch steps as the calendar arrangements, using
            // the meeting search by month; the folder name is passed as given.
            int[] idArray = m_imapcmd.CmdSearchMeetingByMonth(folderName, monthVal);

            if (idArray == null || idArray.Length == 0) return meetingsList;

            string strMailId = string.Empty;

            foreach (int id in idArray)
            {

                try { strMailId += id.ToString() + ","; }
                catch {/**/}
            }
            strMailId = strMailId.TrimEnd(new char[] { ',' });
            try
            {
                meetingsList = m_imapcmd.CmdReceiveHeadByUidListWithoutCache(strMailId);
            }
            catch (Exception e)
            {

                Log4Net.Log.Error("CmdReceiveHeadByUidListNotInvolveCache() happen exception! " + e.Message + e.StackTrace);
            }

            return meetingsList;
        }

        public bool SaveLocalMeetingsToServer(string folder, int saveCount, LumiSoft.Net.Mail.Mail_Message msg, RemindMeetings remindMeet, string saveType)
        {
            bool saveFlag = false;
            bool hasExtro = false;
            try
            {
                // The six meeting headers are added only when none of StartTime, EndTime or
                // Address is present, so a message already carrying any of those three keeps its
                // headers as they are. Address goes through PublicMethod.ChangeHeader, and the
                // other values come from remindMeet unchanged.
                LumiSoft.Net.MIME.MIME_h[] headers = msg.Header.ToArray();
                if (headers != null)
                {
                    foreach (LumiSoft.Net.MIME.MIME_h header in headers)
                    {
                        if (header.Name == "StartTime" || header.Name == "EndTime" || header.Name == "Address")
                        {
                            hasExtro = true;
                            break;
                        }
                    }
                }

                if (!hasExtro)
                {
                    MIME_h_Unstructured hdStime = new MIME_h_Unstructured("StartTime", remindMeet.StartTime);
                    msg.Header.Add(hdStime);

                    MIME_h_Unstructured hdEtime = new MIME_h_Unstructured("EndTime", remindMeet.EndTime);
                    msg.Header.Add(hdEtime);

                    MIME_h_Unstructured hdAddress = new MIME_h_Unstructured("Address", PublicMethod.ChangeHeader(remindMeet.Location));
                    msg.Header.Add(hdAddress);

                    MIME_h_Unstructured hdUID = new MIME_h_Unstructured("MeetingUID", remindMeet.MeetingUid);
                    msg.Header.Add(hdUID);

                    MIME_h_Unstructured hdRecurID = new MIME_h_Unstructured("RecurrenceId", remindMeet.MeetingRecurId);
                    msg.Header.Add(hdRecurID);

                    MIME_h_Unstructured hdMeetingSeq = new MIME_h_Unstructured("MeetingSequence", remindMeet.MeetingSequence);
                    msg.Header.Add(hdMeetingSeq);
                }

                if ("Import".Equals(saveType))
                {
                    // For imports the message date is added in UTC using the compact
                    // yyyyMMddTHHmmssZ pattern, the same shape as an iCalendar UTC date-time.
                    MIME_h_Unstructured hdSendDate = new MIME_h_Unstructured("LocalMeetingSendDate", msg.Date.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"));
                    msg.Header.Add(hdSendDate);
                }
                MemoryStream ms = new MemoryStream();
                msg.ToStream(ms, new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8), Encoding.UTF8);
                int c = (int)ms.Length;

                // The serialized message is stored up to saveCount times until one store succeeds,
                // and the stream is rewound before each attempt. A saveCount of 0 or less makes no
                // attempt and returns false; every attempt stores a draft, whatever saveType is.
                for (int i = 0; i < saveCount; i++)
                {
                    ms.Position = 0;
                    if (m_imapcmd.CmdStoreMail(folder, ms, c, MailSaveType.Draft))
                    {
                        saveFlag = true;
                        break;
                    }
                }
                ms.Close();
                msg.Dispose();

            }
            catch (Exception e)
            {
                Log4Net.Log.Error(e.Message + e.StackTrace);
            }
            return saveFlag;
        }

        #endregion 

        #region 获取Todolist、Flag列表

        public List<MailHeaderAndBody> GetTodolistRemindItems(string folderPath)
        {
            List<MailHeaderAndBody> items = new List<MailHeaderAndBody>();
            string sCanonicalname = PublicMethod.ConvertFolderChineseNameToCanonicalName2(folderPath);
            // Unlike the calendar and meeting lookups, this converts the folder path to its
            // canonical name before searching; the uid list is then built and fetched the same
            // way, bypassing the cache.
            int[] idArray = m_imapcmd.CmdSearchSetRemindTodolistMails(sCanonicalname);

            if (idArray == null || idArray.Length == 0) return items;

            string strMailId = string.Empty;

            foreach (int id in idArray)
            {

                try { strMailId += id.ToString() + ","; }
                catch {/**/}
            }
            strMailId = strMailId.TrimEnd(new char[] { ','});
            try
            {
                items = m_imapcmd.CmdReceiveHeadByUidListWithoutCache(strMailId);
            }
            catch (Exception e)
            {

                Log4Net.Log.Error("CmdReceiveHeadByUidListNotInvolveCache() happen exception! " + e.Message + e.StackTrace);
            }

            return items;
        }

        public List<MailHeaderAndBody> GetSetFollowUpMails(string folderPath)
        {
            List<MailHeaderAndBody> items = new List<MailHeaderAndBody>();
            string sCanonicalname = PublicMethod.ConvertFolderChineseNameToCanonicalName2(folderPath);
            // Works the same way as the to-do lookup, with the follow-up search.
            int[] idArray = m_imapcmd.CmdSearchSetFollowUpMails(sCanonicalname);

            if (idArray == null || idArray.Length == 0) return items;

            string strMailId = string.Empty;

            foreach (int id in idArray)
            {

                try { strMailId += id.ToString() + ","; }
                catch {/**/}
            }
            strMailId = strMailId.TrimEnd(new char[] { ','});
            try
            {
                items = m_imapcmd.CmdReceiveHeadByUidListWithoutCache(strMailId);
            }

            catch (Exception e)
            {

                Log4Net.Log.Error("CmdReceiveHeadByUidListNotInvolveCache() happen exception! " + e.Message + e.StackTrace);
            }

            return items;
        }

        public List<MailHeaderAndBody> GetRescheduledMeetingsByMeetingUid(string folderPath, string meetingUid)
        {
            List<MailHeaderAndBody> items = new List<MailHeaderAndBody>();
            string sCanonicalname = PublicMethod.ConvertFolderChineseNameToCanonicalName2(folderPath);
            int[] idArray = m_imapcmd.CmdSearchRescheduleMeetingsByMeetingUid(sCanonicalname, meetingUid);
            string uids = string.Empty;
            if (idArray == null || idArray.Length == 0) return items;
            try
            {

                // String.Join gives the same comma-separated form without a trailing comma to
                // trim, so {4, 11} gives "4,11".
                uids = String.Join(",", idArray.Select(o => o.ToString()).ToArray());
                items = m_imapcmd.CmdReceiveHeadByUidListWithoutCache(uids);
            }
            catch (Exception e)
            {

                Log4Net.Log.Error("GetRescheduledMeetingsByMeetingUid() happen exception! " + e.Message + e.StackTrace);
            }

            return items;
        }

        #endregion

        /// <summary>
        /// 取邮件附件（含uuencode正文及winmail.dat中的文件），并由text/calendar填会议信息
        /// </summary>
        public Dictionary<string, byte[]> ReceiveAttachments(string sMID)
        {
            // Both dictionaries are created per call; dicNames gathers cleaned file names across
            // all steps but is not returned.
            Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();
            Dictionary<string, string> dicNames = new Dictionary<string, string>();
            // ReceiveCacheBody always fetches the body from the server and stores it in the cache,
            // so the steps below read MHABMap[sMID] with its MIME tree loaded; with no MIME, the
            // empty dictionary is returned.
            if (ReceiveCacheBody(sMID).Mime == null) return dic;
            foreach (MIME_Entity v in MHABMap[sMID].Mime.Attachments)
            {
                ProcessCommonAttment(sMID, dic, dicNames, v);
            }
            // The order matters: listed attachments come first, then other MIME parts including
            // calendar text, then uuencoded text in the plain body. Expanding winmail.dat comes
            // last so that containers found by any earlier step are replaced by their contents.
            ProcessMeet(sMID, dic, dicNames);
            ProcessUUAtt(sMID, dic);
            ProcessWinmail(sMID, dic);
            return dic;
        }
    }
}
