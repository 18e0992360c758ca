/*
 * Builds a Microsoft.Extensions.Configuration view of one settings section by serializing that
 * section's JSON token and loading the text as a JSON stream.
 */
using System.IO;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvorix.Configuration
{
    public static class SettingsExtensions
    {
        public static  IConfiguration GetConfiguration(this ISettings settings, string sectionName)
        {

            // Wrapping the token under its section name keeps keys prefixed, so child "Conn" of
            // section "Db" reads as "Db:Conn".
            var json = new JObject
            {
                { sectionName, settings.GetValue<JToken>(sectionName, null) }
            };       
         
            var stream = new MemoryStream (Encoding.UTF8.GetBytes (json.ToString ()));
            return new ConfigurationBuilder ().AddJsonStream (stream).Build ();
        }
    }
}
