using System;
using BririTec.COM;
using System.Runtime.InteropServices;
using System.Web;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;

namespace BririTec.NET
{
	[ComVisible(false)]
	public static class NorvovanUtility
	{
		private const string desKey = "REPLACE_WITH_KEY";
		public static NorvovanResult GetBaseUrl(Uri uri, out string baseUrl)
		{
			string methodName = "BririTec.NorvovanResult.GetBaseUrl(uri)"; 
 			NorvovanResult result = new NorvovanResult();
			baseUrl = "";
			try
			{
				if(uri == null)
				{
 					result.AddReturnCode(EnumNorvovanReturnCode.Error_RequiredParameter, methodName, "uri");
					return result;
				}
				baseUrl = uri.GetLeftPart(UriPartial.Authority); 
				return result;
			}
			catch(Exception ex)
			{
				// GetLeftPart throws for a relative Uri, which is reported here as an invalid
				// parameter.
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, methodName, "uri");
				result.AddException(ex);
				return result;
			}
		}
		/// <summary>
		/// This overload and the next two, including GetBaseUri, all delegate to the three-output
		/// version and discard the output they do not need.
		/// </summary>
		public static NorvovanResult GetBaseUrl(string url, out string baseUrl)
		{
			Uri baseUri;
			return GetBaseUrl(url, out baseUrl, out baseUri);
		}
		public static NorvovanResult GetBaseUrl(string url, out Uri baseUri)
		{
			string baseUrl;
			return GetBaseUrl(url, out baseUrl, out baseUri);
		}
		/// <summary>
		/// Parses url, takes its scheme and authority, then builds a second Uri from that string.
		/// If the final constructor throws, baseUrl is already set while baseUri stays null.
		/// </summary>
		public static NorvovanResult GetBaseUrl(string url, out string baseUrl, out Uri baseUri)
		{
			string methodName = "BririTec.NorvovanUtility.GetBaseUrl()"; 
 			NorvovanResult result = new NorvovanResult();
			baseUrl = "";
			baseUri = null;
			try
			{
				if(url == null)
				{
 					result.AddReturnCode(EnumNorvovanReturnCode.Error_RequiredParameter, methodName, "url");
					return result;
				}
				// Throws UriFormatException for malformed or relative text, which the catch turns
				// into Error_InvalidParameter.
				Uri uri = new Uri(url);
				baseUrl = uri.GetLeftPart(UriPartial.Authority); 
				baseUri = new Uri(baseUrl);
				return result;
			}
			catch(Exception ex)
			{
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, methodName, "url", url.ToString());
				result.AddException(ex);
				return result;
			}
		}
		public static NorvovanResult GetBaseUri(string url, out Uri baseUri)
		{
			string baseUrl; 
			return GetBaseUrl(url, out baseUrl, out baseUri);
		}
		public static string FormatDocUrl(string norvovanBaseUrl, int idObject, int idDoc, string fileName, BririTec.COM.INorvovanDataFormat dataFormat)
		{
			string encodedFileName = HttpUtility.UrlEncode(fileName);
 			if(dataFormat == null)
				dataFormat = Library.Instance.defaultNorvovanDataFormat;
			string docUrl;
			try
			{
				if(dataFormat.DocUrl_AntiCache)
					docUrl = string.Format("{0}//NorvoVan_Catalog/0/{1}/{2}/{3}/{4}", norvovanBaseUrl, idObject.ToString(), idDoc.ToString(), DateTime.Now.Ticks.ToString(), encodedFileName);
				else
					docUrl = string.Format("{0}//NorvoVan_Catalog/0/{1}/{2}/{3}", norvovanBaseUrl, idObject.ToString(), idDoc.ToString(), encodedFileName);
			}
			catch
			{
				// Any failure while reading the format or building the string yields an empty URL
				// instead of an exception.
				docUrl = "";
			}

			return docUrl;
		}
		/// <summary>
		/// Drops everything up to the first ')' plus one more character, so "(12) report.pdf" gives
		/// "report.pdf". A name without ')' comes back unchanged. If ')' is the last character,
		/// Substring throws and the input is returned.
		/// </summary>
		public static string GetDocFileNameFromDecoratedName(string decoratedFileName)
		{
			try
			{
				int closing = decoratedFileName.IndexOf(')');
				return closing < 0 ? decoratedFileName : decoratedFileName.Substring(closing + 2);
			}
			catch
			{
				return decoratedFileName;
			}
		}
 		/// <summary>
 		/// Uses 1000-based units and rounds to a whole number, so 999 gives "999 byte" and 1536
 		/// gives "2 KB". Math.Round rounds halves to even, so 2500 gives "2 KB".
 		/// </summary>
 		public static string FormatDocSize(int size, BririTec.COM.INorvovanDataFormat dataFormat = null)
		{
 			if(dataFormat == null)
				dataFormat = Library.Instance.defaultNorvovanDataFormat;

			string unit;
			double converted;
			if(size < 1000)
			{
				// byte
				unit = "byte";
				converted = size;
			}
			else if(size < 1000000)
			{
				// KB
				unit = "KB";
				converted = size / 1000.0;
			}
			else if(size < 1000000000)
			{
				// MB
				unit = "MB";
				converted = size / 1000000.0;
			}
			else
			{
				// GB
				unit = "GB";
				converted = size / 1000000000.0;
			}
			return Math.Round(converted).ToString() + " " + unit;
		}
		/// <summary>
		/// "a=1" and "b=2" give "(a=1) AND (b=2)". If one side is blank, the other is returned
		/// without parentheses, and null or whitespace-only inputs are treated as empty, so two
		/// blanks give "".
		/// </summary>
		public static string AppendSearchExpression(string s1, string s2)
		{
			if(string.IsNullOrWhiteSpace(s1))
				s1 = "";
			if(string.IsNullOrWhiteSpace(s2))
				s2 = "";
			if(!string.IsNullOrWhiteSpace(s1) && !string.IsNullOrWhiteSpace(s2))
			{
				s1 = "(" + s1 + ") AND ";
				s2 = "(" + s2 + ")";
			}
			s1 = s1 + s2;
			return s1;
		}
		/// <summary>
		/// Reads two hex digits per byte. An odd-length string throws on the final lone digit, and
		/// non-hex characters throw FormatException.
		/// </summary>
		public static byte [] GetByteArray(string hexdata)
		{
		    byte [] bytes = new byte [hexdata.Length / 2];
		    for (int i = 0;i < hexdata.Length;i += 2)
		        bytes[i / 2] = (byte) byte.Parse(hexdata.Substring (i, 2), NumberStyles.HexNumber);
		    return bytes;
		}
 
	    //!Convert an array of bytes to a hex string
 		public static string GetHexData(byte[] data)
		{
			// Writes lowercase hex, each byte padded to two digits, so {0x0A, 0xFF} gives "0aff".
			StringBuilder s = new StringBuilder(data.Length * 2);
			for (int i = 0; i < data.Length; i++)
			{
				s.Append(string.Format("{0:x}", data[i]).PadLeft(2, '0'));
			}

			return s.ToString();
		}
		public static string EncodeUCN(string str)
		{
			StringBuilder sb = new StringBuilder();
 			for (int i = 0; i < str.Length; i++)
			{
				sb.Append(@"\u");
				sb.AppendFormat(string.Format("{0:x}", char.ConvertToUtf32(str, i)).PadLeft(4,'0'));
				if (char.IsSurrogatePair(str, i))
					i++;
			}
			string s = sb.ToString().ToLower();

			return s;
		}
		public static string DecodeUNC(string s)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				string[] ucs = s.Split(new string[] { @"\u"}, StringSplitOptions.RemoveEmptyEntries); // La première entrée est une chaîne vide
				foreach (string uc in ucs)
				{
 					sb.Append(char.ConvertFromUtf32(int.Parse(uc, NumberStyles.AllowHexSpecifier)));
				}
				return sb.ToString();
			}
			catch (Exception)
			{
				return s;
			}
		}
		/// <summary>
		/// Encrypt plainText by 3DES using default key
		/// </summary>
		/// <param name="plainText">the string be encrypted</param>
		/// <returns>result of encrypt</returns>
 		public static string Encrypt(string plainText)
		{
			return Encrypt(plainText, desKey);
		}
 		/// <summary>
 		/// Encrypts UTF-8 bytes with Triple DES in ECB mode and PKCS7 padding, then encodes the
 		/// result as Base64. Empty text returns "" without encrypting, and null throws when
 		/// GetBytes is reached.
 		/// </summary>
 		public static string Encrypt(string plainText, string desKey)
		{
			string encryptText = "";
			if (plainText != "")
			{
				byte[] byte_source = Encoding.UTF8.GetBytes(plainText);
				TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
				des.Key = adjustTripleDESKey(desKey);
				des.Mode = CipherMode.ECB;
				des.Padding = PaddingMode.PKCS7;
				ICryptoTransform encryptor = des.CreateEncryptor();
				byte[] byte_encry = encryptor.TransformFinalBlock(byte_source, 0, byte_source.Length);
				encryptText = Convert.ToBase64String(byte_encry, 0, byte_encry.Length);
			}
			return encryptText;
		}
		/// <summary>
		/// Decrypt encryptedText by 3DES using default key
		/// </summary>
		/// <param name="encryptedText">the string be decrypted</param>
		/// <returns>result of decrypt</returns>
 		public static string Decrypt(string encryptedText)
		{
			return Decrypt(encryptedText, desKey);
		}
 		/// <summary>
 		/// Reverses Encrypt with the same key derivation. Text that is not Base64 throws
 		/// FormatException.
 		/// </summary>
 		public static string Decrypt(string encryptedText, string desKey)
		{
			string dr = "";
			if (encryptedText != "")
			{
				byte[] byte_source = Convert.FromBase64String(encryptedText);
				TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
				des.Key = adjustTripleDESKey(desKey);
				des.Mode = CipherMode.ECB;
				des.Padding = PaddingMode.PKCS7;
				ICryptoTransform decryptor = des.CreateDecryptor();
				byte[] byte_decry = decryptor.TransformFinalBlock(byte_source, 0, byte_source.Length);
				dr = Encoding.UTF8.GetString(byte_decry);
			}
			return dr;
		}

		/// <summary>
		/// Picks the key size from the UTF-8 byte length. More than 24 bytes is cut to 24, and 21
		/// to 24 bytes is padded with spaces to 24. 17 to 20 bytes is cut to 16, so the extra bytes
		/// are ignored. 16 bytes or fewer is padded with spaces to 16, so a 10-byte key gets 6
		/// spaces.
		/// </summary>
		private static byte[] adjustTripleDESKey(string desKey)
		{
			byte[] key;
			byte[] bytes = Encoding.UTF8.GetBytes(desKey);
			if (bytes.Length > 24)
			{
				key = new byte[24];
				Array.Copy(bytes, key, 24);
			}
			else if (bytes.Length > 20)
			{
				// Completed to 24 bytes with spaces, as a short key is to 16.
				bytes = Encoding.UTF8.GetBytes(desKey + "    ");
				key = new byte[24];
				Array.Copy(bytes, key, 24);
			}
			else if (bytes.Length > 16)
			{
				key = new byte[16];
				Array.Copy(bytes, key, 16);
			}
			else
			{
				// 不够长的情况，
				bytes = Encoding.UTF8.GetBytes(desKey + "                    ");
				key = new byte[16];
				Array.Copy(bytes, key, 16);
			}
			return key;
		}

		// Perform simple DES encrypt.
		public static byte[] DESCrypt(byte[] input, byte[] key)
		{
			// Single DES with no padding, so input must be a multiple of 8 bytes and the key
			// exactly 8 bytes, otherwise the provider throws.
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = key;
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;

			ICryptoTransform cryptoTransFrom = des.CreateEncryptor();
			
			byte[] output = cryptoTransFrom.TransformFinalBlock(input, 0, input.Length);
			
			return output;
		}

		// Perform a simple DES decrypt.
		public static byte[] DESDecrypt(byte[] input, byte[] key)
		{
			// Mirror of DESCrypt: same no-padding, 8-byte-block and 8-byte-key rules.
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = key;
			des.Mode = CipherMode.ECB;
 			des.Padding = PaddingMode.None;
		
			ICryptoTransform cryptoTransFrom = des.CreateDecryptor();
		
			byte[] output = cryptoTransFrom.TransformFinalBlock(input, 0, input.Length);
		
			return output;
		}

		// Triple DES CBC encryption of a hex string
		public static string TripleDESCBCCryptEsaString(string esaMsg, string esaIv, string esaK1, string esaK2, string esaK3)
		{
			byte [] single2 = new byte[8];
			byte[] single1 = single2;
			byte[] buffer1 = new byte[8];
			byte[] buffer2 = buffer1;
 			byte[] buffer3 = new byte[8];
			byte[] buffer4 = buffer3;
			byte[] buffer5 = new byte[8];
			byte[] buffer6 = buffer5;
			byte[] buffer7 = new byte[8];
			byte[] buffer8 = buffer7;
			byte[] buffer9 = new byte[8];
			byte[] buffer10 = buffer9;
			byte[] buffer11 = new byte[8];
			byte[] buffer12 = buffer11;
			string outputMsg;
			//! 
			// DES3 En passant par l'algorithme CBC, Les données sont encodées en blocs de 64 bits, c'est a dire 8 octets
			// entrée : un tiercé clé, un bloc de donnée de 8 octets, dont le résultat de l'encodage précédent
			// sortie : le résultat de l'encodage, sert d'entrée à l'appel récursif suivant
 			outputMsg = "";
			// The message must be hex text in whole 8-byte blocks of 16 hex digits each: 32
			// characters give two blocks, while 30 give null. An empty message returns "".
			int msgLength = esaMsg.Length;
			if(msgLength % 16 != 0)
			{
				return null;
			}
			// The IV and each key are decoded from hex, and each must come out as 8 bytes for the
			// DES calls and the XOR loop below.
			if((buffer12 = GetByteArray(esaIv)) == null)
			{
				return null;
			}
			if((buffer6 = GetByteArray(esaK1)) == null)
			{
				return null;
			}
			if((buffer8 = GetByteArray(esaK2)) == null)
			{
				return null;
			}
			if((buffer10 = GetByteArray(esaK3)) == null)
			{
				return null;
			}
			// Applies CBC with an encrypt-decrypt-encrypt sequence: the block is XORed with the
			// previous ciphertext, or with the IV for the first block, then encrypted with K1,
			// decrypted with K2 and encrypted with K3.
			for(int j = 0; j < msgLength; j += 16)
			{
				//! Fetch 16 bytes as a hex string from the message parrametre and convert to byte array
				if((single2 = GetByteArray(esaMsg.Substring(j, 16))) == null)
				{
					return null;
				}
				//! On applique l'enchainement : la première donnée a encoder à l'entrée est tout d'abord modifié par « ou exclusif » avec l'IV
 				int i;
				for(i = 0; i < 8; i++)
				{
					single2 [i] ^= buffer12[i];
				}
 				//! On encode le message en 64 bits avec la première clé en appliquant l'algorithme encrypt
				buffer1 = DESCrypt(single2, buffer6);
				//! On décode le message en 64 bits avec la deuxième clé en appliquant l'algorithme decrypt
				buffer3 = DESDecrypt(buffer1, buffer8);
				//! On encode le message en 64 bits avec la troisième clé en appliquant l'algorithme encrypt
				buffer5 = DESCrypt(buffer3, buffer10);
				//! pour le bloc de 64 bits suivant
				for(i = 0; i < 8; i++)
				{
					// Stores this block's ciphertext as the chaining value for the next block.
					buffer12[i] = buffer5[i];
				}
 				outputMsg += GetHexData(buffer5);
			}
			// Returns 16 uppercase hex digits per input block.
			return outputMsg.ToUpper();
		}

        /// <summary> 
        /// SHA1 HASING
        /// </summary> 
        /// <param name="str">string to hash</param> 
        /// <returns>hash string</returns> 
        public static string HashingSha1(string str)
 		{
            // Encodes as ISO-8859-1, so characters above U+00FF become '?' before hashing. The
            // result is 40 uppercase hex digits. MemoryStream.ToArray still works after Close.
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] bt = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(str);
                ms.Write(bt, 0, bt.Length);
                ms.Close();
 				SHA1 t = new SHA1CryptoServiceProvider();
                byte[] b = t.ComputeHash(ms.ToArray());
				return GetHexData(b).ToUpper();
            }
        }

		//! Computation of the directory size
		public static long TryDirectorySize(string dirPath)
		{
			// Returns -1 for any failure in the recursive walk, such as a missing directory or
			// denied access, instead of throwing.
			try
			{
				return DirectorySize(dirPath);
			}
			catch { }
			return -1;
		}

		public static long DirectorySize(string dirPath)
		{
			return DirectorySize(new DirectoryInfo(dirPath));
		}

		public static long TryDirectorySize(DirectoryInfo dirInfo)
		{
			try
			{
				return DirectorySize(dirInfo);
			}
			catch { }
			return -1;
		}

		/// <summary>
		/// Adds file lengths in this directory, then recurses into each subdirectory. Any exception
		/// aborts the whole sum, which the Try variants turn into -1.
		/// </summary>
		public static long DirectorySize(DirectoryInfo dirInfo)
		{
			long size = 0;
			// Add file sizes.
			FileInfo[] fis = dirInfo.GetFiles();
			foreach (FileInfo fi in fis)
			{
				size += fi.Length;
			}
			// Add subdirectory sizes.
			DirectoryInfo[] dis = dirInfo.GetDirectories();
			foreach (DirectoryInfo di in dis)
			{
				size += DirectorySize(di);
			}
			return size;
		}
		//! format Norvovan internal error message
		public static string FormatErrorMessage(string text, Exception e)
		{
			// Empty strings stand for absent detail, return code and position.
			string formattedError = FormatErrorMessage(text, "", "", "", e);
 
			return formattedError;
		}

		//! format Norvovan internal error message
		public static string FormatErrorMessage(string text, string detail, Exception e)
		{			
			string formattedError = FormatErrorMessage(text, detail, "", "", e);
 			return formattedError;
		}

		//! format Norvovan internal error message
		public static string FormatErrorMessage(string text, string detail, string returnCode, string position, Exception e)
		{
			// "Failed" with return code "12" and nothing else gives "Failed\n\nReturnCode: 12":
			// one \n is added after the non-blank text, then the line itself starts with \n.
			string formattedError = text;
		
			if(detail != "")
			{
				if(!string.IsNullOrWhiteSpace(formattedError))
					formattedError += "\n\n";
 
				formattedError += detail;
			} 

			if(returnCode != "")
			{
				if(!string.IsNullOrWhiteSpace(formattedError))
					formattedError += "\n";
 
				formattedError += "\nReturnCode: " + returnCode;

				// Position is printed only together with a return code.
				if(position != "")
 					formattedError += "\nPosition: " + position; 
  			} 

			if(e != null)
			{
				if(!string.IsNullOrWhiteSpace(formattedError))
					formattedError += "\n";
 
				formattedError += "\nException:";
 				formattedError += "\nMessage: " + e.Message;
				formattedError += "\nSource: " + e.Source;
 				// Only the first level of inner exception is included.
 				if(e.InnerException != null)
				{
					formattedError += "\n";
					formattedError += "\nInner Exception:";
					formattedError += "\nMessage: " + e.InnerException.Message;
					formattedError += "\nSource: " + e.InnerException.Source;
				}
			}
			return formattedError;
		}	
	}
}
