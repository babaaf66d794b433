// Replacement for LumiSoft.Net's MIME classes (LumiSoft.Net is not served by NuGet), written from this project's
// callers only; MimeKit parses and writes. Each MIME_Entity wraps a MimeKit MimeEntity whose HeaderList holds all of
// its headers, so changes made through these classes are what ToStream writes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace LumiSoft.Net.MIME
{
    public enum MIME_EncodedWordEncoding { Q, B, NONE }

    public static class MIME_MediaTypes
    {
        public static class Text { public const string plain = "text/plain", html = "text/html"; }
        public static class Multipart { public const string mixed = "multipart/mixed", alternative = "multipart/alternative"; }
    }

    public class MIME_Encoding_EncodedWord
    {
        internal readonly MIME_EncodedWordEncoding type;
        readonly Encoding charset;

        public MIME_Encoding_EncodedWord(MIME_EncodedWordEncoding type, Encoding charset) { this.type = type; this.charset = charset; }

        public string Encode(string text)
        {
            if (text == null || type == MIME_EncodedWordEncoding.NONE || text.All(c => c >= ' ' && c < 127)) return text;
            byte[] b = charset.GetBytes(text);
            if (type == MIME_EncodedWordEncoding.B) return "=?" + charset.WebName + "?B?" + Convert.ToBase64String(b) + "?=";
            var sb = new StringBuilder("=?" + charset.WebName + "?Q?");
            foreach (byte x in b) sb.Append(x == ' ' ? "_" : char.IsLetterOrDigit((char)x) && x < 127 ? ((char)x).ToString() : "=" + x.ToString("X2"));
            return sb.Append("?=").ToString();
        }

        public string Decode(string text) => text == null ? null : Rfc2047.DecodeText(Encoding.UTF8.GetBytes(text));
    }

    public class MIME_h
    {
        internal Header H;
        internal Encoding Enc = Encoding.UTF8;
        internal MIME_h(Header h) { H = h; }
        public string Name => H.Field;
        public virtual string ValueToString() => MIME_Entity.Str(H.RawValue, Enc).Trim();
    }

    public class MIME_h_Unstructured : MIME_h
    {
        public MIME_h_Unstructured(string name, string value) : base(new Header(Encoding.UTF8, name, value ?? "")) { }
    }

    public class MIME_h_Collection : IEnumerable<MIME_h>
    {
        readonly MIME_Entity owner;
        internal MIME_h_Collection(MIME_Entity owner) { this.owner = owner; }
        public IEnumerator<MIME_h> GetEnumerator() => owner.E.Headers.Select(h => new MIME_h(h) { Enc = owner.Enc }).ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public MIME_h[] ToArray() => this.ToList().ToArray();
        public bool Contains(string name) => owner.E.Headers.Contains(name);
        public void Add(MIME_h header) => owner.E.Headers.Add(header.H);
    }

    public class MIME_h_ContentType
    {
        internal ContentType C;
        internal MIME_h_ContentType(ContentType c) { C = c; }
        public MIME_h_ContentType(string mediaType) { C = ContentType.Parse(mediaType); }
        public string Type => C.MediaType.ToLowerInvariant();
        public string SubType => C.MediaSubtype.ToLowerInvariant();
        public string TypeWithSubtype => Type + "/" + SubType;
        public string Param_Charset { get => C.Charset; set => C.Charset = value; }
        public string Param_Name { get => C.Name; set => C.Name = value; }
        public string Param_Boundary { get => C.Boundary; set => C.Boundary = value; }
    }

    public class MIME_h_ContentDisposition
    {
        internal ContentDisposition D;
        internal MIME_h_ContentDisposition(ContentDisposition d) { D = d; }
        public MIME_h_ContentDisposition(string dispositionType) { D = new ContentDisposition(dispositionType); }
        public string DispositionType => D.Disposition.ToLowerInvariant();
        public string Param_FileName { get => D.FileName; set => D.FileName = value; }
    }

    public class MIME_Entity : IDisposable
    {
        internal MimeEntity E;
        internal Encoding Enc = Encoding.UTF8;
        internal MIME_b_Multipart Up;
        MIME_b body;

        internal MIME_Entity(MimeEntity e, Encoding enc, MIME_b_Multipart up) { E = e; Enc = enc; Up = up; }

        internal static string Str(byte[] b, Encoding fallback)
        {
            try { return new UTF8Encoding(false, true).GetString(b); } catch (ArgumentException) { return fallback.GetString(b); }
        }

        internal Header Find(string name) { int i = E.Headers.IndexOf(name); return i < 0 ? null : E.Headers[i]; }
        internal string Get(string name) => Find(name)?.GetValue(Enc).Trim();

        internal void Set(string name, string value)
        {
            if (value == null) E.Headers.Remove(name); else E.Headers[name] = value;
        }

        public MIME_h_Collection Header => new MIME_h_Collection(this);
        public MIME_Entity Parent => Up?.Entity;

        public MIME_h_ContentType ContentType => E.Headers.Contains(HeaderId.ContentType) ? new MIME_h_ContentType(E.ContentType) : null;

        public MIME_h_ContentDisposition ContentDisposition
        {
            get => E.ContentDisposition == null ? null : new MIME_h_ContentDisposition(E.ContentDisposition);
            set => E.ContentDisposition = value?.D;
        }

        public string ContentTransferEncoding => Get("Content-Transfer-Encoding")?.ToLowerInvariant();
        public string ContentID { get => Get("Content-ID"); set => Set("Content-ID", value); }
        public string ContentLocation => Get("Content-Location");

        public MIME_b Body => body ?? (body = MIME_b.For(this));

        /// <summary>
        /// headerParmetersCharset is ignored, and headerWordEncoder only switches MimeKit's
        /// International option. MimeKit's own encoding of header words and parameters applies,
        /// unlike LumiSoft, which encodes them with the encoder and charset that are passed in.
        /// </summary>
        public void ToStream(Stream stream, MIME_Encoding_EncodedWord headerWordEncoder, Encoding headerParmetersCharset)
        {
            var o = FormatOptions.Default.Clone();
            o.NewLineFormat = NewLineFormat.Dos;
            o.International = headerWordEncoder?.type == MIME_EncodedWordEncoding.NONE;
            E.WriteTo(o, stream);
        }

        public byte[] ToByte(MIME_Encoding_EncodedWord headerWordEncoder, Encoding headerParmetersCharset)
        {
            var ms = new MemoryStream();
            ToStream(ms, headerWordEncoder, headerParmetersCharset);
            return ms.ToArray();
        }

        public override string ToString() => Enc.GetString(ToByte(null, Encoding.UTF8));
        public void Dispose() => E.Dispose();
    }

    public class MIME_Message : MIME_Entity
    {
        internal MIME_Message(MimeEntity e, Encoding enc) : base(e, enc, null) { }

        public MIME_Entity[] AllEntities
        {
            get
            {
                var all = new List<MIME_Entity>();
                void Walk(MIME_Entity e) { all.Add(e); if (e.Body is MIME_b_Multipart m) foreach (var p in m.BodyParts) Walk(p); }
                Walk(this);
                return all.ToArray();
            }
        }
    }

    public abstract class MIME_b
    {
        internal MimeEntity E;
        internal MIME_Entity Entity;

        internal static MIME_b For(MIME_Entity en)
        {
            MimeEntity e = en.E;
            MIME_b b;
            if (e is Multipart)
                b = e.ContentType.MediaSubtype.Equals("alternative", StringComparison.OrdinalIgnoreCase) ? new MIME_b_MultipartAlternative() : new MIME_b_Multipart();
            else if (e is MessagePart) b = new MIME_b_MessageRfc822();
            else if (e is TextPart) b = new MIME_b_Text();
            else if (e.ContentType.IsMimeType("image", "*")) b = new MIME_b_Image();
            else if (e.ContentType.IsMimeType("message", "*")) b = new MIME_b_Message();
            else b = new MIME_b_SinglepartBase();
            b.E = e;
            b.Entity = en;
            if (b is MIME_b_Multipart mb)
                foreach (MimeEntity c in (Multipart)e) mb.BodyParts.Load(new MIME_Entity(c, en.Enc, mb));
            return b;
        }
    }

    public class MIME_b_SinglepartBase : MIME_b
    {
        internal MIME_b_SinglepartBase() { }

        public byte[] Data
        {
            get
            {
                var ms = new MemoryStream();
                ((MimePart)E).Content?.DecodeTo(ms);
                return ms.ToArray();
            }
        }

        public byte[] EncodedData
        {
            get
            {
                var ms = new MemoryStream();
                ((MimePart)E).Content?.WriteTo(ms);
                return ms.ToArray();
            }
        }
    }

    public class MIME_b_Text : MIME_b_SinglepartBase
    {
        internal MIME_b_Text() { }

        public string Text
        {
            get
            {
                // decoded from the bytes, so the text keeps its CRLF line ends
                return (E.ContentType.CharsetEncoding ?? Entity?.Enc ?? Encoding.UTF8).GetString(Data);
            }
        }
    }

    public class MIME_b_Image : MIME_b_SinglepartBase { internal MIME_b_Image() { } }

    public class MIME_b_Message : MIME_b_SinglepartBase { internal MIME_b_Message() { } }

    public class MIME_b_MessageRfc822 : MIME_b
    {
        Mail.Mail_Message message;
        internal MIME_b_MessageRfc822() { }

        public Mail.Mail_Message Message
        {
            get
            {
                if (message == null)
                {
                    var ms = new MemoryStream();
                    ((MessagePart)E).Message?.WriteTo(ms);
                    message = Mail.Mail_Message.ParseFromByte(ms.ToArray(), Entity?.Enc ?? Encoding.UTF8);
                }
                return message;
            }
        }
    }

    public class MIME_b_Multipart : MIME_b
    {
        internal MIME_b_Multipart() { BodyParts = new MIME_EntityCollection(); }

        public MIME_b_Multipart(MIME_h_ContentType contentType) : this()
        {
            var m = new Multipart(contentType.SubType);
            foreach (var p in contentType.C.Parameters) m.ContentType.Parameters[p.Name] = p.Value;
            E = m;
        }

        public MIME_EntityCollection BodyParts { get; }
    }

    public class MIME_b_MultipartAlternative : MIME_b_Multipart
    {
        internal MIME_b_MultipartAlternative() { }
        public MIME_b_MultipartAlternative(MIME_h_ContentType contentType) : base(contentType) { }
    }

    /// <summary>
    /// Items added through the inherited public Add or Insert only join this wrapper list; the
    /// wrapped MimeKit Multipart is unchanged, so ToStream does not write them, unlike LumiSoft,
    /// where added parts are written. Only Load, used while wrapping a parsed multipart, mirrors
    /// parts that exist in MimeKit.
    /// </summary>
    public class MIME_EntityCollection : Collection<MIME_Entity>
    {
        internal MIME_EntityCollection() { }
        internal void Load(MIME_Entity e) => Items.Add(e);
    }
}
