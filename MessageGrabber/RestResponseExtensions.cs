/*
 * Builds diagnostic strings from RestSharp responses for the exceptions thrown by
 * MessageGrabberTwitter. ToErrorString is an extension-method form of GetErrorString, which picks
 * one of two formats depending on whether the response carries an exception.
 */
using System.IO;
using RestSharp;

namespace MessageGrabber
{
    public static class RestResponseExtensions
    {
        public static string ToErrorString(this IRestResponse response)
        {
            return GetErrorString(response);
        }

        /// <summary>
        /// Parses the raw response Content with Json.NET, separately from RestSharp's own
        /// deserialization; the string reader is disposed afterwards.
        /// </summary>
        private static T Deserialize<T>(IRestResponse response) where T : new()
        {
            using (StringReader reader = new StringReader(response.Content))
            {
                Newtonsoft.Json.JsonSerializer deserializer = new Newtonsoft.Json.JsonSerializer();
                return deserializer.Deserialize<T>(new Newtonsoft.Json.JsonTextReader(reader));
            }
        }

        public static string GetErrorString(IRestResponse response)
        {
            // The two formats differ only in whether ErrorException appears. Formatting it uses
            // ToString, which includes the stack trace. Both formats embed the full response
            // Content, so messages can be long.
            if (response.ErrorException != null)
            {
                return string.Format("API failure occurred. apiCallStatus: {0}, error message: {1} and exception {2}. statusCode: {3} statusDescription: {4} content of response: {5}",
                    response.ResponseStatus,
                    response.ErrorMessage,
                    response.ErrorException,
                    response.StatusCode,
                    response.StatusDescription,
                    response.Content);
            }
            return string.Format("API failure occurred. apiCallStatus: {0} and error message: {1}. statusCode: {2} statusDescription: {3} content of response: {4}",
                response.ResponseStatus,
                response.ErrorMessage,
                response.StatusCode,
                response.StatusDescription,
                response.Content);
        }
    }
}
