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

        /// <summary>
        /// Reads identity claims from a JSON payload; a missing key leaves that property null, not
        /// "", replacing the default.
        /// </summary>
        public UserInfo(string json)
        {
            JObject joRes = JObject.Parse(json);
            this.SGID = (string)joRes["stGoSGI"];
            this.FirstName = (string)joRes["given_name"];
            this.LastName = (string)joRes["family_name"];
            this.FullName = (string)joRes["name"];
            this.Email = (string)joRes["email"];
        }
    }
}
