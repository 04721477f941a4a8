/*
 * Extension helpers for URL-safe Base64, DataContract JSON round trips, Persian digits, URL
 * checks, download file paths and a device report. The report is built in steps.
 * GetDeviceInfoString first writes a DeviceInfo's public properties into an XML document through
 * AddToXml. StringDeflate then compresses that text, and UrlBase64Encode turns the bytes into text
 * that can be placed in a URL.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using XamarinFormsApp;

#pragma warning disable 8600
#pragma warning disable 8601
#pragma warning disable 8618
#pragma warning disable 8604
#pragma warning disable 8603
#pragma warning disable 1591

namespace Helper
{
    static class Base64
    {
        private const char base64Character62 = '+';
        private const char base64UrlCharacter62 = '-';
        private const char base64Character63 = '/';
        private const char base64UrlCharacter63 = '_';
        private const char base64PadCharacter = '=';

        /// <summary>
        /// Produces unpadded base64url: standard Base64 is cut at the first '=', then '+' becomes
        /// '-' and '/' becomes '_'. Example: bytes 0xFB 0xFF encode as "+/8=", which becomes "-_8".
        /// </summary>
        internal static string UrlBase64Encode(this byte[] inArray) {
            if (inArray == null)
            {
                throw new ArgumentNullException(nameof (inArray));
            }
            string str = Convert.ToBase64String(inArray, 0, inArray.Length);
            return str.Split(new char[] { base64PadCharacter })[0].Replace(base64Character62, base64UrlCharacter62).Replace(base64Character63, base64UrlCharacter63);
        }
    }

    static class Json
    {
        /// <summary>
        /// The serializer is built from the runtime type of value, not T, so a derived object
        /// passed as its base still writes its own members; a null value throws at GetType.
        /// </summary>
        internal static string Serialize<T>(this T value)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(value.GetType());
                serializer.WriteObject(stream, value);
                var result = stream.ToArray();
                return Encoding.UTF8.GetString(result);
            }
        }
        /// <summary>
        /// T must have a public parameterless constructor, because a throwaway instance is created
        /// only to get the type for the serializer.
        /// </summary>
        internal static T Deserialize<T>(this string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var result = System.Activator.CreateInstance<T>();
                var serializer = new DataContractJsonSerializer(result.GetType());
                return (T)serializer.ReadObject(stream);
            }
        }
        /// <summary>
        /// Any exception from Deserialize is swallowed and yields false, leaving result as it was.
        /// </summary>
        internal static bool TryDeserialize<T>(this string json, ref T result)
        {
            try
            {
                result = json.Deserialize<T>();
                return true;
            }
            catch { }
            return false;
        }
    }

    static class Misc
    {
        /// <summary>
        /// Example: 305 becomes "۳۰۵".
        /// </summary>
        internal static string ToPersianNumber(this int value)
        {
            return value.ToString().ToPersianNumber();
        }

        /// <summary>
        /// Each ASCII digit is replaced by the Extended Arabic-Indic digit at the same index in
        /// persianDigits, and other characters are left unchanged; a null text throws at Replace.
        /// </summary>
        internal static string ToPersianNumber(this string text)
        {
            string result = text;
            string persianDigits = "۰۱۲۳۴۵۶۷۸۹";
            string digits = "0123456789";
            for (int i = 0; i < digits.Length; i++)
                result = result.Replace(digits[i], persianDigits[i]);
            return result;
        }

        internal static bool IsValidHttpFileUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            if (url.Length < 12)
                return false;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Path.Combine throws on a null part, and an absolute later part discards the parts before
        /// it.
        /// </summary>
        internal static string GetVideoFile(string productId, string videoGuid)
        {
            return Path.Combine(App.DownloadDirectory, productId, videoGuid);
        }

        /// <summary>
        /// The XML has a single root, deviceInfoCollection, with one child element per DeviceInfo
        /// property, such as DeviceId.
        /// </summary>
        internal static string GetDeviceInfoString(DeviceInfo deviceInfo)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
            XmlElement node = doc.CreateElement("deviceInfoCollection");
            doc.AppendChild(node);
            AddToXml(doc, node, deviceInfo);
            // DeflateStream writes raw DEFLATE with no zlib or gzip header, so a reader must
            // base64url-decode the text and then raw-inflate it.
            return StringDeflate(doc.OuterXml).UrlBase64Encode();
        }

        /// <summary>
        /// Properties are read from typeof(T), not instance.GetType(). Each becomes an element
        /// named after the property, holding its ToString text, or empty text when the value is
        /// null.
        /// </summary>
        private static void AddToXml<T>(XmlDocument doc, XmlNode node, T instance)
        {
            if(instance == null)
                throw new ArgumentNullException(nameof(instance));
            Type type = typeof(T);
            foreach (var propertyInfo in type.GetProperties())
            {
                var name = propertyInfo.Name;
                var value = propertyInfo.GetValue(instance, null);
                XmlElement element = doc.CreateElement(name);
                element.InnerText = value == null ? string.Empty : value.ToString();
                node.AppendChild(element);
            }
        }

        /// <summary>
        /// The text is encoded as ASCII, so each non-ASCII character becomes '?' before
        /// compression.
        /// </summary>
        internal static byte[] StringDeflate(string text)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (DeflateStream zipStream = new DeflateStream(stream, CompressionMode.Compress))
                {
                    using (var sw = new StreamWriter(zipStream, Encoding.ASCII))
                    {
                        sw.Write(text);
                    };
                    // Runs only after the writer's block has disposed the writer and the
                    // DeflateStream, which flushes the final compressed block; read earlier, the
                    // data would be cut short. ToArray still works on the closed MemoryStream.
                    return stream.ToArray();
                }
            }
        }
    }
}
