/*
 * Collects static helpers for the backup client: an FTP login probe, a synchronous HTTP sender
 * that returns an ApiResult, Base64 and SHA-1 string helpers, and AES string encryption keyed by a
 * shared secret. EncrptAES and DecriptAES use the same class-level salt and the same blob layout,
 * which ReadByteArray parses. Text produced by EncrptAES can therefore be read back only by
 * DecriptAES with the same secret. The LICENCE type maps a licence XML document with KEY and
 * HARDWAREKEY elements for XmlSerializer.
 */
using BackUp.App.Library.Domain;
using BackUp.App.Library.Types;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace BackUp.App.Library
{
    /// <summary>
    /// The element names are upper case and must match the XML exactly, because XmlSerializer
    /// matches names case-sensitively.
    /// </summary>
    [XmlRoot(ElementName = "LICENCE")]
    public class LICENCE
    {
        [XmlElement(ElementName = "KEY")]
        public string KEY { get; set; }
        [XmlElement(ElementName = "HARDWAREKEY")]
        public string HARDWAREKEY { get; set; }
    }

    public class Library
    {
        public static bool IsFtpLoginSuccessful(string ftpServer, string ftpUsername, string ftpPassword)
        {
            bool Result = false;

            FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(ftpServer);
            FtpWebResponse response = null;

            request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

            try
            {
                request.Method = "LIST";
                response = (FtpWebResponse)request.GetResponse();
                // Any response that returns without an exception sets Result to true. A refused
                // login or an unreachable server throws a WebException, which the catch maps to
                // false.
                if (response.StatusCode != FtpStatusCode.CommandOK || response.StatusCode != FtpStatusCode.FileActionOK)
                    Result = true;
            }
            catch (System.Exception)
            {
                Result = false;
            }
            finally
            {
                // The response is closed and the request aborted on every path, so the FTP
                // connection is released whether or not the login succeeded.
                if (response != null)
                {
                    response.Close();
                }
                request.Abort();
            }

            return Result;
        }

        /// <summary>
        /// Sends _request as a UTF-8 body using the given verb and content type, and returns the
        /// parsed ApiResult.
        /// </summary>
        public static ApiResult Send(string _request, string Url, string Method, string ContentType)
        {
            ApiResult _result = new ApiResult();
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Url);
                webRequest.Method = Method;
                byte[] bytes = Encoding.UTF8.GetBytes(_request);
                webRequest.ContentType = ContentType;
                // ContentLength must be set before GetRequestStream is called. It is the UTF-8
                // byte count, not the character count, so "ç" counts as 2.
                webRequest.ContentLength = bytes.Length;
                Stream requestStream = webRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                requestStream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(requestStream);
                // The reply is URL-decoded before JSON parsing, so a '+' in the body becomes a
                // space and %xx escapes become characters.
                string returnResult = System.Web.HttpUtility.UrlDecode(responseReader.ReadToEnd());
                responseReader.Close();
                requestStream.Close();
                response.Close();
                // Only 200 replaces the empty result; other success codes such as 201 return a new
                // ApiResult with default fields. Error codes do not reach this line, because
                // GetResponse throws a WebException for them and the generic catch handles it.
                if (response.StatusCode == HttpStatusCode.OK)
                    _result = JsonConvert.DeserializeObject<ApiResult>(returnResult);
                return _result;
            }
            catch (SocketException)
            {
                // Socket errors and all other failures are reported the same way, as an ApiResult
                // whose status is InternalServerError.
                _result.status = HttpStatusCode.InternalServerError;
                return _result;

            }
            catch (Exception)
            {
                _result.status = HttpStatusCode.InternalServerError;
                return _result;
            }
        }

        /// <summary>
        /// Returns the ASCII bytes of veri in Base64, so "ab" becomes "YWI=". Characters outside
        /// ASCII turn into '?' before encoding.
        /// </summary>
        public static string Encrypt(string veri)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(veri);
            string text = Convert.ToBase64String(bytes);
            return text;

        }

        /// <summary>
        /// Reverses Encrypt, and throws FormatException when cozVeri is not valid Base64.
        /// </summary>
        public static string Decipher(string cozVeri)
        {
            byte[] bytes = Convert.FromBase64String(cozVeri);
            string text = Encoding.ASCII.GetString(bytes);
            return text;
        }
        /// <summary>
        /// Formats each byte as two upper-case hex digits, so {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                s.Append(hash[i].ToString("X2"));
            }
            return s.ToString();
        }
        public static string GetProcessorId()
        {
            return UniqID.Value();
        }
        /// <summary>
        /// Hashes inputData the same way as GetSHA1HashData and compares the result with
        /// storedHashData using string.Compare. The stored value must therefore come from that
        /// method, not from an ordinary hex digest.
        /// </summary>
        public static bool ValidateSHA1HashData(string inputData, string storedHashData)
        {
            string hashOfInput = GetSHA1HashData(inputData);
            if (string.Compare(hashOfInput, storedHashData) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Uses Encoding.Default, the system code page on .NET Framework, so the same non-ASCII
        /// text can hash differently on machines with different settings.
        /// </summary>
        public static string GetSHA1HashData(string data)
        {
            //create new instance of SHA1 
            SHA1 sha = SHA1.Create();

            //convert the input text to array of bytes
            byte[] hashData = sha.ComputeHash(Encoding.Default.GetBytes(data));

            //create new instance of StringBuilder to save hashed data
            StringBuilder returnValue = new StringBuilder();

            //loop for each byte and add it to StringBuilder
            for (int i = 0; i < hashData.Length; i++)
            {
                // Each byte is appended as an unpadded decimal number, so bytes 7 and 200 give
                // "7200". The 20-byte hash therefore yields a string between 20 and 60 characters
                // long.
                returnValue.Append(hashData[i].ToString());
            }

            // return hashed string
            return returnValue.ToString();
        }
        /// <summary>
        /// This salt is shared by EncrptAES and DecriptAES for key derivation; changing it makes
        /// every previously encrypted string unreadable.
        /// </summary>
        private static byte[] _salt = Encoding.ASCII.GetBytes("YOUR_SALT_HERE");
        /// <summary>
        /// Returns "" for null or empty plainText; otherwise sharedSecret must be non-empty or
        /// ArgumentNullException is thrown.
        /// </summary>
        public static string EncrptAES(string plainText, string sharedSecret)
        {
            string outStr = null;                       // Encrypted string to return
            if (!string.IsNullOrEmpty(plainText))
            {
                if (string.IsNullOrEmpty(plainText))
                    throw new ArgumentNullException("plainText");
                if (string.IsNullOrEmpty(sharedSecret))
                    throw new ArgumentNullException("sharedSecret");

                RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

                try
                {
                    // generate the key from the shared secret and the salt
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                    // Create a RijndaelManaged object
                    aesAlg = new RijndaelManaged();
                    // Rfc2898DeriveBytes turns the secret and salt into KeySize/8 bytes, which is
                    // 32 for RijndaelManaged's default 256-bit key. The IV stays the random one
                    // the algorithm generated.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                    // Create an encryptor to perform the stream transform.
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for encryption.
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {

                        // The blob layout is a 4-byte IV length in BitConverter's machine byte
                        // order, then the IV, then the ciphertext. With the default 128-bit block
                        // the prefix holds 16, so the ciphertext starts at byte 20 before Base64
                        // encoding.
                        msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                        msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }
                        }
                        // Leaving the inner using blocks closes the CryptoStream, which writes the
                        // final padded block. ToArray is called only after that and still works on
                        // the closed MemoryStream.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
                finally
                {
                    // Clear the RijndaelManaged object.
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
            }
            else
            {
                outStr = "";
            }
            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Returns null when either argument is null or empty. A secret different from the one used
        /// for encryption can make padding checks fail with a CryptographicException.
        /// </summary>
        public static string DecriptAES(string cipherText, string sharedSecret)
        {
            string plaintext = null;                    // Decrypted text to return

            if (!string.IsNullOrEmpty(cipherText) & !string.IsNullOrEmpty(sharedSecret))
            {

                if (string.IsNullOrEmpty(cipherText))
                    throw new ArgumentNullException("cipherText");
                if (string.IsNullOrEmpty(sharedSecret))
                    throw new ArgumentNullException("sharedSecret");

                // RijndaelManaged object used to decrypt the data.
                RijndaelManaged aesAlg = null;

                try
                {
                    // generate the key from the shared secret and the salt
                    Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                    //Base64 decode text
                    byte[] vs = Convert.FromBase64String(cipherText);

                    using (MemoryStream msDecrypt = new MemoryStream(vs))
                    {
                        //setup for aes decrypt
                        aesAlg = new RijndaelManaged();
                        aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                        // ReadByteArray consumes the length prefix and the IV, leaving msDecrypt
                        // at the first ciphertext byte, which is where the CryptoStream starts
                        // reading.
                        aesAlg.IV = ReadByteArray(msDecrypt);

                        // Create a decrytor to perform the stream transform.
                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);


                        // Create the streams used for decryption.
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {

                                //Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                finally
                {
                    // Clear the RijndaelManaged object.
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
            }
            return plaintext;
        }

        /// <summary>
        /// Reads a length-prefixed array: 4 bytes giving n, then n bytes. On a little-endian
        /// machine the prefix 10 00 00 00 gives 16. A short read of either part throws
        /// SystemException, and a negative length makes the array allocation throw.
        /// </summary>
        private static byte[] ReadByteArray(System.IO.Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new System.SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new System.SystemException("Did not read byte array properly");
            }

            return buffer;
        }
    }
}
