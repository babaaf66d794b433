/*
 * Wraps one IMAP client connection for a mail program: connecting, logging in, selecting folders,
 * searching, fetching headers and full messages, setting flags and keywords, and moving, copying,
 * deleting and appending messages. Header fetches go through CmdReceive, whose per-response
 * handler builds a MailHeaderAndBody from the header block and, when asked, puts it in a head
 * cache that CmdSelectFolder and the bulk loaders clear. Some heads are queued, and ProcessMailAtt
 * later downloads each queued message, tags it Attached or NoAttached on the server and restores
 * its unread state. Full bodies are decoded by CmdReceiveBody, which picks between charset
 * re-parses, sender-specific handlers and raw big5 fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LumiSoft.Net.IMAP.Client;
using LumiSoft.Net.IMAP;
using System.IO;
using LumiSoft.Net.Mail;
using System.Threading;
using LumiSoft.Net;
using System.Globalization;
using LumiSoft.Net.MIME;
using GarraRex.Core.Common;
using System.Linq;
using LumiSoft.Net.Mime;
using System.Net.Sockets;
using GarraRex.Core.Common.Log4Net;
using GarraRex.Entity;
using GarraRex.Core.LumiSupply;
using GarraRex.Business.UIControl;
using GarraRex.Core.Common.ConstData;

namespace GarraRex.Core.NetWork
{
    /// <summary>
    /// One instance owns one client, the head cache and the attachment queue. No method here takes
    /// a lock, so calls made from several threads share all three without coordination.
    /// </summary>
    public class ImapCommand
    {
        #region field

        /// <summary>
        /// Every command below goes through this property, so assigning another client redirects
        /// all later calls. The head cache and the attachment queue are left as they are and can
        /// then describe messages of the earlier session.
        /// </summary>
        public IMAP_Client IMAP_Client
        {
            get { return m_imapcli; }
            set { m_imapcli = value; }
        }

        private string m_mailEncoding = string.Empty;
        /// <summary>
        /// The client is created with the instance but is not connected; CmdConnect and CmdLogOn
        /// have to run before any folder or message command can succeed.
        /// </summary>
        private IMAP_Client m_imapcli = new LumiSoft.Net.IMAP.Client.IMAP_Client();

        /// <summary>
        /// save the cached mail.key is uidid if it has value, else index.
        /// </summary>
        private List<MailHeaderAndBody> m_lsMHAB = new List<MailHeaderAndBody>();

        /// <summary>
        /// Queue of heads waiting for a full-body attachment scan. GetAttachIconFromOut fills it
        /// during header fetches, ProcessMailAtt reads it without emptying it, and only the two
        /// CmdReceiveAllHead overloads that take a start number clear it.
        /// </summary>
        private List<MailHeaderAndBody> m_lsMHAB_ReceiveBody = new List<MailHeaderAndBody>();
        #endregion field
        /// <summary>
        /// send a command to test whether the tcp is disconnect
        /// </summary>
        /// <returns>If Connection is exist returns true,else false</returns>
        public bool CmdNoop()
        {
            // Any exception from NOOP yields false, not only a dropped socket, so a caller cannot
            // tell a server-side error from a lost connection.
            bool tag = true;
            try
            {
                this.IMAP_Client.Noop();
            }
            catch (Exception ex)
            {
                tag = false;
                Log4Net.Log.Debug("服务器断开：" + ex.Message+ "ImapCommand.cs");
            }
            finally
            {

            }
            return tag;
        }

        #region connect method
        /// <summary>
        /// Conncets to specified host.
        /// </summary>
        /// <param name="serverIP">TCP host name.</param>
        /// <param name="serverPort">TCP port.</param>
        public void CmdConnect(string serverIP, int serverPort)
        {
            Log4Net.Log.Info(string.Format("Server Connecting: IP = {0}, Port = {1}", serverIP, serverPort));
            // The third argument requests an SSL connection, so serverPort has to be a port where
            // the server expects TLS from the first byte.
            this.IMAP_Client.Connect(serverIP, serverPort, true);
        }

        /// <summary>
        /// Disconnects from host.
        /// </summary>
        public void CmdDisconnect()
        {
            // The head cache and the attachment queue survive a disconnect, so a later connection
            // reuses them unless a folder is selected again.
            this.IMAP_Client.Disconnect();
        }

        /// <summary>
        /// Login to IMAP server with userName and password.
        /// </summary>
        /// <returns></returns>
        public bool CmdLogOn(string userName, string passWord)
        {
            try
            {
                // True is returned only when a LOGIN is sent and accepted in this call. An already
                // authenticated session returns false, and so does a refused or failed login,
                // which is logged rather than thrown.
                if (!this.IMAP_Client.IsAuthenticated)
                {
                    this.IMAP_Client.Login(userName, passWord);
                    return true;
                }
            }
            catch (IMAP_ClientException ex)
            {
                Log4Net.Log.Error(GetType() + ex.Message + ex.StackTrace);
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(GetType() + ex.Message + ex.StackTrace);
            }
            return false;
        }
        #endregion connect method

        #region folder method
        /// <summary>
        /// select a Folder
        /// </summary>
        /// <param name="folderFullPath"></param>
        public bool CmdSelectFolder(string folderFullPath)
        {
            bool tag = false;
            try
            {
                // If SELECT throws, the cache is kept as it was, the user is shown the network
                // message, and false is returned.
                this.IMAP_Client.SelectFolder(folderFullPath);
                // UIDs are per folder: the cached heads of another folder must not answer here.
                m_lsMHAB.Clear();
                tag = true;
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug("in ImapCommand.SelectFolder()," + ex.Message + ex.StackTrace);
                PublicMethod.NetWorkMessage();
            }
            finally
            {
            }
            return tag;
        }

        #endregion folder method

        #region mail method

        #region header
        /// <summary>
        /// receive 1 mail's header according to mailId
        /// </summary>
        /// <param name="sMID">e.g.27</param>
        /// <param name="IsRefreshForced">
        /// specifies whether to forcely refresh regardless of the mailId is in [the cached mails] or not.
        /// true:means forcely refresh and delete the mail in [the cached mails], then refresh the mail from net
        /// </param>
        /// <returns></returns>
        public MailHeaderAndBody CmdReceiveHead(string sMID, bool IsRefreshForced = false)
        {
            if (string.IsNullOrEmpty(sMID)) throw new ArgumentException("'sMID' is NULL/empty");
            Log4Net.Log.Debug("開始接收郵件頭");

            // The cache is searched by the Uid string exactly as passed, so '27' and ' 27' are
            // different keys. A hit returns the cached object itself, shared with the cache, not a
            // copy.
            int idx = m_lsMHAB.FindIndex(mhabEach => mhabEach.Uid == sMID);
            // A forced refresh only drops the cached entry. CmdReceive, called below with caching
            // on, then adds the newly fetched head in its place.
            if (IsRefreshForced)
            {
                if (idx != -1)
                    m_lsMHAB.RemoveAt(idx);
            }
            else if (idx != -1)
            {
                // 取得郵件頭資訊"
                return m_lsMHAB.ElementAt(idx);
            }

            MailHeaderAndBody mhabRet = null;
            // sMID is parsed as a UID set, so a range such as '5:7' fetches several heads and the
            // callback keeps only the last one. A UID missing from the folder produces no
            // response, and the method then returns null.
            CmdReceive(true, IMAP_t_SeqSet.Parse(sMID), (mhabFetched) =>
            {
                mhabRet = mhabFetched;
            
            },true);
            Log4Net.Log.Debug("接收郵件頭完畢");

            return mhabRet;
        }


        /// <summary>
        /// batch receive mails' header according to mailId.
        /// </summary>
        /// <param name="sMIDList">e.g.["1,2,3,4,5,6"] or ["17,19"]</param>
        /// <param name="IsRefreshForced">
        /// specifies whether to forcely refresh regardless of the mailId is in [the cached mails] or not.
        /// true:means forcely refresh and delete the mail in [the cached mails], then refresh the mail from net
        /// </param>
        /// <returns></returns>
        public List<MailHeaderAndBody> CmdReceiveHeadByUidList(string sMIDList, bool IsRefreshForced = false)
        {
            // Ids are trimmed one by one, so '17, 19' and '17,19' give the same lookups.
            if (string.IsNullOrEmpty(sMIDList)) throw new ArgumentException("'sMIDList' is NULL/empty");
            // if m_lsMHAB contains this mail header?return it:recieve it and add it to m_lsMHAB
            Log4Net.Log.Debug("開始接收郵件頭");

            List<MailHeaderAndBody> lsmhabRet = new List<MailHeaderAndBody>();

            // Each id is looked up and fetched on its own, with one FETCH per cache miss, and the
            // result keeps the input order. With '17,19' and 17 already cached, 17 comes from the
            // cache and only 19 goes to the server.
            foreach (string sMIDEach in sMIDList.Split(','))
            {
                string sMIDEachTrimmed = sMIDEach.Trim();

                int idx = m_lsMHAB.FindIndex(mhabEach => mhabEach.Uid == sMIDEachTrimmed);

                // When the same id appears twice without a forced refresh, the second copy is
                // found in the cache that the first fetch filled and no second FETCH is sent.
                if (IsRefreshForced)
                {
                    if (idx != -1)
                        m_lsMHAB.RemoveAt(idx);
                }
                else if (idx != -1)
                {
                    // 取得郵件頭資訊"
                    lsmhabRet.Add(m_lsMHAB.ElementAt(idx));
                    continue;
                }

                // Caching stays on here, so a later call without a forced refresh answers these
                // ids from the cache.
                CmdReceive(true, IMAP_t_SeqSet.Parse(sMIDEachTrimmed), (mhabFetched) =>
                {
                    lsmhabRet.Add(mhabFetched);

                }
                ,true);
            }//foreach


            Log4Net.Log.Debug("接收郵件頭完畢");

            return lsmhabRet;
        }

        /// <summary>
        /// batch receive mails' header according to mailId.
        /// </summary>
        /// <param name="sMIDList">e.g.["1,2,3,4,5,6"] or ["17,19"]</param>
        /// <returns></returns>
        public List<MailHeaderAndBody> CmdReceiveHeadByUidListWithoutCache(string sMIDList)
        {
            if (string.IsNullOrEmpty(sMIDList)) throw new ArgumentException("'sMIDList' is NULL/empty");

            if (!string.IsNullOrEmpty(sMIDList))
            {
                // One FETCH covers the whole list and nothing is added to the head cache. The
                // heads still pass through the attachment-queue check inside CmdReceive.
                return CmdReceiveWithoutCache(true, IMAP_t_SeqSet.Parse(sMIDList));
            }
            return null;
        }


        /// <summary>
        /// 接收所有邮件的头
        /// </summary>
        /// <returns></returns>
        public List<MailHeaderAndBody> CmdReceiveAllHead()
        {
            Log4Net.Log.Debug("開始接收郵件頭");

            // As a UID set, '1:*' covers every message in the selected folder.
            IMAP_t_SeqSet seqSet = IMAP_t_SeqSet.Parse("1:*");
            // Clearing before the fetch makes the cache hold exactly the heads returned now. The
            // empty callback is enough because CmdReceive adds each head to the cache itself.
            m_lsMHAB.Clear();
            CmdReceive(true, seqSet, (mhabFetched) =>
            {
            }
            ,true);
            // Unlike the other two overloads, this one neither clears the attachment queue nor
            // runs ProcessMailAtt, so heads queued here wait for a later ranged load.
            Log4Net.Log.Debug("接收所有郵件頭完畢");
            // The cache list itself is returned, so the caller's list changes whenever a later
            // call clears or fills the cache.
            return m_lsMHAB;
        }

        /// <summary>
        /// 接收多个邮件的头
        /// </summary>
        /// <param name="MIDStart">起始编号，如：12</param>
        /// <param name="MIDEnd">结束编号，如：67</param>
        /// <returns></returns>
        public List<MailHeaderAndBody> CmdReceiveAllHead(long MIDStart, long MIDEnd)
        {
            Log4Net.Log.Debug("開始接收郵件頭");

            // These are message sequence numbers, not UIDs, because CmdReceive gets false below.
            // MIDStart 12 and MIDEnd 67 select the 12th through 67th message in the folder's
            // current order.
            IMAP_t_SeqSet seqSet = IMAP_t_SeqSet.Parse(MIDStart.ToString(CultureInfo.CurrentCulture) + ":" + MIDEnd.ToString(CultureInfo.CurrentCulture));
            m_lsMHAB.Clear();
            // Both lists are reset, so the queue holds only heads from this range when
            // ProcessMailAtt runs.
            m_lsMHAB_ReceiveBody.Clear();
            CmdReceive(false, seqSet, (mhabFetched) =>
            {
            }
            ,true);
            Log4Net.Log.Debug("接收所有郵件頭完畢");

            Log4Net.Log.Debug("接收郵件開始時間eeeee" + DateTime.Now);
            // ProcessMailAtt runs only after every head of the range is in, so it works from the
            // queue that GetAttachIconFromOut filled during the fetch.
            ProcessMailAtt();
            Log4Net.Log.Debug("接收郵件結束時間" + DateTime.Now);

            return m_lsMHAB;
        }

        /// <summary>
        /// 进行邮件附件的处理
        /// </summary>
        public void ProcessMailAtt()
        {
            // The queue is processed in order, with one full RFC822 download per mail. The catch
            // sits outside the loop, so an exception on one mail stops the scan and leaves the
            // remaining mails untagged until a later load.
            try
            {
                //此处进行对邮件附件情况的判定
                for (int i = 0; i < m_lsMHAB_ReceiveBody.Count; i++)
                {
                    MailHeaderAndBody mailObj = m_lsMHAB_ReceiveBody[i];
                    //获取邮件的内容
                    bool HasSeenFlag = true;
                    // HasSeenFlag ends up true when the server flags lacked \Seen, that is, when
                    // the mail was unread before the download below.
                    if (mailObj.State.Contains("\\Seen", StringComparer.OrdinalIgnoreCase))
                    {
                        HasSeenFlag = false;
                    }
                    // mailObj is passed as the target, so mailBody and mailObj are the same object
                    // and the Mime set by the download lands on the cached head.
                    MailHeaderAndBody mailBody = CmdReceiveBodyOfAttInfo(mailObj.Uid, mailObj);
                    //对该邮件进行附件的统计
                    if (mailBody.Mime != null && mailBody.Mime.Attachments != null && mailBody.Mime.Attachments.Count() > 0)
                    {
                        //说明该邮件是有附件文件
                        String[] markArr = new string[] { "Attached" };

                        // The keyword is stored on the server, so a later header fetch finds
                        // Attached in the flags and skips the attachment scan for this mail.
                        CmdSetMailFlags(mailObj.Uid, markArr);
                        mailObj.State.Add("Attached");

                    }
                    // A mail whose body could not be read is left untagged, so a later scan
                    // tries it again.
                    else if (mailBody.Mime != null)
                    {
                        // NoAttached is stored the same way, so a mail without attachments is also
                        // scanned only once.
                        string[] markArr = new string[] { "NoAttached" };

                        CmdSetMailFlags(mailObj.Uid, markArr);
                        mailObj.State.Add("NoAttached");

                    }
                    // A Mime left on the cached head would pass for a received body (see GetBody).
                    mailObj.Mime = null;

                    // Fetching the RFC822 item sets \Seen on the server under the IMAP standard. A
                    // mail that was unread before is therefore marked unread again; the call with
                    // true removes the flag. It is skipped when State holds the text of
                    // IMAP_MessageFlags.Seen.
                    if (HasSeenFlag)
                    {
                        if (!string.IsNullOrEmpty(mailObj.Uid))
                        {
                            if (mailObj.State.Where(o => o == IMAP_MessageFlags.Seen.ToString()).Count() < 1)
                            {
                                CmdSetMailSeenStatus(mailObj.Uid, true);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug("接收所有郵件頭完畢" + ex.Message);
            }

        }



        /// <summary>
        /// 接收从起始编号开始的所有邮件的头
        /// </summary>
        /// <param name="MIDStart">起始编号，如：12</param>
        /// <returns></returns>
        public List<MailHeaderAndBody> CmdReceiveAllHead(long MIDStart)
        {
            Log4Net.Log.Debug("開始接收郵件頭");

            IMAP_t_SeqSet seqSet = IMAP_t_SeqSet.Parse(MIDStart.ToString(CultureInfo.CurrentCulture) + ":*");
            m_lsMHAB.Clear();
            m_lsMHAB_ReceiveBody.Clear();
            CmdReceive(true, seqSet, (mhabFetched) =>
            {
            }
            ,true);
            Log4Net.Log.Debug("接收所有郵件頭完畢");

            ProcessMailAtt();

            return m_lsMHAB;
        }

        /// <summary>
        /// 搜索邮件是否存在
        /// </summary>
        /// <param name="foldername">foldername:Inbox,Sent,Outbox,Draft,Trash</param>
        /// <param name="asSearchCriteria">one keyword, or: from,to,subject,body,since,before,larger,smaller,unseen</param>
        /// <returns></returns>
        public int[] CmdMailSearch(string foldername, string[] asSearchCriteria)
        {
            // An empty foldername searches the folder that is already selected. The selection goes
            // straight to the client, so the head cache is not cleared as it is in
            // CmdSelectFolder.
            if (!string.IsNullOrEmpty(foldername))
                IMAP_Client.SelectFolder(foldername);

            int[] nummail;

            IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();

            // A single criterion is matched against subject, body, sender or recipient. IMAP OR
            // takes exactly two keys, hence the nested pairs.
            if (asSearchCriteria.Length == 1)
            {
                searchGroup.Keys.Add(
                    new IMAP_Search_Key_Or(
                        new IMAP_Search_Key_Or(
                            new IMAP_Search_Key_Subject(asSearchCriteria[0]),
                            new IMAP_Search_Key_Body(asSearchCriteria[0])),
                        new IMAP_Search_Key_Or(
                            new IMAP_Search_Key_From(asSearchCriteria[0]),
                            new IMAP_Search_Key_To(asSearchCriteria[0]))));
            }
            else if (asSearchCriteria.Length != 1 && !string.IsNullOrEmpty(asSearchCriteria[0]))
            {
                // Otherwise the array is read by position: 0 from, 1 to, 2 subject, 3 body, 4
                // since, 5 before, 6 larger, 7 smaller, 8 unseen. It needs at least nine elements,
                // or the reads below throw.
                searchGroup.Keys.Add(new IMAP_Search_Key_From(asSearchCriteria[0]));
            }

            if (asSearchCriteria.Length != 1 && !string.IsNullOrEmpty(asSearchCriteria[1]))
                searchGroup.Keys.Add(new IMAP_Search_Key_To(asSearchCriteria[1]));
            if (asSearchCriteria.Length != 1 && !string.IsNullOrEmpty(asSearchCriteria[2]))
                searchGroup.Keys.Add(new IMAP_Search_Key_Subject(asSearchCriteria[2]));
            if (asSearchCriteria.Length != 1 && !string.IsNullOrEmpty(asSearchCriteria[3]))
                searchGroup.Keys.Add(new IMAP_Search_Key_Body(asSearchCriteria[3]));
            // Both dates are parsed with the thread's culture as it is at this point, before the
            // switch below. An empty string adds no key.
            if (asSearchCriteria.Length != 1 && !string.IsNullOrEmpty(asSearchCriteria[4]))
                searchGroup.Keys.Add(new IMAP_Search_Key_Since(Convert.ToDateTime(asSearchCriteria[4])));
            if (asSearchCriteria.Length != 1 && !string.IsNullOrEmpty(asSearchCriteria[5]))
                searchGroup.Keys.Add(new IMAP_Search_Key_Before(Convert.ToDateTime(asSearchCriteria[5])));
            // For the two size slots and the unseen slot, the text '0' means no criterion. Any
            // other value in slot 8 adds UNSEEN, and slots 6 and 7 must parse as integers.
            if (asSearchCriteria.Length != 1 && asSearchCriteria[6] != "0")
                searchGroup.Keys.Add(new IMAP_Search_Key_Larger(Convert.ToInt32(asSearchCriteria[6])));
            if (asSearchCriteria.Length != 1 && asSearchCriteria[7] != "0")
                searchGroup.Keys.Add(new IMAP_Search_Key_Smaller(Convert.ToInt32(asSearchCriteria[7])));
            if (asSearchCriteria.Length != 1 && asSearchCriteria[8] != "0")
                searchGroup.Keys.Add(new IMAP_Search_Key_Unseen());


            //将当前线程(搜素)的文化修改为"en-us",不然搜不到东西
            string strTemp = Thread.CurrentThread.CurrentCulture.Name;
            // The culture is en-US only while Search builds and sends the command. The finally
            // restores the previous culture by name, even when Search throws.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-us");
            try
            {
                // All keys in the group must match, since IMAP ANDs them. The first argument true
                // makes the result a list of UIDs.
                nummail = IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(strTemp);
            }
            return nummail;
        }

        /// <summary>
        /// 搜索并定位到两主题邮件上
        /// </summary>
        /// <param name="asSearchedTwoSubjects">主题数组</param>
        public int[] CmdSearchMail(string[] asSearchedTwoSubjects)
        {
            // One subject gives a plain SUBJECT match. With two or more, only the first two are
            // ORed and the rest are ignored. The search runs in the folder currently selected and
            // returns UIDs.
            IMAP_Search_Key_Group searchGroup = null;
            if (asSearchedTwoSubjects != null && asSearchedTwoSubjects.Length > 0)
            {
                searchGroup = new IMAP_Search_Key_Group();
                if (asSearchedTwoSubjects.Length == 1)
                {
                    searchGroup.Keys.Add(new IMAP_Search_Key_Subject(asSearchedTwoSubjects[0]));
                }
                else
                {
                    searchGroup.Keys.Add(new IMAP_Search_Key_Or(new IMAP_Search_Key_Subject(asSearchedTwoSubjects[0]), new IMAP_Search_Key_Subject(asSearchedTwoSubjects[1])));
                }
            }
            return IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);
        }

        /// <summary>
        /// 根据MonthKey 搜索calendar
        /// </summary>
        /// <param name="MonthKey"></param>
        /// <returns></returns>
        public int[] CmdSearchCalendarArrangementsByMonthKey(string folder, string MonthKey)
        {
            // Null comes back both when MonthKey is empty and when anything throws, so null does
            // not mean no match; an empty array does. The folder is selected even when no search
            // is sent.
            int[] nummail = null;

            try
            {
                IMAP_Client.SelectFolder(folder);// 选择文件夹
                IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();
                if (!string.IsNullOrEmpty(MonthKey))
                {
                    // HEADER matches any header value that contains the given text, so a MonthKey
                    // also matches longer values that include it.
                    searchGroup.Keys.Add(new IMAP_Search_Key_Header("MonthKeyOfCalendarItem", MonthKey));

                    nummail = IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);

                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("CmdSearchCalendarArrangementsByMonthKey() happen exception! " + ex.Message + ex.StackTrace);
            }

            return nummail;

        }

        /// <summary>
        /// 根据开始时间搜索会议
        /// </summary>
        public int[] CmdSearchMeetingByMonth(string folder, string monthVal)
        {
            // Same null rules as the MonthKey search. Because HEADER matches by containment, a
            // partial monthVal matches every StartTime value that includes it.
            int[] nummail = null;
            try
            {
                IMAP_Client.SelectFolder(folder);// 選擇文件夾
                IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();
                if (!string.IsNullOrEmpty(monthVal))
                {
                    searchGroup.Keys.Add(new IMAP_Search_Key_Header("StartTime", monthVal));

                    nummail = IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);

                }

            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("CmdSearchMeetingByMonth() happen exception! " + ex.Message + ex.StackTrace);
            }
            return nummail;

        }

        /// <summary>
        /// 搜索设置了提醒的待办邮件
        /// </summary>
        /// <returns></returns>
        public int[] CmdSearchSetRemindTodolistMails(string folder)
        {
            int[] nummail = null;

            try
            {
                IMAP_Client.SelectFolder(folder);// 选择文件夹

                IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();

                searchGroup.Keys.Add(new IMAP_Search_Key_Or(
                    new IMAP_Search_Key_Header("todolistItemRemindTime", "/"), new IMAP_Search_Key_Keyword("FolwUp_nedRemd")));
                nummail = IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);

            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("CmdSearchTodolistMails() happen exception! " + ex.Message + ex.StackTrace);
            }

            return nummail;

        }
        /// <summary>
        /// 设置跟进的邮件过滤查询
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public int[] CmdSearchSetFollowUpMails(string folderPath)
        {
            // A message matches through the marker header or through any of five follow-up
            // keywords. IMAP OR is binary, so the five alternatives are chained as nested ORs.
            int[] nummail = null;
            try
            {
                IMAP_Client.SelectFolder(folderPath);// 选择文件夹
                IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();

                searchGroup.Keys.Add(new IMAP_Search_Key_Or(new IMAP_Search_Key_Header("FollowUpSetWithinHeader", "FollowUpSetWithinHeader"),
                    new IMAP_Search_Key_Or(new IMAP_Search_Key_Keyword("FolwUp_st_Tody"),
                        new IMAP_Search_Key_Or(new IMAP_Search_Key_Keyword("FolwUp_st_Tomorw"),
                            new IMAP_Search_Key_Or(new IMAP_Search_Key_Keyword("FolwUp_st_ThisWk"),
                                new IMAP_Search_Key_Or(new IMAP_Search_Key_Keyword("FolwUp_st_NextWk"),
                                    new IMAP_Search_Key_Keyword("FolwUp_st_NoDt")))))));

                nummail = IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);

            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("CmdSearchSetFollowUpMails() happen exception! " + ex.Message + ex.StackTrace);
            }
            return nummail;
        }

        /// <summary>
        /// Search the resechedule note or meeting accroding to meeting uid
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="meetingUid"></param>
        /// <returns></returns>
        public int[] CmdSearchRescheduleMeetingsByMeetingUid(string folderPath, string meetingUid)
        {
            // Null comes back when meetingUid is empty and after a logged failure; only an array
            // means the search ran.
            int[] nummail = null;

            try
            {
                IMAP_Client.SelectFolder(folderPath);// 选择文件夹
                IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();
                if (!string.IsNullOrEmpty(meetingUid))
                {
                    searchGroup.Keys.Add(new IMAP_Search_Key_Header("MeetingUID", meetingUid));

                    nummail = IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup);
                }

            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("CmdSearchRescheduleMeetingsByMeetingUid() happen exception! " + ex.Message + ex.StackTrace);
            }
            return nummail;

        }
        /// <summary>
        /// receive mail header
        /// </summary>
        /// <param name="IsIDReturned"></param>
        /// <param name="seqSet"></param>
        /// <returns></returns>
        private void CmdReceive(bool IsIDReturned, IMAP_t_SeqSet seqSet, Action<MailHeaderAndBody> actFetched,bool IsCached=true)
        {
            // The handler runs once per untagged response during Fetch, and each FETCH response
            // becomes a new MailHeaderAndBody.
            EventHandler<EventArgs<IMAP_r_u>> headerFetched = new EventHandler<LumiSoft.Net.EventArgs<IMAP_r_u>>((obj, ea) =>
            {
                IMAP_r_u_Fetch imap_ru = ea.Value as IMAP_r_u_Fetch;
                // Other untagged responses, such as a new-mail count, carry no message.
                if (imap_ru == null) return;
                MailHeaderAndBody mhab = new MailHeaderAndBody();
                // The UID is available because the Uid item is requested below, even when the set
                // is given by sequence numbers.
                mhab.Uid = imap_ru.UID.UID.ToString();

                /*IsCached == false is for no 'm_lsMHAB'infors receiving*/
                if (IsCached && !m_lsMHAB.Contains(mhab))
                {
                    // The head is cached before its fields are filled, so the filling below also
                    // shows up in the cache. Contains uses the type's Equals, so whether a second
                    // fetch of one UID adds a duplicate depends on that type.
                    m_lsMHAB.Add(mhab);
                }

                mhab.MyDate = imap_ru.InternalDate.Date.ToString();
                mhab.Size = imap_ru.Rfc822Size.Size.ToString();
                // State is rebuilt from the server flags first; GetMailHeadersValue and the
                // attachment check below then append to it.
                mhab.State.Clear();
                mhab.State.AddRange(imap_ru.Flags.Flags.ToArray());

                // The header stream is rewound before reading. Its text is read as ASCII and then
                // turned into UTF-8 bytes for the parser.
                imap_ru.Rfc822Header.Stream.Position = 0;
                StreamReader reader = new StreamReader(imap_ru.Rfc822Header.Stream, Encoding.ASCII);
                string temp = reader.ReadToEnd();

                if (temp != null)
                {
                    // Encoded words labeled MS950 are renamed so that they are decoded with the
                    // big5 charset.
                    temp = temp.Replace("?MS950?", "?big5?");

                    byte[] buffer = Encoding.UTF8.GetBytes(temp);
                    Mail_Message mm = Mail_Message.ParseFromByte(buffer);
                    MIME_h[] mimeh = mm.Header.ToArray();

                    // GetMailSub decodes the raw Subject by hand. When it returns null or empty,
                    // the parser's own Subject is used.
                    string strSub = GetMailSub(mimeh);
                    if (string.IsNullOrEmpty(strSub))
                        strSub = mm.Subject;

                    /* core logic:
                     * 
                     * any later implement you should reference 'IsAuditEmail' to determine the operation is for audited mail
                     * 
                     * see {PublicMethod.ModifyAuditMailSubject} for more details about  'IsAuditEmail'
                     * 
                     */
                    mhab.IsAuditEmail = PublicMethod.ModifyAuditMailSubject(ref strSub);
                    mhab.Sub = PublicMethod.RemoveAtEnd(strSub, "\0");

                    // Sender wins for From and its display name, while OriginSender ends as the
                    // first From address whenever one exists. With Sender a@x and From b@y, From
                    // is a@x and OriginSender is b@y.
                    if (mm.Sender != null)
                    {
                        mhab.OriginSender =  mhab.From = mm.Sender.Address;
                        mhab.FromDisplayName = mm.Sender.DisplayName;
                    }
                    if (mm.From != null && mm.From.Count > 0)
                    {
                        mhab.OriginSender = mm.From[0].Address;
                        if (string.IsNullOrEmpty(mhab.From))
                        {
                            mhab.From = mhab.OriginSender;//set once
                            mhab.FromDisplayName = mm.From[0].DisplayName;
                        }
                    }
                    // To, Cc and Bcc become ';'-joined strings, and a missing list gives an empty
                    // string.
                    mhab.Received = getAddress(mm.To == null ? null : mm.To.ToArray(), "");
                    mhab.CC = getAddress(mm.Cc == null ? null : mm.Cc.ToArray(), "");
                    mhab.Bcc = getAddress(mm.Bcc == null ? null : mm.Bcc.ToArray(), "");

                    if (mimeh != null)
                    {
                        GetMailHeadersValue(mimeh, mm, mhab);

                        // The attachment check is skipped for mails that carry the ban-download
                        // tag, and for mails whose flags already hold Attached or NoAttached from
                        // an earlier ProcessMailAtt.
                        if (!PublicMethod.HasBanDownReadTag(mimeh))
                        {
                            //如果没有Attached或者NoAttached的标识，则进行附件统计
                            if (mhab.State.Where(o => o == "Attached" || o == "NoAttached").Count() == 0)
                            {
                                GetAttachIconFromOut(mhab);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(temp))
                    {
                        FileEncrypt encodeOpt = FileEncrypt.GetInstance();

                        // The search key is the text EncryptCode returns for the tag, followed by
                        // ':'. The test is > 0, so a tag at the very start of the header block is
                        // not read.
                        int nIndex = temp.IndexOf(encodeOpt.EncryptCode("EncryptHelperTag") + ":", StringComparison.Ordinal);
                        try
                        {
                            if (nIndex > 0)
                            {
                                // From the tag, 66 characters are taken and split at ':', and the
                                // trimmed part after the first colon becomes Encrypt. If fewer
                                // than 66 characters remain, Substring throws and the catch leaves
                                // Encrypt unset.
                                string fileContend = temp.Substring(nIndex, 66);
                                string[] betweenStr = fileContend.Split(':');
                                if (!string.IsNullOrEmpty(betweenStr[0]))
                                {
                                    mhab.Encrypt = betweenStr[1].Trim();
                                }

                            }
                        }
                        catch (Exception newex)
                        {
                            Log4Net.Log.Error("取得郵件表頭字符串：" + newex.Message + newex.StackTrace);
                        }
                    }

                }

                // The callback gets the head only after every field is filled. It also runs for a
                // head whose header text could not be read.
                if (actFetched != null)
                    actFetched(mhab);
            });

            // The handler reads the UID, internal date, size, flags and RFC822 header from the
            // responses to this list.
            IMAP_t_Fetch_i[] aifi = new IMAP_t_Fetch_i[]{
                new IMAP_t_Fetch_i_Envelope(),
                new IMAP_t_Fetch_i_InternalDate(),
                new IMAP_t_Fetch_i_Rfc822Size(),
                new IMAP_t_Fetch_i_Flags(),
                new IMAP_t_Fetch_i_Uid(),
                new IMAP_t_Fetch_i_Rfc822Header(),
            };
           
            try
            {
                // IsIDReturned chooses between UID FETCH (true) and sequence numbers (false).
                this.IMAP_Client.Fetch(IsIDReturned, seqSet, aifi, headerFetched);

            }
            /* Network disconnect: the server may report IOException or SocketException, depending on network status */
            catch (IOException ex)
            {
                // On an I/O or socket failure the user is told, and the shared session in
                // StaticVariable is disconnected, reconnected and logged in again. Heads already
                // delivered stay; the rest of this fetch is not retried. Other exceptions are not
                // caught and reach the caller.
                Log4Net.Log.Error(GetType() + ex.Message + ex.StackTrace);
                PublicMethod.NetWorkMessage();
                StaticVariable.s_bllmrCurr.Disconnect();
                StaticVariable.s_bllmrCurr.Connect();
                StaticVariable.s_bllmrCurr.Login();
            }
            catch (SocketException ex)
            {
                Log4Net.Log.Error(GetType() + ex.Message + ex.StackTrace);
                PublicMethod.NetWorkMessage();
                StaticVariable.s_bllmrCurr.Disconnect();
                StaticVariable.s_bllmrCurr.Connect();
                StaticVariable.s_bllmrCurr.Login();
            }
            finally
            {
                CmdReceiveBodyStruct(IsIDReturned, seqSet);
            }
        }

        /// <summary>
        /// Walks every header once and maps known names onto mhab. Names are compared with exact
        /// case, except Date. Some header values (StartTime, EndTime, Address, Status,
        /// MailClassification) are also appended to State, so State holds values as well as flags.
        /// A repeated header overwrites scalar fields but adds another State entry.
        /// </summary>
        private void GetMailHeadersValue(MIME_h[] amimeh, Mail_Message mm, MailHeaderAndBody mhab)
        {
            foreach (MIME_h mmeh in amimeh)
            {
                /* -------------state------------- */
                if (mmeh.Name == "ImportantFlag" || mmeh.Name == "Importance")  //importance
                {
                    if (!mhab.State.Contains("Important"))
                    {
                        mhab.State.Add("Important");
                    }
                }
                // The AttachmentFlag value is compared ignoring case, so 'attached' counts too.
                if (mmeh.Name == "AttachmentFlag" && string.Equals(mmeh.ValueToString().Trim(), "Attached", StringComparison.OrdinalIgnoreCase))
                {
                    if (!mhab.State.Contains("Attached"))
                    {
                        mhab.State.Add("Attached");
                    }
                }

                // 郵件附件會議信息由這個參數來標識
                if ((mmeh.Name == "Content-Type") && mmeh.ValueToString().Trim().Contains("text/calendar"))
                {
                    // MailType becomes Calendar for a text/calendar Content-Type, a StartTime
                    // header or an X-Notes-Item with name=$NoPurge; otherwise it becomes Mail at
                    // the first header. Mail never replaces Calendar, but any later header can
                    // turn Mail into Calendar.
                    mhab.MailType = "Calendar";
                }
                else if (mhab.MailType == null)
                {
                    mhab.MailType = "Mail";
                }
                if (mmeh.Name == "Sensitivity" && "Private".Equals(mmeh.ValueToString().Trim()))
                {
                    if (!mhab.State.Contains("NoForward"))
                    {
                        mhab.State.Add("NoForward");
                    }
                }

                /* -------------the value in head-------------*/
                // 會議的開始時間
                if (mmeh.Name == "StartTime")
                {
                    // StartTime also marks the mail as a calendar item, and both the current and
                    // the original start take the same trimmed value.
                    mhab.State.Add(mmeh.ValueToString().Trim());
                    mhab.MeetingStartTime = mmeh.ValueToString().Trim();
                    mhab.MeetingOrigStartTime = mmeh.ValueToString().Trim();
                    mhab.MailType = "Calendar";
                }
                // 會議的結束時間
                if (mmeh.Name == "EndTime")
                {
                    mhab.State.Add(mmeh.ValueToString().Trim());
                    mhab.MeetingEndTime = mmeh.ValueToString().Trim();
                    mhab.MeetingOrigEndTime = mmeh.ValueToString().Trim();
                }
                // 會議的地點
                if (mmeh.Name == "Address")
                {
                    mhab.State.Add(mmeh.ValueToString().Trim());
                    try
                    {
                        // The location is tried as base64 of UTF-8 text. A value that is not valid
                        // base64 makes FromBase64String throw, and the raw value is kept.
                        byte[] data = Convert.FromBase64String(mmeh.ValueToString().Trim());
                        mhab.MeetingLocation = Encoding.GetEncoding("utf-8").GetString(data);
                    }
                    catch { mhab.MeetingLocation = mmeh.ValueToString().Trim(); }
                }
                // 會議的提前提醒時間
                if (mmeh.Name == "OrangeTime")
                {
                    mhab.MeetingOrangeTime = mmeh.ValueToString().Trim();
                }
                // 會議的規則：每天，週一至五，每週，每月，年
                if (mmeh.Name == "MeetingRule")
                {
                    mhab.MeetingRule = mmeh.ValueToString().Trim();
                }
                // 會議結束情況
                if (mmeh.Name == "ContinueType")
                {
                    mhab.ContinueContent = mmeh.ValueToString().Trim();
                }
                // 會議體的UID
                if (mmeh.Name == "MeetingUID")
                {
                    mhab.MeetingUID = mmeh.ValueToString().Trim();
                }
                // 會議體中的會議序號
                if (mmeh.Name == "MeetingSequence")
                {
                    mhab.MeetingSequence = mmeh.ValueToString().Trim();
                }
                // 會議體中的重復會議
                if (mmeh.Name == "RecurrenceId")
                {
                    mhab.MeetingRecurrenceId = mmeh.ValueToString().Trim();
                }
                //會議類型
                if (mmeh.Name == "Category")
                {
                    mhab.MeetingCategory = mmeh.ValueToString().Trim();
                }
                //會議是否是循環會議
                if (mmeh.Name == "MeetingIsRecur")
                {
                    mhab.MeetingIsRecur = mmeh.ValueToString().Trim();
                }
                //會議狀態
                if (mmeh.Name == "Method")
                {
                    mhab.MeetingMethod = mmeh.ValueToString().Trim();
                }
                //獲取會議發送時間
                if (mmeh.Name == "LocalMeetingSendDate")
                {
                    mhab.LocalMeetingSentDate = mmeh.ValueToString().Trim();
                }

                // 轉發郵件時過濾會議體
                if (mmeh.Name == "X-Notes-Item")
                {
                    string strTemp = mmeh.ValueToString().Trim();
                    // Only an X-Notes-Item value containing name=$NoPurge changes the type; other
                    // values of this header are ignored.
                    if (strTemp.Contains("name=$NoPurge"))
                        mhab.MailType = "Calendar";
                }

                // 會議的狀態：表示該會議該用戶是否確定參加
                if (mmeh.Name == "Status")
                {
                    mhab.State.Add(mmeh.ValueToString().Trim());
                    mhab.MeetingStatus = mmeh.ValueToString().Trim();
                }

                // 用於郵箱助手判斷郵件類別的標誌
                if (mmeh.Name == "MailClassification")
                {
                    mhab.State.Add(mmeh.ValueToString().Trim());
                    mhab.MailClassification = mmeh.ValueToString().Trim();
                }
                if (mmeh.Name == "Reply-To")
                {
                    mhab.ReplyTo = mmeh.ValueToString().Trim();
                }
                if (mmeh.Name == "Mail-To")
                {
                    mhab.MailTo = mmeh.ValueToString().Trim();
                }
                if (mmeh.Name == "Mail-Cc")
                {
                    mhab.MailCc = mmeh.ValueToString().Trim();
                }
                if (mmeh.Name != null && mmeh.Name.ToUpperInvariant() == "DATE")
                {
                    string sDate = "";

                    try
                    {
                        // Convert.ToDateTime parses with the current culture. If it fails,
                        // UTCCST2LocalDatetime gets the raw text, and LetterMailCreatedTime is set
                        // only when that reports success; otherwise the field keeps its earlier
                        // value.
                        sDate = mmeh.ValueToString().Trim();
                        DateTime dTemp = Convert.ToDateTime(sDate);
                        mhab.LetterMailCreatedTime = dTemp.ToString();
                    }
                    catch (Exception)
                    {
                        bool bSuccess;
                        string localDT = PublicMethod.UTCCST2LocalDatetime(sDate, out bSuccess);
                        if (bSuccess)
                        {
                            mhab.LetterMailCreatedTime = localDT;
                        }
                    }
                }

                // The header name and its values are compared in their FileEncrypt form.
                // BanDownRead stores the encoded '1' when the value matches it, and the encoded
                // '0' for any other value.
                FileEncrypt encodeOpt = FileEncrypt.GetInstance();
                //流量查看开关
                if (encodeOpt.EncryptCode("BanDownReadTag").Equals(mmeh.Name))
                {
                    if (encodeOpt.EncryptCode("1").Equals(mmeh.ValueToString().Trim()))
                    {
                        mhab.BanDownRead = encodeOpt.EncryptCode("1");
                    }
                    else
                    {
                        mhab.BanDownRead = encodeOpt.EncryptCode("0");
                    }
                }
                if (String.Equals("MoodMark", mmeh.Name))
                {
                    mhab.MoodMark = mmeh.ValueToString().Trim();
                }
                //获取信纸的信件头
                if ("letterPaperLetterName".Equals(mmeh.Name))
                {
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        // The value is decoded as a B encoded word. If decoding throws,
                        // LetterMailLetterName stays unset.
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        mhab.LetterMailLetterName = temp;
                    }
                    catch { }

                }

                if (String.Equals("CalendarItemType", mmeh.Name))
                {
                    mhab.CalendarItemType = mmeh.ValueToString().Trim();
                }
                if (String.Equals("CalendarItemAddress", mmeh.Name))
                {
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        mhab.CalendarItemAddress = temp;
                    }
                    catch { }
                }
                if (String.Equals("CalendarItemStartTime", mmeh.Name))
                {
                    string temp = mmeh.ValueToString().Trim();
                    // The raw value is stored first, so a failed decode or date parse leaves it in
                    // place. With a CalendarTimeType header, the decoded text is parsed and shown
                    // in local time as yyyy-MM-dd HH:mm:ss; without it, the decoded text is kept
                    // as is.
                    mhab.CalendarItemStartTime = temp;

                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);

                        //帶有時間類型標頭的日程才轉換為本地時間
                        if (!mm.Header.Contains("CalendarTimeType"))
                        {
                            mhab.CalendarItemStartTime = temp;
                        }
                        else
                        {
                            mhab.CalendarItemStartTime = Convert.ToDateTime(temp).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }

                    }
                    catch { }

                }
                if (String.Equals("CalendarItemEndTime", mmeh.Name))
                {
                    // The end time follows the same rules as the start time: raw value first, then
                    // decoded, and converted to local time only when CalendarTimeType is present.
                    string temp = mmeh.ValueToString().Trim();
                    mhab.CalendarItemEndTime = temp;
                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        //帶有時間類型標頭的日程才轉換為本地時間
                        if (!mm.Header.Contains("CalendarTimeType"))
                        {
                            mhab.CalendarItemEndTime = temp;
                        }
                        else
                        {
                            mhab.CalendarItemEndTime = Convert.ToDateTime(temp).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    catch { }

                }
                if (String.Equals("CalendarItemRemindTime", mmeh.Name))
                {
                    // The raw value is stored first and replaced by its decoded form only when
                    // decoding succeeds.
                    mhab.CalendarItemRemindTime = mmeh.ValueToString().Trim();
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        mhab.CalendarItemRemindTime = temp;
                    }
                    catch { }
                }
                if (String.Equals("CalendarItemRemindDesc", mmeh.Name))
                {
                    mhab.CalendarItemRemindDesc = mmeh.ValueToString().Trim();
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        mhab.CalendarItemRemindDesc = temp;
                    }
                    catch { }
                }
                if (String.Equals("todolistItemName", mmeh.Name))
                {
                    mhab.TodolistItemName = mmeh.ValueToString().Trim();
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        mhab.TodolistItemName = temp;
                    }
                    catch { }
                    //方便list中進行小紅旗的顯示
                    if (!mhab.State.Contains("TodolistSet"))
                    {
                        mhab.State.Add("TodolistSet");
                    }
                }
                if (String.Equals("todolistItemRemindTime", mmeh.Name))
                {
                    // The decoded value is shown in local time with slashes, yyyy/MM/dd HH:mm:ss.
                    // A value that does not decode or parse as a date keeps the raw text.
                    mhab.TodolistItemRemindTime = mmeh.ValueToString().Trim();
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        MIME_Encoding_EncodedWord encodeLetterName = new MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding.B, Encoding.UTF8);
                        temp = encodeLetterName.Decode(temp);
                        mhab.TodolistItemRemindTime = Convert.ToDateTime(temp).ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    catch { }
                }
                if (String.Equals("selfFollowupBeginDT", mmeh.Name))
                {
                    // Empty values are kept as they are; others become local time in the slash
                    // format, and a value that does not parse keeps the raw text.
                    mhab.SelfFollowUpBeginDT = mmeh.ValueToString().Trim();
                    string temp = mmeh.ValueToString().Trim();

                    try
                    {
                        if (!string.IsNullOrEmpty(temp))
                        {
                            mhab.SelfFollowUpBeginDT = Convert.ToDateTime(temp).ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                        }
                    }
                    catch { }
                }

                if (String.Equals("selfFollowupEndDT", mmeh.Name))
                {
                    mhab.SelfFollowUpEndDT = mmeh.ValueToString().Trim();
                    string temp = mmeh.ValueToString().Trim();
                    try
                    {
                        if (!string.IsNullOrEmpty(temp))
                        {
                            mhab.SelfFollowUpEndDT = Convert.ToDateTime(temp).ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                        }
                    }
                    catch { }
                }

                if (String.Equals("X-Mailer", mmeh.Name))
                {
                    mhab.SNVersionIdentifyFlag = mmeh.ValueToString().Trim();
                }
                //審核通知郵件標識:NpiAuditNotice
                if (String.Equals("NpiAuditNotice", mmeh.Name))
                {
                    mhab.NpiAuditNotice = mmeh.ValueToString().Trim();
                }
                //郵件退回標識:NpiAuditRefuseFlag
                if (String.Equals("NpiAuditRefuseFlag", mmeh.Name))
                {
                    mhab.NpiSendOuterFlag = mmeh.ValueToString().Trim();
                }

            }//foreach

        }
        /// <summary>
        /// Decodes an encoded-word Subject by hand for B and Q. It returns null when there is no
        /// Subject header, the encoding is not recognised or decoding fails, and the caller then
        /// uses the parser's Subject.
        /// </summary>
        private string GetMailSub(MIME_h[] mh)
        {
            try
            {
                int nPos = 0;
                int nQPos = 0;
                String str = string.Empty;
                String encoding = string.Empty;
                string decode = string.Empty;
                StringBuilder sb = new StringBuilder();

                foreach (MIME_h xhe in mh)
                {
                    if ("subject".Equals(xhe.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        str = xhe.ValueToString();
                        nPos = str.IndexOf("?B?", StringComparison.OrdinalIgnoreCase);
                        nQPos = str.IndexOf("?Q?", StringComparison.OrdinalIgnoreCase);

                        // For '=?big5?B?xxxx?=', '?B?' is found at 6, so encoding is the 'B' at 7
                        // and decode is Substring(2, 4), that is 'big5'. A value starting with
                        // '?B?' at index 0 is not handled.
                        if (nPos > 0)
                        {
                            encoding = str.Substring(nPos + 1, 1);//找到是B
                            decode = str.Substring(2, nPos - 2);
                            // LastIndexOf finds the charset again past position 2 only when a
                            // second encoded word follows. A one-word B subject therefore returns
                            // nothing here, and the caller falls back to the parser's Subject.
                            if (str.LastIndexOf(decode) > 2)
                            {
                                if (PublicMethod.CheckSubEncoding(decode))
                                {
                                    // Each separator '?=\r\n =?charset?B?' is removed, then the
                                    // leading '=?charset?B?' and every '?=', leaving one base64
                                    // string decoded with the charset.
                                    sb.Append("?=\r\n =?").Append(decode).Append("?").Append(encoding).Append("?");
                                    str = str.Replace(sb.ToString(), "");
                                    str = str.Replace("=?" + decode + "?" + encoding + "?", "");
                                    str = str.Replace("?=", "");
                                    byte[] buffer = Convert.FromBase64String(str);
                                    return DecodingSupply.GetEncoding(decode).GetString(buffer);
                                }
                            }
                        }
                        else if (nQPos > 0)
                        {
                            // Unlike the B branch, a one-word Q subject is decoded as well; only
                            // the separator removal waits for a repeated charset. Underscores
                            // become spaces, as Q encoding defines.
                            encoding = str.Substring(nQPos + 1, 1);
                            decode = str.Substring(2, nQPos - 2);
                            if (str.LastIndexOf(decode) > 2)
                            {
                                sb.Append("?=\r\n =?").Append(decode).Append("?").Append(encoding).Append("?");
                                str = str.Replace(sb.ToString(), "");
                            }
                            str = str.Replace("=?" + decode + "?" + encoding + "?", "");
                            str = str.Replace("?=", "");
                            str = str.Replace("_", " ");
                            return PublicMethod.QDecode(DecodingSupply.GetEncoding(decode), str);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Invalid base64, an unknown charset or any other failure is logged and gives
                // null.
                Log4Net.Log.Error("GetMailSub出错：" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// 进行邮件附件附件图标的统计
        /// </summary>
        /// <param name="mhab"></param>
        private void GetAttachIconFromOut(MailHeaderAndBody mhab)
        {
            // Size is in bytes, and the divisions are integer. 7340032 bytes gives 7, which is
            // over 5 and marks Attached; 6000000 bytes gives 5 and goes to the queue. A size
            // beyond the Int32 range makes Convert throw.
            int nDivSpeed = Convert.ToInt32(mhab.Size) / 1024 / 1024;
            //“大小>5M”，则有附件
            if (nDivSpeed > 5)
            {
                mhab.State.Add("Attached");
            }
            else
            {
                //此处只对邮件没有处理过的那些邮件进行操作
                if (mhab.Mime == null)
                {

                    // Only heads without a Mime are queued; ProcessMailAtt later downloads them
                    // and tags them on the server.
                    m_lsMHAB_ReceiveBody.Add(mhab);

                }

            }
        }


        /// <summary>
        /// receive mail header without cache
        /// </summary>
        /// <param name="IsID"></param>
        /// <param name="seqSet"></param>
        /// <returns></returns>
        private List<MailHeaderAndBody> CmdReceiveWithoutCache(bool IsID, IMAP_t_SeqSet seqSet)
        {
            // Heads are collected in response order through the callback, with caching off.
            List<MailHeaderAndBody> lsmhabRet = new List<MailHeaderAndBody>();
            CmdReceive(IsID, seqSet, (mhabFetched) =>
            {
                lsmhabRet.Add(mhabFetched);
            }
    ,false);
            return lsmhabRet;
        }

        private void struc(object s, EventArgs<IMAP_r_u> u)
        {
            if (u.Value is LumiSoft.Net.IMAP.IMAP_r_u_Fetch)
            {
            }
        }
        /// <summary>
        /// 通过请求处理后台的server得到mail的body structure
        /// </summary>
        /// <param name="isID"></param>
        /// <param name="seqSet"></param>
        private void CmdReceiveBodyStruct(bool isID, IMAP_t_SeqSet seqSet)
        {
            EventHandler<EventArgs<IMAP_r_u>> bodyStructHandler = new EventHandler<EventArgs<IMAP_r_u>>(struc);
            IMAP_t_Fetch_i[] aifi = new IMAP_t_Fetch_i[]{
                new IMAP_t_Fetch_i_Body(),
            };
            
            try
            {
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(GetType() + ex.Message + ex.StackTrace);
                StaticVariable.s_bllmrCurr.Disconnect();
                StaticVariable.s_bllmrCurr.Connect();
                StaticVariable.s_bllmrCurr.Login();
            }
        }

        private static string getAddress(Mail_t_Address[] addressList, string address)
        {
            // Entries are joined with ';' and no trailing separator, so [a, b, c] gives 'a;b;c'. A
            // null list returns the address argument unchanged.
            if (addressList != null)
            {
                for (int i = 0; i < addressList.Length; i++)
                {
                    if (i == addressList.Length - 1)
                    {
                        address += addressList[i].ToString();
                    }
                    else
                    {
                        address += addressList[i].ToString() + ";";
                    }
                }
            }
            return address;
        }

        #endregion //header

        #region body
        /// <summary>
        /// 至接收郵件體則使用此方法
        /// </summary>
        /// <param name="mailId"></param>
        public MailHeaderAndBody GetMailBodySingel(string mailId)
        {
            // A fresh object has no From and no BodyEncode, so MailMessageAdjust gets no sender
            // and utf-8 is the starting charset.
            MailHeaderAndBody mail = new MailHeaderAndBody();
            return CmdReceiveBody(mailId, mail);
        }
        public MailHeaderAndBody CmdReceiveBody(string sMID, MailHeaderAndBody mhab)
        {
            // Fetches the full RFC822 message by UID into memory and fills mhab in the
            // StoringCompleted handler, which runs once the library has written the message into
            // msBuf. Errors are logged and shown as network messages, not thrown, and mhab is
            // returned in whatever state it reached.
            Log4Net.Log.Debug("開始接收郵件體和附件:");

            IMAP_SequenceSet seqSet = null;
            IMAP_Fetch_DataItem[] aifi = null;
            Log4Net.Log.Debug("開始接收郵件ID為:" + sMID);
            Core.LumiSupply.ISupply function = null;
            try
            {
                seqSet = new IMAP_SequenceSet();
                // sMID is read as a UID set. A set with several UIDs runs the handler for each
                // message, and the last one wins on mhab.
                seqSet.Parse(sMID);

                IMAP_Client_FetchHandler fetchHandler = new IMAP_Client_FetchHandler();
                fetchHandler.Rfc822 += (object s, IMAP_Client_Fetch_Rfc822_EArgs e) =>
                {
                    MemoryStream msBuf = new MemoryStream();
                    // Handing the library this stream makes it store the message here, where the
                    // completion handler reads it.
                    e.Stream = msBuf;
                    e.StoringCompleted += (s1, e1) =>
                    {
                        try
                        {
                            //得到郵件體存儲以便供郵件體操作所有的方法使用
                            byte[] src = msBuf.ToArray();
                            mhab.BsBody = src;
                            // An empty BodyEncode defaults to utf-8, which is the charset the
                            // fallback decoder gets if normal parsing fails.
                            if (string.IsNullOrEmpty(mhab.BodyEncode))
                            {
                                mhab.BodyEncode = "utf-8";
                            }
                            else
                            {
                                m_mailEncoding = mhab.BodyEncode;
                            }
                            Mime mime = null;
                            Encoding encode = null;
                            Mail_Message body = null;
                            try
                            {
                                // MailMessageAdjust gets the first try. A null result falls back
                                // to parsing the stream, which is rewound first because the write
                                // left it at the end.
                                if ((body= BLLMailContent.MailMessageAdjust(src, mhab.From))==null)
                                {
                                    msBuf.Position = 0;
                                    body = Mail_Message.ParseFromStream(msBuf);
                                }
                                 
                            }
                            catch
                            {
                                // If parsing throws, body stays null and the raw bytes go to
                                // GetMimeCheckError; its BodyHtml becomes the body text in the
                                // else branch at the end.
                                function = LumiSupply.DecodingSupply.GetInstance();
                                //此時郵件格式不能正常解析 採用最原始的方法解析郵件
                                encode = LumiSupply.DecodingSupply.GetEncoding(mhab.BodyEncode);
                                mime = function.GetMimeCheckError(encode, mhab.BsBody);
                            }
                            if (body != null)
                            {
                                mhab.Mime = body;
                                bool bChangEncode = false;
                                try
                                {
                                    if(body.ContentType!=null)
                                    {
                                        // A top-level multipart/signed type marks the mail as
                                        // carrying a digital signature; the body is still decoded
                                        // as usual.
                                        if (string.Equals(body.ContentType.TypeWithSubtype, "multipart/signed",
                                        StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            mhab.IsAttachedDigitalSignature = true;
                                        }
                                    }
                                     
                                    if (body.From!=null)
                                    {
                                        // Mails whose From starts with one fixed address prefix go
                                        // to a dedicated big5 handler, and the method returns. The
                                        // finally below still copies BodyText to SrcBodyText.
                                        if (body.From.ToString().ToLower().StartsWith("tiptop@"))
                                        {
                                            // 直接解析郵件內容得到郵件正文
                                            TiptopMail(mhab, msBuf, src, body);
                                            return;
                                        }
                                        else if(body.From.ToString().ToLower().EndsWith("@ebmail.chinatrust.com.tw"))
                                        {
                                            // For this sender domain the first HTML part is
                                            // decoded as big5, but execution continues, so the
                                            // charset re-parse below can replace BodyText again.
                                            ChinatrustMail(mhab, body);
                                        }
                                            else if (body.From.ToString().ToLower().EndsWith("@dalbero.cz"))
                                        {
                                            // For this sender, the message is rebuilt by
                                            // StandardMailMessage, which replaces body with a new
                                            // message and not only its text. The stream was read
                                            // to its end by the parse above.
                                            msBuf.Position = 0;
                                            // StandardMailMessage returns null when it finds no
                                            // subject to rebuild or fails to parse.
                                            body = StandardMailMessage(msBuf);
                                            
                                        }
                                    }
                                    
                                }
                                catch(Exception ex)
                                {
                                    Log4Net.Log.Error("Supply:" + ex.Message);
                                }

                                //此段代碼是為郵件頭完整的郵件進行
                                if (body.ContentType != null && !(string.IsNullOrEmpty(body.ContentType.Param_Charset)))
                                {
                                    try
                                    {
                                        //郵件編碼查用：GB2312,GBK,BIG5EN,unicode
                                        string code = PublicMethod.CheckMailEncode(body.ContentType.Param_Charset);
                                        Encoding encoding = DecodingSupply.GetEncoding(code);
                                        code = encoding.BodyName;
                                        mhab.BodyEncode = code;
                                        // The rebuilt message for that one domain is kept, not
                                        // re-parsed from the raw stream.
                                        if (body.From != null && body.From.ToString().ToLower().EndsWith("@dalbero.cz"))
                                        {

                                        }
                                        else
                                        {
                                            msBuf.Position = 0;
                                            body = Mail_Message.ParseFromStream(msBuf, encoding);
                                        }

                                      
                                        mhab.Mime = body;
                                        bChangEncode = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log4Net.Log.Debug(GetType() + ex.Message);
                                    }
                                }

                                if (body != null && body.Attachments != null && body.Attachments.Count() > 0)
                                {
                                    Log4Net.Log.Debug("接收郵件帶有附件:");
                                }
                                mhab.Mime = body;
                                // After a successful charset re-parse, HTML is preferred over
                                // plain text. If reading BodyText throws, every text/plain part
                                // that has no disposition or is inline is decoded with its own
                                // charset, and the last one found is kept.
                                if (bChangEncode)
                                {
                                    if (body.BodyHtmlText != null)
                                    {
                                        mhab.BodyText = body.BodyHtmlText;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            mhab.BodyText = body.BodyText;
                                        }
                                        catch (Exception)
                                        {
                                            //分析郵件中各個子Entity還原出郵件正文
                                            foreach (MIME_Entity entity in body.AllEntities)
                                            {
                                                if (entity.ContentType != null && entity.ContentType.TypeWithSubtype != null)
                                                {
                                                    if (entity.ContentType.TypeWithSubtype.ToLower() == "text/plain")
                                                    {
                                                        if (entity.ContentDisposition == null || (entity.ContentDisposition.DispositionType != null &&
                                                            entity.ContentDisposition.DispositionType.ToLower() == "inline"))
                                                        {
                                                            MIME_b_Text mimeBody = entity.Body as MIME_b_Text;

                                                            // GetCanUseEncoding resolves the part's own charset,
                                                            // so a part in another charset than the top level
                                                            // still decodes with its declared one.
                                                            mhab.BodyText = PublicMethod.GetCanUseEncoding(entity.ContentType.Param_Charset).GetString(mimeBody.Data);
                                                        }
                                                    }


                                                }

                                            }


                                        }
                                    }
                                }
                                else
                                {
                                    // Without a top-level charset, HasNoParam chooses the body by
                                    // its own rules; if it throws, DecodingMimeAgain gets the
                                    // message instead.
                                    try
                                    {
                                        HasNoParam(mhab, msBuf, src, body);
                                    }
                                    catch
                                    {
                                        function = LumiSupply.DecodingSupply.GetInstance();
                                        function.DecodingMimeAgain(mhab, body);
                                    }
                                }
                            }
                            else
                            {
                                mhab.BodyText = mime.BodyHtml;
                            }


                        }
                        catch (Exception ex)
                        {
                            Log4Net.Log.Debug(ex.Message + ex.StackTrace);
                            PublicMethod.NetWorkMessage();
                        }
                        finally
                        {
                            // This runs on every path through the handler, including the early
                            // return, so SrcBodyText matches BodyText when the handler ends.
                            mhab.SrcBodyText = mhab.BodyText;
                        }
                    };
                };

                aifi = new IMAP_Fetch_DataItem[]{
                    new IMAP_Fetch_DataItem_Rfc822()
                 };
                try
                {
                    // UID FETCH of the RFC822 item; the handler above runs for each message
                    // returned.
                    this.IMAP_Client.Fetch(true, seqSet, aifi, fetchHandler);

                }
                catch (Exception ex)
                {
                    Log4Net.Log.Debug(ex.Message + ex.StackTrace);
                    PublicMethod.NetWorkMessage();
                }
                finally
                {
                }
                Log4Net.Log.Debug("finish receiving mail and attachment");
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug("in ImapCommand.ReceiveBody()," + ex.Message);
                PublicMethod.NetWorkMessage();
            }

            return mhab;
        }


        /// <summary>
        /// 进行邮件附件信息的获取
        /// </summary>
        /// <param name="sMID"></param>
        public MailHeaderAndBody CmdReceiveBodyOfAttInfo(string sMID, MailHeaderAndBody mhab)
        {
            // Downloads the full message by UID only to set mhab.Mime for attachment counting;
            // BodyText is not touched. If parsing throws, Mime keeps its earlier value, which is
            // null for queued heads, and ProcessMailAtt then leaves the mail untagged.
            EventHandler<EventArgs<IMAP_r_u>> headerFetched = null;

            IMAP_t_Fetch_i[] aifi = null;

            GarraRex.Core.LumiSupply.ISupply sup = null;
            try
            {
                headerFetched = new EventHandler<EventArgs<IMAP_r_u>>((object obj, EventArgs<IMAP_r_u> ea) =>
                {
                    try
                    {
                        IMAP_r_u_Fetch imap_ru = ea.Value as IMAP_r_u_Fetch;
                        if (imap_ru == null) return;

                        if (string.IsNullOrEmpty(mhab.BodyEncode))
                        {
                            mhab.BodyEncode = "utf-8";
                        }
                        else
                        {
                            m_mailEncoding = mhab.BodyEncode;
                        }

                        try
                        {
                            imap_ru.Rfc822.Stream.Position = 0;
                            // The first parse uses ASCII so that a Mime exists even when no
                            // charset is declared; a declared charset triggers a second parse
                            // below.
                            Mail_Message mime = Mail_Message.ParseFromStream(imap_ru.Rfc822.Stream, Encoding.ASCII);
                            mhab.Mime = mime;

                            if (mime.ContentType != null && !(string.IsNullOrEmpty(mime.ContentType.Param_Charset)))
                            {
                                try
                                {
                                    string code = PublicMethod.CheckMailEncode(mime.ContentType.Param_Charset);
                                    Encoding encoding = DecodingSupply.GetEncoding(code);
                                    code = encoding.BodyName;
                                    mhab.BodyEncode = code;
                                    // The stream is rewound because the first parse read it to the
                                    // end.
                                    imap_ru.Rfc822.Stream.Position = 0;
                                    mhab.Mime = Mail_Message.ParseFromStream(imap_ru.Rfc822.Stream, encoding);
                                }
                                catch (Exception ex)
                                {
                                    Log4Net.Log.Debug(GetType() + ex.Message);
                                }
                            }


                        }
                        catch
                        {
                            sup = GarraRex.Core.LumiSupply.DecodingSupply.GetInstance();
                            //此时郵件格式不能正常解析   採用最原始的方法解析郵件
                            Encoding encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding(mhab.BodyEncode);
                            Mime mime = sup.GetMimeCheckError(encode, mhab.BsBody);
                        }



                    }
                    catch (Exception ex)
                    {
                        Log4Net.Log.Debug(ex.Message + ex.StackTrace);
                        PublicMethod.NetWorkMessage();
                    }
                });

                aifi = new IMAP_t_Fetch_i[]{
                    new IMAP_t_Fetch_i_Rfc822(),
                };
                try
                {
                    // Fetch errors are logged and shown, not thrown, so ProcessMailAtt sees them
                    // only as a missing Mime.
                    this.IMAP_Client.Fetch(true, IMAP_t_SeqSet.Parse(sMID), aifi, headerFetched);

                }
                catch (Exception ex)
                {
                    Log4Net.Log.Debug(ex.Message + ex.StackTrace);
                    PublicMethod.NetWorkMessage();
                }
                finally
                {
                }

            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug("in ImapCommand.ReceiveBody()," + ex.Message);
                PublicMethod.NetWorkMessage();
            }

            return mhab;
        }

        /// <summary>
        /// 普通郵件處理
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="storeStream"></param>
        /// <param name="src"></param>
        /// <param name="mime"></param>
        private static void HasNoParam(MailHeaderAndBody mail, MemoryStream storeStream, byte[] src, Mail_Message mime)
        {
            // Chooses the body text for a message whose top-level Content-Type has no charset.
            // There are four cases, by whether the message has HTML and whether it declares a
            // top-level Content-Transfer-Encoding. Where no part names its encoding, the raw bytes
            // are decoded as big5 and the text after the last '=?Big5?' marker line becomes the
            // body.
            Encoding encode = null;            //获取郵件編碼類型GB2312，GBK,BIG5ENunicode

            // Case HTML with no top-level transfer encoding: HTML is the first choice, and the
            // part walk below can replace it.
            if (mime.BodyHtmlText != null)
            {
                if (mime.ContentTransferEncoding == null)
                {
                    mail.BodyText = mime.BodyHtmlText;//BodyHtmlText

                    bool isMeetType = false;
                    foreach (MIME_Entity entity in mime.AllEntities)
                    {
                        // A quoted-printable part without a charset is decoded from its raw data
                        // as big5; with a charset, the parser's plain text is used. The loop does
                        // not stop here, so a later part can overwrite BodyText.
                        if (entity.ContentTransferEncoding == "quoted-printable")
                        {
                            MIME_b_Text body = entity.Body as MIME_b_Text;
                            if (entity.ContentType != null && string.IsNullOrEmpty(entity.ContentType.Param_Charset))
                            {
                                encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5");
                                mail.BodyText = encode.GetString(body.Data);
                            }
                            else
                            {
                                mail.BodyText = mime.BodyText;
                            }
                            isMeetType = true;

                        }
                        else
                        {
                            MIME_b_Text body = entity.Body as MIME_b_Text;
                            if (body != null)
                            {
                                // A part whose text equals the chosen body and that names a
                                // charset settles the case: its charset becomes BodyEncode and the
                                // walk ends.
                                if (body.Text == mail.BodyText && !(string.IsNullOrEmpty(body.Text)))
                                {
                                    if (entity.ContentType != null && entity.ContentType.Param_Charset != null)
                                    {
                                        isMeetType = true;
                                        if (!string.IsNullOrEmpty(entity.ContentType.Param_Charset))
                                        {
                                            mail.BodyEncode = PublicMethod.CheckMailEncode(entity.ContentType.Param_Charset);
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    // Only when no part settled the case, and the message has HTML but no plain
                    // text, is the raw big5 fallback tried.
                    if (!isMeetType)
                    {
                        if (!string.IsNullOrEmpty(mime.BodyHtmlText) && string.IsNullOrEmpty(mime.BodyText))  //针对邮箱通知带有邮件头的邮件
                        {
                            encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5");
                            storeStream.Position = 0;
                            Mail_Message msgBodyTemp = Mail_Message.ParseFromByte(src, encode);

                            string code = encode.GetString(src);
                            // LastIndexOf is case-sensitive and needs the marker past position 0,
                            // and the body starts at the newline after it. If no newline follows,
                            // IndexOf gives -1, Substring throws, and the caller switches to
                            // DecodingMimeAgain.
                            int iDIndex = code.LastIndexOf("=?Big5?");
                            if (iDIndex > 0)
                            {
                                iDIndex = code.IndexOf("\n", iDIndex);
                                mail.BodyText = code.Substring(iDIndex);
                                mail.BodyEncode = encode.BodyName;
                            }
                            else
                            {
                                mail.BodyText = mime.BodyText; 
                            }
                            mail.Mime = msgBodyTemp;
                            // The big5 parse replaces Mime, gets AcceptLanguage set to BGIT, and
                            // supplies the subject.
                            mail.Mime.AcceptLanguage = "BGIT";
                            mail.Sub = msgBodyTemp.Subject;
                        }
                    }
                }
                else
                {
                    // With a top-level transfer encoding, the parser's HTML is taken as is.
                    mail.BodyText = mime.BodyHtmlText;
                }

            }
            else
            {
                if (mime.ContentTransferEncoding == null)
                {
                    // Case no HTML and no top-level transfer encoding: a text/plain or text/html
                    // part that names a transfer encoding or charset means the parser's plain text
                    // can be used.
                    bool isMeetType = false;
                    foreach (MIME_Entity entity in mime.AllEntities)
                    {
                        if (entity.ContentType != null && (entity.ContentType.TypeWithSubtype == "text/plain" || entity.ContentType.TypeWithSubtype == "text/html"))

                            if (entity.Body is MIME_b_Text)
                            {
                                if (entity.ContentTransferEncoding != null || entity.ContentType.Param_Charset != null)
                                {
                                    isMeetType = true;
                                    break;
                                }
                            }
                    }

                    if (isMeetType)
                    {
                        mail.BodyText = mime.BodyText;
                    }
                    else
                    {
                        storeStream.Position = 0;
                        byte[] btArr = storeStream.ToArray();

                        encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5");

                        storeStream.Position = 0;
                        // The big5 parse is used only if it finds any text; otherwise BodyText is
                        // left as it was.
                        Mail_Message msgBodyTemp = Mail_Message.ParseFromByte(src, encode);
                        if (msgBodyTemp.BodyHtmlText != null || msgBodyTemp.BodyText != null)
                        {
                            string strTemp = encode.GetString(btArr);

                            int iDIndex = strTemp.LastIndexOf("=?Big5?");
                            mime.Subject = msgBodyTemp.Subject;
                            if (iDIndex > 0)
                            {
                                // An empty AcceptLanguage takes the raw big5 text after the marker
                                // line; otherwise the parser's HTML, or its plain text, is kept.
                                if (string.IsNullOrEmpty(mime.AcceptLanguage))
                                {
                                    iDIndex = strTemp.IndexOf("\n", iDIndex);
                                    mail.BodyText = strTemp.Substring(iDIndex);
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(mime.BodyHtmlText))
                                    {
                                        mail.BodyText = mime.BodyHtmlText;
                                    }
                                    else mail.BodyText = mime.BodyText;
                                }
                            }
                            else
                            {
                                mail.BodyText = mime.BodyText;
                            }
                        }
                    }
                }
                else
                {
                    //郵件體有附件的郵件[解碼附件原始base64流]
                    byte[] btArrMessBody = null;
                    MIME_Entity mimeEntity = null;
                    string code = string.Empty;
                    // Case top-level transfer encoding without plain text: only a message made of
                    // a single message/partial entity is handled. Its inner data is parsed with
                    // the entity's charset, or with BodyEncode when none is given, and IsHtml
                    // records which text was taken. Other shapes leave BodyText unchanged.
                    if (mime.BodyText == null)
                    {
                        //對額外嵌入的郵件進行轉碼
                        if (mime.AllEntities.Length == 1)
                        {
                            mimeEntity = mime.AllEntities[0];

                            encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding(mail.BodyEncode);
                            if ("message/partial".Equals(mimeEntity.ContentType.TypeWithSubtype,StringComparison.OrdinalIgnoreCase))
                            {
                                MIME_b_Message mimeBodyMess = mimeEntity.Body as MIME_b_Message;
                                code = mimeEntity.ContentType.Param_Charset;
                                if (code != null && code.Length > 0)
                                {
                                    encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding(code);
                                    code = encode.BodyName;
                                    btArrMessBody = mimeBodyMess.Data;
                                }
                                else
                                {
                                    btArrMessBody = mimeBodyMess.Data;
                                }
                                mime = Mail_Message.ParseFromByte(btArrMessBody, encode);
                                if (mime.BodyHtmlText != null)
                                {
                                    mail.BodyText = mime.BodyHtmlText;
                                    mail.IsHtml = true;

                                }
                                else
                                {
                                    mail.BodyText = mime.BodyText;
                                    mail.IsHtml = false;
                                }
                            }
                        }

                    }
                    else
                    {
                        mail.BodyText = mime.BodyText;
                    }
                }
            }

        }
        /// <summary>
        /// 取得big5編碼的HTML正文
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="mime"></param>
        private static void ChinatrustMail(MailHeaderAndBody mail, Mail_Message mime)
        {
            // Takes the first text/html part whose body is text and decodes its raw data as big5
            // for the body, the charset name and the subject. With no such part, only Mime is set.
            string decodex = null;
            mail.Mime = mime;
            foreach (MIME_Entity entity in mime.AllEntities)
            {
                if (entity.Body is MIME_b_Text)
                {
                    MIME_b_Text body = entity.Body as MIME_b_Text;
                    if (entity.ContentType != null && entity.ContentType.TypeWithSubtype == "text/html")
                    {
                        decodex = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5").GetString(body.Data);
                        mail.BodyEncode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5").BodyName;
                        mail.BodyText = decodex;
                        mail.Sub = mime.Subject;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// TiptopMail
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="storeStream"></param>
        /// <param name="src"></param>
        /// <param name="mime"></param>
        private static void TiptopMail(MailHeaderAndBody mail, MemoryStream storeStream, byte[] src, Mail_Message mime)
        {
            // The big5 parse of the raw bytes supplies the subject on every path. When neither the
            // message nor any text part declares a transfer encoding, the body is the raw big5
            // text after the last '=?Big5?' marker line and BodyEncode becomes big5; otherwise the
            // parser's plain text is used.
            Encoding encode = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5");

            storeStream.Position = 0;
            Mail_Message msgBodyTemp = Mail_Message.ParseFromByte(src, encode);
            if (mime.ContentTransferEncoding == null)
            {
                bool isMeetType = false;
                foreach (MIME_Entity entity in mime.AllEntities)
                {
                    if (entity.Body is MIME_b_Text)
                    {
                        if (entity.ContentTransferEncoding != null)
                        {
                            isMeetType = true;
                            break;
                        }
                    }
                }
                if (isMeetType)
                {
                    mail.BodyText = mime.BodyText;
                }
                else
                {
                    storeStream.Position = 0;
                    byte[] btArr = storeStream.ToArray();

                    string strTemp = GarraRex.Core.LumiSupply.DecodingSupply.GetEncoding("big5").GetString(btArr);
                    int iDIndex = strTemp.LastIndexOf("=?Big5?");
                    mail.BodyEncode = "big5";
                    if (iDIndex > 0)
                    {
                        // If no newline follows the marker, IndexOf gives -1 and Substring throws;
                        // CmdReceiveBody catches that in its outer handler.
                        iDIndex = strTemp.IndexOf("\n", iDIndex);
                        mail.BodyText = strTemp.Substring(iDIndex);
                    }
                    else
                    {
                        mail.BodyText = mime.BodyText;
                    }
                }
            }
            else mail.BodyText = mime.BodyText;
            mime.Subject = msgBodyTemp.Subject;
            mail.Mime = mime;
            mail.Sub = mime.Subject;
        }


        #endregion body

        #endregion mail method

        #region quota method
        /// <summary>
        /// 获取当前用户的容量使用状况
        /// </summary>
        /// <returns>配额情况</returns>
        public IMAP_r[] CmdGetUserQuota(string path)
        {
            try
            {
                // Returns the server's responses to the quota-root query for path, or null after a
                // failure that has been logged and shown.
                return this.IMAP_Client.GetFolderQuotaRoots(path);
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("when get quota happen exception:" +
                    ex.Message + ex.StackTrace);
                PublicMethod.NetWorkMessage();
                return null;
            }
            finally
            {
            }

        }

        #endregion quota method

        #region getfolder method

        /// <summary>
        /// 获取所有文件夹
        /// </summary>
        public IMAP_r_u_List[] CmdGetFolder()
        {
            try
            {
                // No filter is passed. Null is returned after a logged failure, so callers have to
                // check for it.
                return this.IMAP_Client.GetFolders(null);
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug(ex.Message + ",in GetFolder().");
                PublicMethod.NetWorkMessage();
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// 获取当前邮件文件夹的下一个邮件的id,以判断是否有邮件新邮件
        /// </summary>
        /// <returns></returns>
        public long CmdGetCurrentFolderNextMailId()
        {
            // UIDNEXT of the selected folder is the UID the next arriving message will get, so a
            // value above the one seen before signals new mail. A folder has to be selected first;
            // otherwise SelectedFolder is null and this throws.
            return this.IMAP_Client.SelectedFolder.UidNext;
        }

        /// <summary>
        /// 获取当前邮件文件夹的所有邮件总数
        /// </summary>
        /// <returns></returns>
        public int CmdGetCurrentFolderMailTotalCount()
        {
            // The count comes from the last SELECT response, so messages that arrived since then
            // may be missing. A folder has to be selected first.
            return this.IMAP_Client.SelectedFolder.MessagesCount;
        }
        /// <summary>
        /// 获取当前文件夹下面的未读邮件数
        /// </summary>
        /// <returns></returns>
        public int CmdGetCurrentFolderUnSeenMailCount()
        {
            try
            {
                // Both keys must match, so drafts are not counted as unread. A failure returns 0,
                // which looks the same as no unread mail.
                IMAP_Search_Key_Group searchGroup = new IMAP_Search_Key_Group();
                searchGroup.Keys.Add(new IMAP_Search_Key_Undraft());
                searchGroup.Keys.Add(new IMAP_Search_Key_Unseen());
                return this.IMAP_Client.Search(true, System.Text.Encoding.UTF8, searchGroup).Length;
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(GetType() + ex.Message + ex.StackTrace);
                return 0;
            }
        }
        #endregion getfolder method

        #region folder method
        /// <summary>
        ///  create a folder according to folderFullPath
        /// </summary>
        /// <param name="folderFullPath"></param>
        public bool CmdCreateFolder(string folderFullPath)
        {
            try
            {
                // False means the server refused or the connection failed; either way the user has
                // already been shown the network message.
                this.IMAP_Client.CreateFolder(folderFullPath);

            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug(ex.Message + ex.StackTrace);
                PublicMethod.NetWorkMessage();
                return false;
            }
            finally
            {
            }
            return true;
        }
        /// <summary>
        /// delete a folder accroding to folderFullPath
        /// </summary>
        /// <param name="folderFullPath"></param>
        public void CmdDeleteFolder(string folderFullPath)
        {
            try
            {
                // Failures are logged and shown but not reported to the caller, who cannot tell
                // whether the folder is gone.
                this.IMAP_Client.DeleteFolder(folderFullPath);

            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug(ex.Message + ex.StackTrace);
                PublicMethod.NetWorkMessage();
            }
            finally
            {
            }
        }
        /// <summary>
        /// rename the folder
        /// </summary>
        /// <param name="oldFolderFullPath"></param>
        /// <param name="newFolderFullPath"></param>
        public void CmdRenameFolder(string oldFolderFullPath, string newFolderFullPath)
        {
            try
            {
                // The renamed folder is selected afterwards through the client, so the head cache
                // of the earlier folder is not cleared. If the rename succeeds but the select
                // fails, the folder stays renamed.
                this.IMAP_Client.RenameFolder(oldFolderFullPath, newFolderFullPath);
                this.IMAP_Client.SelectFolder(newFolderFullPath);

            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug(ex.Message + ",in RenameFolder().");
                PublicMethod.NetWorkMessage();
            }
            finally
            {
            }
        }
        #endregion folder method

        #region mailoperate method
        /// <summary>
        /// set mail's seen flag: IsUnseen removes the seen flag, otherwise adds it.
        /// </summary>
        /// <param name="sMID"></param>
        /// <param name="IsUnseen"></param>
        public bool CmdSetMailSeenStatus(string sMID, bool IsUnseen)
        {
            // IsUnseen true removes \Seen and false adds it. Server errors are thrown, not caught,
            // so true only means that no exception occurred.
            if (string.IsNullOrEmpty(sMID)) throw new ArgumentException("'sMID' can't be NULL/empty");

            IMAP_t_SeqSet seqSet = IMAP_t_SeqSet.Parse(sMID);

            if (IsUnseen)
            {
                IMAP_Client.StoreMessageFlags(true, seqSet, IMAP_Flags_SetType.Remove, IMAP_t_MsgFlags.Parse(IMAP_t_MsgFlags.Seen));
            }
            else
            {
                IMAP_Client.StoreMessageFlags(true, seqSet, IMAP_Flags_SetType.Add, IMAP_t_MsgFlags.Parse(IMAP_t_MsgFlags.Seen));
            }
            return true;
        }

        public bool CmdSetDraftMailSeenStatus(string sMID, bool IsUnseen)
        {
            // This works with a keyword named Unseen, not the \Seen system flag: IsUnseen adds
            // that keyword and false removes it.
            if (string.IsNullOrEmpty(sMID)) throw new ArgumentException("'sMID' can't be NULL/empty");
            IMAP_SequenceSet seqSet = new IMAP_SequenceSet();
            seqSet.Parse(sMID);
            if (IsUnseen)
            {
                IMAP_Client.StoreMessageFlags(true, seqSet, IMAP_Flags_SetType.Add, new string[] { "Unseen" });
            }
            else
            {
                IMAP_Client.StoreMessageFlags(true, seqSet, IMAP_Flags_SetType.Remove, new string[] { "Unseen" });
            }
            return true;
        }

        /// <summary>
        /// 设置邮件为重要
        /// </summary>
        /// <param name="id"></param>
        public void CmdSetMailFlagged(string id)
        {
            try
            {
                // An empty id sends nothing, and failures are logged and shown rather than thrown.
                IMAP_SequenceSet seqSet = new IMAP_SequenceSet();
                if (!string.IsNullOrEmpty(id))
                {
                    seqSet.Parse(id);
                    IMAP_Client.StoreMessageFlags(true, seqSet, IMAP_Flags_SetType.Add, IMAP_MessageFlags.Flagged);
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug(ex.Message + ",in SetMailFlagged()."); 
                PublicMethod.NetWorkMessage();
            }
            finally
            {
            }
        }

        /// <summary>
        /// 设置邮件为已回复邮件
        /// </summary>
        /// <param name="id"></param>
        public void CmdSetMailAnswered(string id)
        {
            try
            {
                // An empty id sends nothing, and failures are logged and shown rather than thrown.
                IMAP_SequenceSet seqSet = new IMAP_SequenceSet();
                if (!string.IsNullOrEmpty(id))
                {
                    seqSet.Parse(id);
                    IMAP_Client.StoreMessageFlags(true, seqSet, IMAP_Flags_SetType.Add, IMAP_MessageFlags.Answered);
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug(ex.Message + ",in SetMailAnswered()."); 
                PublicMethod.NetWorkMessage();
            }
            finally
            {
            }
        }

        /// <summary>
        /// 为该序列的邮件添加标记
        /// </summary>
        /// <param name="sMID"></param>
        /// <param name="signs"></param>
        public void CmdSetMailFlags(string sMID, params String[] signs)
        {
            if (string.IsNullOrEmpty(sMID)) throw new ArgumentException("'sMID' is NULL/empty");

            // Each sign is added as a keyword to every message in the UID set. Errors reach the
            // caller; ProcessMailAtt catches them around its loop.
            IMAP_Client.StoreMessageFlags(true, IMAP_t_SeqSet.Parse(sMID), IMAP_Flags_SetType.Add, new IMAP_t_MsgFlags(signs));
        }
        /// <summary>
        /// 删除标记
        /// </summary>
        /// <param name="sMID"></param>
        /// <param name="signs"></param>
        public void CmdDeleteMailFlags(string sMID, params string[] signs)
        {
            if (string.IsNullOrEmpty(sMID)) throw new ArgumentException("'sMID' is NULL/empty");

            // Each sign is removed as a keyword from every message in the UID set, and errors
            // reach the caller.
            IMAP_Client.StoreMessageFlags(true, IMAP_t_SeqSet.Parse(sMID), IMAP_Flags_SetType.Remove, new IMAP_t_MsgFlags(signs));
        }
        /// <summary>
        /// 移动邮件到目的文件夹中
        /// </summary>
        /// <param name="sMIDSeqSet"></param>
        /// <param name="sFolderCanonicalName"></param>
        public void CmdMoveMailToFolder(string sMIDSeqSet, string sFolderCanonicalName)
        {
            if (string.IsNullOrEmpty(sMIDSeqSet)) throw new ArgumentException("'sMID' is NULL/empty");

            // The last argument asks the client to expunge the originals after the copy. The
            // expunge also removes other messages in the folder that already carry \Deleted.
            IMAP_Client.MoveMessages(true, IMAP_t_SeqSet.Parse(sMIDSeqSet), sFolderCanonicalName, true);
        }

        /// <summary>
        /// 刪除指定的郵件
        /// </summary>
        /// <param name="sMIDSeqSet">郵件Id列表</param>
        public void CmdDeleteMail(string sMIDSeqSet)
        {
            if (string.IsNullOrEmpty(sMIDSeqSet)) throw new ArgumentException("'sMIDSeqSet' is NULL/empty");

            // EXPUNGE removes every message in the selected folder that carries \Deleted, not only
            // those in sMIDSeqSet.
            IMAP_Client.StoreMessageFlags(true, IMAP_t_SeqSet.Parse(sMIDSeqSet), IMAP_Flags_SetType.Add, IMAP_t_MsgFlags.Parse(IMAP_t_MsgFlags.Deleted));
            IMAP_Client.Expunge();
        }

        /// <summary>
        /// 复制邮件到指定的文件夹
        /// </summary>
        /// <param name="sMID"></param>
        /// <param name="sFolderCanonicalName"></param>
        public void CmdCopyMail(string sMID, string sFolderCanonicalName)
        {
            if (string.IsNullOrEmpty(sMID)) throw new ArgumentException("'sMIDSeqSet' is NULL/empty");
            // The originals stay in the current folder, and the copies get new UIDs in the target
            // folder.
            IMAP_Client.CopyMessages(true, IMAP_t_SeqSet.Parse(sMID), sFolderCanonicalName);
        }
        #endregion mailoperate method

        #region 重新发送邮件/离线编辑
        /// <summary>
        /// 保存邮件到指定的文件夹
        /// </summary>
    
        public bool CmdStoreMail(string folder, MemoryStream stream, int count,MailSaveType saveType)
        {
            try
            {
                // Draft is appended with \Draft, Sended with \Seen and InBox with no flags. Any
                // other value appends nothing but still returns true. The internal date is the
                // local time now, and the stream stays open for the caller.
                switch (saveType)
                {
                    case MailSaveType.Draft:
                        IMAP_Client.StoreMessage(folder, IMAP_MessageFlags.Draft, DateTime.Now, stream, count);
                        break;
                    case MailSaveType.Sended:
                        IMAP_Client.StoreMessage(folder, IMAP_MessageFlags.Seen, DateTime.Now, stream, count);
                        break;
                    case MailSaveType.InBox:
                        IMAP_Client.StoreMessage(folder, 0, DateTime.Now, stream, count);
                        break;
                    default:
                        break;
                }
               
                return true;
            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug("in ImapCommand.CmdStoreMail()," + ex.Message);
                PublicMethod.NetWorkMessage();
                return false;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 保存編輯後的郵件到原郵箱中
        /// </summary>
        
        public bool CmdModifyMail(string folder, IMAP_t_MsgFlags flags, DateTime dt, MemoryStream stream, int count)
        {
            try
            {

                // The message is appended with the given flags and date, so this call adds a
                // message and does not replace the old one.
                IMAP_Client.StoreMessage(folder, flags, dt, stream, count);
                return true;

            }
            catch (Exception ex)
            {
                Log4Net.Log.Debug("郵件修改,刪除附件失敗。" + ex.Message);

            }
            finally
            {
                // The stream is disposed whether or not the append succeeds, so callers must not
                // use it after this call.
                if (stream != null)
                    stream.Dispose();
            }
            return false;
        }



        /// <summary>
        /// 处理对于非常规式解析无法解析的邮件
        /// </summary>
        /// <param name="storeStream"></param>
        /// <returns></returns>
        private static Mail_Message StandardMailMessage(MemoryStream storeStream)
        {
            // Re-serialises the parsed message, removes line breaks inside the folded subject
            // between 'Subject:' and the Message-ID line, and parses the result again from UTF-8
            // bytes. Returns null when no such subject is found or anything fails.
            string mailBodyStr = string.Empty;
            string strSubject = string.Empty; string strSubject1 = string.Empty;
            string strSubject2 = string.Empty;
            Mail_Message mimeRef = null;
            MemoryStream mStreamRef = null;
            Mail_Message msgRetRef = null;
            try
            {
                msgRetRef = Mail_Message.ParseFromStream(storeStream);
                if (msgRetRef!=null)
                {
                    mailBodyStr = msgRetRef.ToString();
                    // Only the first element of the helper's result is used, that is, the subject
                    // text between the two markers.
                    strSubject = PublicMethod.GetSubjectMessage("Subject:", "\r\nMessage-ID", mailBodyStr)[0];
                    if (!string.IsNullOrEmpty(strSubject))
                    {
                        strSubject1 = "Subject:" + strSubject;
                        strSubject2 = "Subject:" + strSubject.Replace("\r\n", "");
                        mailBodyStr = PublicMethod.GetReplaceContent(mailBodyStr, strSubject1, strSubject2);
                        mStreamRef = new MemoryStream(Encoding.UTF8.GetBytes(mailBodyStr));
                        mimeRef = Mail_Message.ParseFromStream(mStreamRef);
                    }

                }

            }
            catch(Exception ex)
            {
                Log4Net.Log.Error(ex.Message);
               
            }
            finally
            {
                // Only the rebuilt stream is disposed here; the caller's stream stays open.
                if (mStreamRef != null)
                {
                    mStreamRef.Dispose();
                }
            }
            return mimeRef;
        }


        #endregion
    }
}
