/*
 * Turns request bodies into JSON text for RestSharp using DataContractJsonSerializer, decoding the
 * written bytes as UTF-8.
 */
using RestSharp.Serializers;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ObsaDex.CloudServices.Api
{
    public class RestSharpDataContractJsonSerializer : ISerializer
    {
        public RestSharpDataContractJsonSerializer()
        {
            ContentType = "application/json";
        }

        public string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                // Built from the runtime type of obj, so a subclass is written with its own data
                // contract.
                var serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(stream, obj);
                var bytes = stream.ToArray();
                stream.Close();

                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }

        public string ContentType { get; set; }
        /// <summary>
        /// DateFormat, RootElement and Namespace are only stored; Serialize reads none of them.
        /// </summary>
        public string DateFormat { get; set; }
        public string RootElement { get; set; }
        public string Namespace { get; set; }
    }
}
