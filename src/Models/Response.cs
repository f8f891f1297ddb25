/*
 * Maps the JSON reply of the first login request; Session.Login accepts it when status equals "ok"
 * ignoring case, for example "OK", and then reads response.sessionId.
 */
using Newtonsoft.Json;

namespace MisKuentas.Models
{
    public class ResponseModel
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "msg")]
        public string Msg { get; set; }

        [JsonProperty(PropertyName = "response")]
        public InnerResponseModel Response { get; set; }
    }


    public class InnerResponseModel
    {
        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }
    }
}
