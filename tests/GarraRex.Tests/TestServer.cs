using System;
using System.IO;
using System.Linq;
using GarraRex.Business.MailReceive;
using GarraRex.Core.Common;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarraRex.Tests
{
    /// <summary>The local mail server the README's test command starts, and mails put on it for the tests.</summary>
    static class TestServer
    {
        public const string Host = "127.0.0.1", User = "macuser", Pass = "macpass";
        public const int Port = 10993;

        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "GarraRex.slnx"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>A logged-in account made the current one, as the client does.</summary>
        public static BllMailReceive Login()
        {
            var bll = new BllMailReceive { ServerIP = Host, ServerPort = Port, UserName = User, PassWord = Pass };
            Assert.True(bll.Connect());
            Assert.True(bll.Login());
            StaticVariable.s_bllmrCurr = bll;
            return bll;
        }

        /// <summary>A new empty folder for one test.</summary>
        public static string NewFolder()
        {
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Imap(c => c.GetFolder(c.PersonalNamespaces[0]).Create(name, true));
            return name;
        }

        /// <summary>Appends a raw mail (CRLF added) to the folder and returns its UID.</summary>
        public static string Append(string folder, string raw, params string[] keywords)
        {
            string uid = null;
            Imap(c =>
            {
                var f = c.GetFolder(folder);
                var msg = MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(raw.Replace("\r\n", "\n").Replace("\n", "\r\n"))));
                var req = new AppendRequest(msg, MessageFlags.None, keywords);
                uid = f.Append(req).Value.Id.ToString();
            });
            return uid;
        }

        public static void Imap(Action<ImapClient> act)
        {
            using (var c = new ImapClient())
            {
                c.ServerCertificateValidationCallback = (s, cert, ch, e) => true;
                c.Connect(Host, Port, true);
                c.Authenticate(User, Pass);
                act(c);
                c.Disconnect(true);
            }
        }
    }
}
