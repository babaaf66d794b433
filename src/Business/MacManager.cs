/*
 * Searches the configured mail folder with criteria built from configured values and today's date
 * range, saves each matching mail's .xlsx attachments to a temp folder, then loads serial numbers
 * and MAC addresses from the configured sheets into a SQL table. Process drives the run: it
 * connects and logs on, searches, writes each spreadsheet under a name from GenFilePath, marks the
 * mail, disconnects, and only then hands the saved names to GetFileAndReadMacInsertIntoDB. That
 * method gathers every sheet of one file through ReadInsertIntoDB into a shared DataTable and
 * calls InsertIntoDB only when no row broke the length rule, so a file is stored whole or not at
 * all. Progress and errors go to the GetAttFromMail error log and the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using SN.Utils;
using System.IO;
using LumiSoft.Net.MIME;
using GarraRex.Core.NetWork;
using GarraRex.Utils;
using GarraRex.Entity;
using System.Configuration;

namespace GarraRex.Business
{
    public class MacManager
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that; the constructor is private,
        /// so GetInstance is the only way to get one.
        /// </summary>
        static MacManager s_instance;

        /// <summary>
        /// Format strings for rejected rows: {0} sheet name, {1} 1-based row index, {2} serial
        /// number, then the offending value or values. msg1 is used when both MACs exceed 12
        /// characters, msg2 for MAC alone, msg3 for WirelessMAC alone.
        /// </summary>
        string msg1 = "Sheet({0})-Row({1})，序號({2})的MAC({3})與WirelessMAC({4})驗證錯誤，長度大於12";
        string msg2 = "Sheet({0})-Row({1})，序號({2})的MAC({3})驗證錯誤，長度大於12";
        string msg3 = "Sheet({0})-Row({1})，序號({2})的WirelessMAC({3})驗證錯誤，長度大於12";

        private MacManager() { }

        public static MacManager GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new MacManager();
            }

            return s_instance;
        }

        public void Process()
        {
            ImapCommand cmdSN = new ImapCommand();
            try
            {
                Console.WriteLine("登入郵件服務器");
                ErrorLog.GetInstance("GetAttFromMail").Write("登入郵件服務器", (int)ErrorLogModules.GetAttFromMail);

                cmdSN.CmdConnect(AppConfig.ServerIP, AppConfig.ServerPort);
                // A failed login is logged and ends the run.
                if (!cmdSN.CmdLogOn(AppConfig.UserName, AppConfig.PassWord))
                {
                    ErrorLog.GetInstance("GetAttFromMail").Write("登入SN郵箱失敗 : " + AppConfig.UserName, (int)ErrorLogModules.GetAttFromMail);
                    cmdSN.CmdDisconnect();
                    return;
                }

                // The search window runs from today's local date to the next day, both formatted
                // yyyy-MM-dd.
                DateTime dtNow = DateTime.Now.Date;
                string StartTime = dtNow.ToString("yyyy-MM-dd");
                string EndTime = dtNow.AddDays(1).ToString("yyyy-MM-dd");

                /*郵箱查詢條件*/
                string[] args = { AppConfig.MailFrom, null, AppConfig.MailSubject, null, StartTime, EndTime, "0", "0", "1" };
                // This joined text drops null and empty entries and is only logged; the search
                // gets the full array, nulls included, position by position.
                string mailserchstr = String.Join(",", args.Where(o => !string.IsNullOrEmpty(o)).ToArray());
                int[] getMailIdArr = cmdSN.CmdMailSearch(AppConfig.Folder, args);//取UID
                string getMailIdStr = String.Join(",", getMailIdArr.Select(o => o.ToString()).ToArray());

                Console.WriteLine("取得郵件Uid : " + getMailIdStr);
                ErrorLog.GetInstance("GetAttFromMail").Write("查詢條件 : " + mailserchstr + "\r\n取得郵件Uid : " + getMailIdStr, (int)ErrorLogModules.GetAttFromMail);

                List<string> filelist = new List<string>();

                // With no matching mail the list stays empty, and the import step at the end has
                // nothing to read.
                if (getMailIdArr.Length > 0)
                {
                    MailHeaderAndBody mailheaderandbody = null;
                    string filePath = null;

                    // Makes sure the temp folder exists before any write; a failure there is only
                    // logged, so the first WriteAllBytes would then throw into the catch below.
                    MacManager.GetInstance().CheckFolder();

                    foreach (int item in getMailIdArr)
                    {
                        mailheaderandbody = cmdSN.GetMailBodySingel(item.ToString());
                        MIME_Entity[] entitys = mailheaderandbody.Mime.GetAttachments(true, true);
                        // Counter per mail, advanced only for saved spreadsheets, so two
                        // attachments of one mail with the same file name get different saved
                        // names.
                        int i = 1;
                        foreach (MIME_Entity ime in entitys)
                        {
                            // Only parts whose content type is the .xlsx spreadsheet type,
                            // compared case-insensitively, are kept.
                            if (!string.Equals(ime.ContentType.TypeWithSubtype, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", StringComparison.InvariantCultureIgnoreCase)) continue;
                            filePath = GenFilePath(item, i, ime.ContentDisposition.Param_FileName);
                            ErrorLog.GetInstance("GetAttFromMail").Write("附件寫入磁碟 : " + AppConfig.TempAttachmentsFolder + filePath, (int)ErrorLogModules.GetAttFromMail);
                            // The folder setting and the generated name are joined by plain
                            // concatenation, so the setting must end with a path separator; only
                            // the relative name goes into filelist.
                            File.WriteAllBytes(AppConfig.TempAttachmentsFolder + filePath, ((MIME_b_SinglepartBase)ime.Body).Data);
                            filelist.Add(filePath);
                            i++;
                        }
                        cmdSN.CmdSetMailSeenStatus(item.ToString(), false);//設置為已讀，還沒檢查
                    }
                }
                // The mail connection is closed before the database work, so it is not held open
                // while files are parsed and inserted.
                ErrorLog.GetInstance("GetAttFromMail").Write("與郵件服務器斷線", (int)ErrorLogModules.GetAttFromMail);
                cmdSN.CmdDisconnect();

                GetInstance().GetFileAndReadMacInsertIntoDB(filelist);
                Console.WriteLine("執行完成");
            }
            catch (Exception err)
            {
                // Any exception ends the whole run; spreadsheets already written stay in the temp
                // folder and nothing reaches the database, since the import comes last.
                ErrorLog.GetInstance("GetAttFromMail").Write(err.Message + "\r\n" + err.StackTrace, (int)ErrorLogModules.GetAttFromMail);
                if (cmdSN.IMAP_Client.IsConnected) cmdSN.CmdDisconnect();
            }
        }

        /// <summary>
        /// Strips any directory part from the attachment name, then builds uid_base_counter plus
        /// the extension. Example: uid 57, counter 2, "report.xlsx" gives "57_report_2" followed by
        /// the extension as GetExtName returns it; "report" with no extension gives "57_report_2".
        /// The base is cut at the last dot, so "a.b.xlsx" keeps "a.b".
        /// </summary>
        public static string GenFilePath(int uid, int i, string fileName)
        {
            fileName = Path.GetFileName(fileName);
            string ex = Core.Common.PublicMethod.GetExtName(fileName);
            if (string.IsNullOrEmpty(ex))
            {
                return uid + "_" + fileName + "_" + i;
            }
            else
            {
                int index = fileName.LastIndexOf(".");
                if (index > -1)
                {
                    fileName = fileName.Substring(0, index);
                }
                return uid + "_" + fileName + "_" + i + ex;
            }
        }

        /// <summary>
        /// Errors are logged and printed but not rethrown, so callers go on whether or not the
        /// folder now exists.
        /// </summary>
        public void CheckFolder()
        {
            try
            {
                if (!Directory.Exists(AppConfig.TempAttachmentsFolder)) Directory.CreateDirectory(AppConfig.TempAttachmentsFolder);
            }
            catch (Exception err)
            {
                ErrorLog.GetInstance("GetAttFromMail").Write(" : " + err, (int)ErrorLogModules.GetAttFromMail);
                Console.WriteLine("建立目錄失敗 : " + err.Message);
            }
        }

        /// <summary>
        /// Works file by file: alldt and errMsgList are cleared, every configured sheet found in
        /// the file is read into alldt, and the file is inserted only if errMsgList is still empty.
        /// Failures are caught per file, so the remaining files are still processed.
        /// </summary>
        public void GetFileAndReadMacInsertIntoDB(List<string> list)
        {
            // Declared outside the loops so the catch blocks can name the file and sheet that were
            // being read.
            string filepath = null;
            string sheetname = null;
            string CreateBy = AppConfig.CreateBy;
            int TVsize = 0;
            DataTable dt = null;
            // Column names match the bulk-copy mappings in InsertIntoDB, which copies by these
            // names.
            DataTable alldt = new DataTable();
            alldt.Columns.Add("SerialNumber", typeof(string));
            alldt.Columns.Add("MAC", typeof(string));
            alldt.Columns.Add("WirelessMAC", typeof(string));
            alldt.Columns.Add("TVSize", typeof(int));
            alldt.Columns.Add("CreateDt", typeof(DateTime));
            alldt.Columns.Add("CreateBy", typeof(string));
            alldt.Columns.Add("Vaild", typeof(int));
            alldt.Columns.Add("ReasonCode", typeof(int));
            alldt.Columns.Add("ActivityNo", typeof(int));

            List<string> errMsgList = new List<string>();

            Dictionary<string, string> TVSizeKeys = AppConfig.TVSizeKeys;

            try
            {
                foreach (string item in list)
                {
                    alldt.Clear();
                    errMsgList.Clear();

                    filepath = item;
                    ErrorLog.GetInstance("GetAttFromMail").Write("讀取檔案 " + item, (int)ErrorLogModules.GetAttFromMail);

                    try
                    {
                        // Only sheets whose names appear in the configured SheetNames come back; a
                        // null or empty result skips the file with a log line.
                        List<string> sheetnamelist = Excel2007Utils.GetVaildSheetName(AppConfig.TempAttachmentsFolder + item, AppConfig.SheetNames);
                        if (sheetnamelist != null && sheetnamelist.Count() > 0)
                        {
                            foreach (string s in sheetnamelist)
                            {
                                sheetname = s;
                                try
                                {
                                    // A sheet with no size mapping fails the whole file: the
                                    // error is logged and passed on to the file's catch below.
                                    TVsize = Convert.ToInt32(TVSizeKeys[s]);
                                }
                                catch (Exception ex1)
                                {
                                    Console.WriteLine(string.Format("轉換頁簽名稱為電視尺寸失敗 : {0}", ex1.Message));
                                    ErrorLog.GetInstance("GetAttFromMail").Write("轉換頁簽名稱為電視尺寸失敗 : " + ex1.Message + "\r\n" + ex1.StackTrace, (int)ErrorLogModules.GetAttFromMail);
                                    throw;
                                }

                                Console.WriteLine(string.Format("由檔案{0}讀取{1}數據", item, s));
                                dt = Excel2007Utils.TranslateToTable(AppConfig.TempAttachmentsFolder + item, s);
                                // Rows from all sheets collect in alldt and errors in errMsgList,
                                // so a bad row in a later sheet also rejects rows already gathered
                                // from earlier sheets.
                                ReadInsertIntoDB(dt, alldt, TVsize, CreateBy, errMsgList, s);
                            }
                            // Any collected error is logged and then a throw hands the file to the
                            // catch below, so none of its rows are inserted.
                            if (errMsgList.Count() > 0)
                            {
                                foreach (string s in errMsgList)
                                {
                                    ErrorLog.GetInstance("GetAttFromMail").Write(s, (int)ErrorLogModules.GetAttFromMail);
                                }
                                throw new Exception("數值驗證錯誤，存在無效的數值");
                            }
                            else
                            {
                                InsertIntoDB(item, alldt);
                            }
                        }
                        else
                        {
                            ErrorLog.GetInstance("GetAttFromMail").Write("檔案無有效的頁簽名稱", (int)ErrorLogModules.GetAttFromMail);
                        }
                    }
                    catch (Exception err)
                    {
                        string errmsg = string.Format("由檔案{0}讀取{1}數據失敗 : {2}", filepath, sheetname, err.Message);
                        Console.WriteLine(errmsg);
                        ErrorLog.GetInstance("GetAttFromMail").Write(errmsg + "\r\n" + err.StackTrace, (int)ErrorLogModules.GetAttFromMail);
                    }
                }
            }
            catch (Exception err)
            {
                // Reached only by failures outside the per-file block, such as a null list; it
                // ends the loop over any remaining files.
                Console.WriteLine(string.Format("由檔案{0}讀取數據失敗 : {1}", filepath, err.Message));
                ErrorLog.GetInstance("GetAttFromMail").Write("由檔案" + filepath + "讀取數據失敗 : " + err.Message + "\r\n" + err.StackTrace, (int)ErrorLogModules.GetAttFromMail);
            }
        }

        /// <summary>
        /// Reads serial number, MAC and WirelessMAC from column indexes 1, 2 and 3 of each row
        /// (index 0 is not read), trims and lowercases the MACs, and appends a row to allDt when
        /// neither MAC exceeds 12 characters; otherwise a message goes to errMsgList. Rows with any
        /// of the three values empty are skipped without a message, as is a null or empty table.
        /// </summary>
        void ReadInsertIntoDB(DataTable subDt, DataTable allDt, int TVSize, string CreateBy, List<string> errMsgList, string SheetNames)
        {
            try
            {
                if (subDt == null || subDt.Rows.Count == 0)
                {
                    return;
                }
                DataRow[] drs = subDt.Select();

                List<string> XSNo = new List<string>();
                // One timestamp and the configured Vaild and ReasonCode are written to every row
                // of the sheet; ActivityNo is always 1.
                DateTime now = DateTime.Now;
                int Vaild = AppConfig.Vaild;
                int ReasonCode = AppConfig.ReasonCode;
                int ActivityNo = 1;

                for (int i = 0; i < drs.Length; i++)
                {
                    string SerialNumber = drs[i][1].ToString();
                    string MAC = TrimAndToLower(drs[i][2].ToString());
                    string WirelessMAC = TrimAndToLower(drs[i][3].ToString());

                    if (!string.IsNullOrEmpty(SerialNumber) && !string.IsNullOrEmpty(MAC) && !string.IsNullOrEmpty(WirelessMAC))
                    {
                        // Length is checked after trimming and lowercasing: "aabbccddeeff" (12)
                        // passes, while "aa:bb:cc:dd:ee:ff" (17) is rejected, so values must have
                        // no separators.
                        if (MAC.Length > 12 && WirelessMAC.Length > 12)
                        {
                            errMsgList.Add(string.Format(msg1, SheetNames, i + 1, SerialNumber, MAC, WirelessMAC));
                        }
                        else if (MAC.Length > 12)
                        {
                            errMsgList.Add(string.Format(msg2, SheetNames, i + 1, SerialNumber, MAC));
                        }
                        else if (WirelessMAC.Length > 12)
                        {
                            errMsgList.Add(string.Format(msg3, SheetNames, i + 1, SerialNumber, WirelessMAC));
                        }
                        else
                        {
                            DataRow dr = allDt.NewRow();
                            dr["SerialNumber"] = SerialNumber;
                            dr["MAC"] = MAC;
                            dr["WirelessMAC"] = WirelessMAC;
                            dr["TVSize"] = TVSize;
                            dr["CreateDt"] = now;
                            dr["CreateBy"] = CreateBy;
                            dr["Vaild"] = Vaild;
                            dr["ReasonCode"] = ReasonCode;
                            dr["ActivityNo"] = ActivityNo;
                            allDt.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLog.GetInstance("GetAttFromMail").Write("整理數據失敗 : " + err.Message + "\r\n" + err.StackTrace, (int)ErrorLogModules.GetAttFromMail);
                Console.WriteLine("整理數據失敗 : " + err.Message);
                // Counts as an invalid value, so no row of this file is inserted.
                errMsgList.Add(string.Format("Sheet({0})整理數據失敗 : {1}", SheetNames, err.Message));
            }
        }

        /// <summary>
        /// Null and empty input is returned unchanged; otherwise " AABBCCDDEEFF " becomes
        /// "aabbccddeeff". An exception is logged and the input comes back as given.
        /// </summary>
        string TrimAndToLower(string str)
        {
            try
            {
                if (string.IsNullOrEmpty(str))
                    return str;
                return str.Trim().ToLower();
            }
            catch (Exception e)
            {
                ErrorLog.GetInstance("GetAttFromMail").Write("MAC 轉小寫 發生例外:" + e.Message + "\r\n" + e.StackTrace, (int)ErrorLogModules.GetAttFromMail);
            }
            return str;
        }

        /// <summary>
        /// Bulk-copies every row of dt into the configured table inside one transaction and commits
        /// only after WriteToServer finishes. A copy failure rolls back, is logged and is not
        /// rethrown, so the caller moves on with none of this file's rows stored; a failure to open
        /// the connection is not caught here and reaches the caller's per-file catch.
        /// </summary>
        void InsertIntoDB(string filepath, DataTable dt)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                connection.Open();

                using (SqlTransaction tran = connection.BeginTransaction())
                {
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.KeepIdentity, tran))
                    {
                        try
                        {
                            // Rows go to the server in batches of 1000 under a 60-second timeout;
                            // every 10000 copied rows raise OnSqlRowsCopied.
                            bulkCopy.BatchSize = 1000;
                            bulkCopy.BulkCopyTimeout = 60;
                            bulkCopy.NotifyAfter = 10000;
                            bulkCopy.SqlRowsCopied += new SqlRowsCopiedEventHandler(OnSqlRowsCopied);
                            bulkCopy.DestinationTableName = AppConfig.TableName;
                            bulkCopy.ColumnMappings.Add("SerialNumber", "SerialNumber");
                            bulkCopy.ColumnMappings.Add("MAC", "MAC");
                            bulkCopy.ColumnMappings.Add("WirelessMAC", "WirelessMAC");
                            bulkCopy.ColumnMappings.Add("TVSize", "TVSize");
                            bulkCopy.ColumnMappings.Add("CreateDt", "CreateDt");
                            bulkCopy.ColumnMappings.Add("CreateBy", "CreateBy");
                            bulkCopy.ColumnMappings.Add("Vaild", "Vaild");
                            bulkCopy.ColumnMappings.Add("ReasonCode", "ReasonCode");
                            bulkCopy.ColumnMappings.Add("ActivityNo", "ActivityNo");
                            bulkCopy.WriteToServer(dt);

                            // The transaction binds every batch, so until this Commit the Rollback
                            // below undoes all of them.
                            tran.Commit();
                            ErrorLog.GetInstance("GetAttFromMail").Write(filepath + "\r\n插入數據 : " + dt.Rows.Count + " 筆", (int)ErrorLogModules.GetAttFromMail);
                            Console.WriteLine("插入數據 : " + dt.Rows.Count + " 筆");
                        }
                        catch (Exception err)
                        {
                            tran.Rollback();
                            ErrorLog.GetInstance("GetAttFromMail").Write("DB插入數據失敗 : " + err.Message + "\r\n" + err.StackTrace, (int)ErrorLogModules.GetAttFromMail);
                            Console.WriteLine("DB插入數據失敗 : " + err.Message);
                        }
                    }
                }
                connection.Dispose();
            }
        }

        /// <summary>
        /// Progress marker only: prints a separator line each time the NotifyAfter row count is
        /// reached.
        /// </summary>
        private void OnSqlRowsCopied(object sender, SqlRowsCopiedEventArgs e)
        {
            Console.WriteLine("---");
        }
    }
}
