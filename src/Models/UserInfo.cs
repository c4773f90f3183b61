/*
 * Holds basic user identity fields, all defaulting to empty strings, which the string constructor
 * fills from a JSON claims object.
 */
using Newtonsoft.Json.Linq;

namespace RenveTec.Models
{
    public class UserInfo
    {
        public string SGID { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string FullName { get; set; } = "";
        public string Email { get; set; } = "";

        public UserInfo()
        { }

        public UserInfo(string json)
        {
            JObject claims = JObject.Parse(json);
            // A claim that is absent from the JSON leaves its property null rather than empty.
            this.SGID = (string)claims["stGoSGI"];
            this.FirstName = (string)claims["given_name"];
            this.LastName = (string)claims["family_name"];
            this.FullName = (string)claims["name"];
            this.Email = (string)claims["email"];
        }
    }
}
