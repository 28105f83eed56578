/*
 * Reads Licence.xml from the folder of the running assembly. It rebuilds the LICENCE element from
 * the values read, then compares that element with the SIGNATURE text after the text passes
 * through Library.DecriptAES, and marks the returned licence Active or Passive. Failures go to the
 * event log and are reported by appending to the caller's error string rather than by throwing, so
 * callers must check error or status. ProductVersion and Notification post JSON through
 * Library.Send to the service URL.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Xml;

namespace BackUp.App.Library.Data
{
    public class Licence
    {
        /// <summary>
        /// Returns the licence object even when reading fails. In that case fields not yet set keep
        /// their defaults (Guid.Empty key, null hardwareKey, default status). The error argument is
        /// appended to, never cleared.
        /// </summary>
        public BackUp.App.Library.Domain.Licence.Licence Control(ref string error)
        {
            BackUp.App.Library.Domain.Licence.Licence licence = new Domain.Licence.Licence();

            try
            {
                 string FilePath = Path.GetDirectoryName(
                 System.Reflection.Assembly.GetExecutingAssembly().Location);

                XmlDocument m = new XmlDocument();
                // The path is joined with a backslash, so this expects Windows paths.
                m.Load(FilePath + @"\" + "Licence.xml");

                //LİSANS KONTROLÜ
                XmlNodeList node = m.SelectNodes("ROOT/LICENCE");

                // This inner try logs a malformed KEY or COMPANYNAME and lets the signature check
                // go on. If Guid.Parse throws, licenceKey stays Guid.Empty and COMPANYNAME is not
                // read.
                try
                {   
                    // Empty KEY or COMPANYNAME text leaves the matching field at its default.
                    if (node.Item(0).SelectSingleNode("KEY").InnerText != "")   
                        licence.licenceKey = Guid.Parse(node.Item(0).SelectSingleNode("KEY").InnerText.ToUpper());

                    if (node.Item(0).SelectSingleNode("COMPANYNAME").InnerText != "")   
                        licence.companyName = node.Item(0).SelectSingleNode("COMPANYNAME").InnerText;
                }
                catch (Exception ex) { EventLog.WriteEntry("BackUp.Service", "Licence Control: " + ex.Message, EventLogEntryType.Error); }

                string signature = m.SelectSingleNode("ROOT/SIGNATURE").InnerText;
 
                // ROOT and LICENCE are created but never attached to the loaded document, so
                // Licence.xml is not changed.
                XmlElement ROOT = m.CreateElement("ROOT");

                
                {
                    // The order KEY, COMPANYNAME, HARDWAREKEY, PRODUCTTYPE and the exact text in
                    // each element decide OuterXml, which must match the DecriptAES output of
                    // SIGNATURE character for character. Reordering these appends breaks every
                    // check.
                    XmlElement Licence = m.CreateElement("LICENCE");

                    XmlElement licenceKey = m.CreateElement("KEY");
                    // Guid.ToString gives the lower-case hyphenated form whatever case the file
                    // used. An empty KEY therefore signs as 00000000-0000-0000-0000-000000000000.
                    licenceKey.AppendChild((XmlNode)m.CreateTextNode(licence.licenceKey.ToString()));

                    XmlElement companyName = m.CreateElement("COMPANYNAME");
                    companyName.AppendChild((XmlNode)m.CreateTextNode(licence.companyName));

                    XmlElement productType = m.CreateElement("PRODUCTTYPE");
                    // PRODUCTTYPE and HARDWAREKEY enter the rebuilt element in their DecriptAES
                    // form, not as stored in the file.
                    productType.AppendChild((XmlNode)m.CreateTextNode(Library.DecriptAES(node.Item(0).SelectSingleNode("PRODUCTTYPE").InnerText,"AES_KEY_PLACEHOLDER")));

                    // Text that does not convert to an integer throws here and reaches the outer
                    // catch, leaving status unset.
                    Int32 _productType = Convert.ToInt32(Library.DecriptAES(node.Item(0).SelectSingleNode("PRODUCTTYPE").InnerText, "AES_KEY_PLACEHOLDER"));

                    XmlElement hardwareKey = m.CreateElement("HARDWAREKEY");
                    hardwareKey.AppendChild((XmlNode)m.CreateTextNode(Library.DecriptAES(node.Item(0).SelectSingleNode("HARDWAREKEY").InnerText, "AES_KEY_PLACEHOLDER")));
                    string _hardwareKey = Library.DecriptAES(node.Item(0).SelectSingleNode("HARDWAREKEY").InnerText, "AES_KEY_PLACEHOLDER");
                    Licence.AppendChild((XmlNode)licenceKey);
                    Licence.AppendChild((XmlNode)companyName);
                    Licence.AppendChild((XmlNode)hardwareKey);
                    Licence.AppendChild((XmlNode)productType);

                    ROOT.AppendChild((XmlNode)Licence);

                    XmlElement _signature = m.CreateElement("SIGNATURE");

                    // A mismatch marks the licence Passive and appends a message. Only a match
                    // sets Active and fills hardwareKey and productType.
                    if (Library.DecriptAES(signature, "AES_KEY_PLACEHOLDER") != Licence.OuterXml)
                    {
                        licence.status = BackUp.App.Library.Types.DbType.Type.Passive;
                        error = error + "Lisans imzanız doğrulanamadı.";
                    }
                    else
                    {
                        licence.status = BackUp.App.Library.Types.DbType.Type.Active;
                        // Round-trips the key through a lower-case string; the Guid value itself
                        // is unchanged.
                        licence.licenceKey = Guid.Parse(licence.licenceKey.ToString().ToLower());
                        // hardwareKey is kept in its EncrptAES form, so the Settings code passes
                        // it through DecriptAES before using it as a key.
                        licence.hardwareKey = Library.EncrptAES(_hardwareKey, "AES_KEY_PLACEHOLDER");
                        licence.productType = BackUp.App.Library.Types.ProdutType.GetType(_productType); 
                    }
                     
                }

              
            }
            catch (Exception ex)
            {

                
                // Logged under the "BackUp.Service" source, then a generic message is appended to
                // error.
                System.Diagnostics.EventLog.WriteEntry("BackUp.Service", "Licence Control: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                error = error + "Bilinmeyen bir hata oluştu.";
            }

            return licence;
        }
    }

    public class ProductVersion
    {
        /// <summary>
        /// Posts the ID as JSON, for example {"ID":5}, to productversion/get under
        /// Settings.Secure_Url and returns the reply's result field as a string.
        /// </summary>
        public static string Get(int ID)
        {
            BackUp.App.Library.Data.PVersion pVersion = new PVersion();

            pVersion.ID = ID;

            BackUp.App.Library.Domain.Settings _Setting = BackUp.App.Library.Data.Settings.Settings.Get();

            return Library.Send(Newtonsoft.Json.JsonConvert.SerializeObject(pVersion), Settings.Settings.Secure_Url + "productversion/get", "POST", "application/json").result.ToString();
        }
    }

    public class PVersion
    {
        public int ID { get; set; }
    }

    public class Notification
    {
        /// <summary>
        /// Posts the hardware and licence keys as JSON to Secure_Url, using an empty URL when it is
        /// null. The reply comes back only through Api; the returned Notification is newly
        /// constructed.
        /// </summary>
        public static BackUp.App.Library.Domain.Notification Get(ref BackUp.App.Library.Domain.ApiResult Api, string HardwareKey, string LicenceKey, string Secure_Url)
        {
            BackUp.App.Library.Domain.Notification notification = new Domain.Notification();

            BackUp.App.Library.Domain.Credential credential = new Domain.Credential();

            credential.hardwareKey = HardwareKey;
            credential.licenceKey = LicenceKey;

            Api = Library.Send(Newtonsoft.Json.JsonConvert.SerializeObject(credential), Secure_Url == null ? "" : Secure_Url, "POST", "text/xml");


            return notification;
        }
    }
}
