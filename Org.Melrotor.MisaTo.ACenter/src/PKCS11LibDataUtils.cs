/*
 * Turns a list of PKCS11LibData into one Base64 string of XML and back, so the whole list can be
 * stored as a single text value. Both directions catch every exception, log its message with a
 * timestamp through LogReg, and return a neutral value instead of throwing.
 */
using Org.Melrotor.MisaTo.PKCS11_proxy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Org.Melrotor.MisaTo.ACenter
{
    //Métodos usados para almacenar los datos de las librerías pkcs11
    [Serializable()]
    public class PKCS11LibDataUtils
    {
        /// <summary>
        /// Returns "" when serialization fails, so callers cannot tell a failure apart from any
        /// other empty result.
        /// </summary>
        public static string MySerialize(List<PKCS11LibData> libs)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(List<PKCS11LibData>));
                xs.Serialize(ms, libs);
                // ToArray copies the whole written buffer, whatever the stream position is after
                // Serialize.
                return Convert.ToBase64String( ms.ToArray() );
            }
            catch (Exception e)
            {
                LogReg.Log(DateTime.Now.ToString() + " : " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Null, invalid Base64 or an empty string (which decodes to zero bytes and fails XML
        /// parsing) all end in the catch and give an empty list.
        /// </summary>
        public static List<PKCS11LibData> MyDeSerialize(string valor)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<PKCS11LibData>));
                return (List<PKCS11LibData>)xs.Deserialize(new MemoryStream(Convert.FromBase64String(valor)));
            }
            catch (Exception e)
            {
                LogReg.Log(DateTime.Now.ToString() + " : " + e.Message);
                return new List<PKCS11LibData>();
            }
        }
    }
    
}
