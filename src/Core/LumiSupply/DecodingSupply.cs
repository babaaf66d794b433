/*
 * Re-reads the text/html and text/plain parts of a parsed message with each part's declared
 * charset and writes the chosen body back onto the mail object, preferring HTML. Base64 parts go
 * through a decoder that retries with "=" padding appended and falls back to the undecoded text.
 * The same decoder feeds a byte buffer into Mime.Parse. Charset names are normalized and matched
 * against EncodingConstant member names, with UTF-8 as the default. One shared instance is handed
 * out through a nested holder class.
 */
using LumiSoft.Net.Mime;
using GarraRex.Core.Common.Log4Net;
using GarraRex.Entity;
using System;
using System.IO;
using System.Text;
using LumiSoft.Net.MIME;
using LumiSoft.Net.Mail;

namespace GarraRex.Core.LumiSupply
{
	/// <summary>
	/// 解码员
	/// </summary>
	public sealed class DecodingSupply : ISupply
	{
		/// <summary>
		/// The explicit static constructor stops the field being initialized early, so the single
		/// instance is built on the first GetInstance call.
		/// </summary>
		private class Nested
		{
			static Nested() { }

			internal static readonly DecodingSupply Supply = new DecodingSupply();
		}


		private DecodingSupply() { }

		public static DecodingSupply GetInstance()
		{
			return Nested.Supply;
		}


		/// <summary>
		/// Mail is changed in place; an exception is only logged at debug level, and anything
		/// already assigned to mail stays.
		/// </summary>
		public bool DecodingMimeAgain(MailHeaderAndBody mail, Mail_Message mime)
		{
			bool isReFormat = false;

			string encodingName = string.Empty;
			string retStr = string.Empty;
			string htmlStr = string.Empty;
			string plainStr = string.Empty;

			try
			{
				Encoding encoding = null;
				var entitys = mime.AllEntities;
				// Parts without a charset are skipped; if several parts share a type, the last one
				// with a charset wins.
				foreach (MIME_Entity entity in entitys)
				{
					if (entity != null && entity.ContentType != null && entity.ContentType.TypeWithSubtype != null)
					{
						if ("text/html".Equals(entity.ContentType.TypeWithSubtype, StringComparison.OrdinalIgnoreCase))
						{
							var textEntity = entity.Body as MIME_b_Text;

							encodingName = entity.ContentType.Param_Charset;

							if (!string.IsNullOrEmpty(encodingName))
							{
								encoding = GetEncoding(encodingName);
								encodingName = encoding.BodyName;

								// Only a base64 part is read from its encoded text; any other part
								// is taken as its transfer encoding decodes it.
								htmlStr = entity.ContentTransferEncoding == "base64" ? CheckErrorCode(encoding, textEntity.EncodedData) : encoding.GetString(textEntity.Data);
								retStr = htmlStr;
							}
						}

						if ("text/plain".Equals(entity.ContentType.TypeWithSubtype, StringComparison.OrdinalIgnoreCase))
						{
							var textEntity = entity.Body as MIME_b_Text;
							encodingName = entity.ContentType.Param_Charset;

							if (!string.IsNullOrEmpty(encodingName))
							{
								encoding = GetEncoding(encodingName);
								encodingName = encoding.BodyName;

								plainStr = entity.ContentTransferEncoding == "base64" ? CheckErrorCode(encoding, textEntity.EncodedData) : encoding.GetString(textEntity.Data);
							}
						}


					}
				}

				if (retStr.Length > 0 && retStr.Equals(plainStr))
				{
					mail.IsHtml = true;
				}

				// HTML wins whenever any was found, so IsHtml ends true even when the HTML text
				// equals the plain text.
				if (retStr.Length > 0)
				{
					mail.BodyText = retStr;
					mail.IsHtml = true;
				}

				// Plain text is used only with no HTML; if neither was found, mail is left
				// untouched.
				if (retStr.Length == 0 && plainStr.Length > 0)
				{
					mail.BodyText = plainStr;
					mail.IsHtml = false;
				}
			}
			catch (Exception ex)
			{
				Log.Debug("DecodingMimeAgain:" + ex.Message);
			}

			return isReFormat;
		}

		/// <summary>
		/// Turns the bytes into text with the given encoding, base64-decodes that text and decodes
		/// the result with the same encoding.
		/// </summary>
		private string CheckErrorCode(Encoding code, byte[] by)
		{
			int len = 0;
			string retStr = string.Empty;
			string html = code.GetString(by);
			string old = html;

			// Runs at most five attempts, so up to four "=" can be appended. Example: 10
			// characters fail, 11 fail, and 12 decode on the third attempt.
			while (retStr.Length == 0 && len < 5)
			{
				len++;
				try
				{
					retStr = code.GetString(Convert.FromBase64String(html));
				}
				catch
				{
					//添加
					html += "=";
				}
			}

			// If every attempt failed or decoded to nothing, the undecoded text is returned.
			if (string.IsNullOrEmpty(retStr))
			{
				retStr = old;
			}

			return retStr;
		}

		/// <summary>
		/// Returns null if decoding or parsing throws; the decoded text is turned back into bytes
		/// with the same encoding before parsing.
		/// </summary>
		public Mime GetMimeCheckError(Encoding code, byte[] bys)
		{
			MemoryStream mem = null;
			Mime mime = null;

			string html = string.Empty;
			byte[] htmlbys = null;

			try
			{
				html = CheckErrorCode(code, bys);

				htmlbys = code.GetBytes(html);

				mem = new MemoryStream(htmlbys);
				mime = Mime.Parse(mem);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
			}

			return mime;
		} 


		/// <summary>
		/// 获取编码
		/// </summary>
		/// <param name="sEncodingName"></param>
		/// <returns></returns>
		public static Encoding GetEncoding(string sEncodingName)
		{
			// UTF-8 is returned for an empty name, a name with no match, or a failed lookup.
			Encoding encoding = Encoding.UTF8;
			try
			{
				if (!string.IsNullOrEmpty(sEncodingName))
				{
					// Spaces, hyphens and underscores are removed, so "gb-2312" and "GB_2312" both
					// become "gb2312" before the case-insensitive match.
					sEncodingName = sEncodingName.Replace(" ", "");
					sEncodingName = sEncodingName.Replace("-", "");
					sEncodingName = sEncodingName.Replace("_", "");

					if ("MS950".Equals(sEncodingName, StringComparison.OrdinalIgnoreCase))
					{
						sEncodingName = "big5";
					}

					if ("gbk".Equals(sEncodingName, StringComparison.OrdinalIgnoreCase))
					{
						sEncodingName = "gb2312";
					}

					// Each enum value is used as a code page, and the first member whose name
					// matches is the one used.
					int[] codepages = (int[])Enum.GetValues(typeof(EncodingConstant));

					foreach (int codepage in codepages)
					{
						string name = Enum.GetName(typeof(EncodingConstant), codepage);

						if (sEncodingName.Equals(name, StringComparison.OrdinalIgnoreCase))
						{
							encoding = Encoding.GetEncoding(codepage);
							return encoding;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Get Encoding Error." + ex.Message);
				encoding = Encoding.UTF8;
			}

			return encoding;
		}
	}
}
