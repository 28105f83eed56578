/*
 * Web API controller that relays the posted ApiPostData by POST to Program.Secure_Url joined with
 * the data's Url, and answers with the status of the reply.
 */
namespace BackUp.Service
{
    using BackUp.App.Library;
    using BackUp.App.Library.Domain;
    using BackUp.App.Library.Types;

    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    public class ValuesController : ApiController
    {
        [HttpPost]
        public ApiResult GetString(ApiPostData postdata )
        {
           
            ApiResult result = new ApiResult();
            result.status = Forward(postdata).status;
            return result;
        }

       


        public ApiResult Forward(ApiPostData data)
        {
            var sonuc = new ApiResult();
            try
            {             
                // Any exception from the relay is swallowed, and the ApiResult created above is
                // returned instead.
                sonuc = new ApiRequest().Rest<ApiResult>(data ,Program.Secure_Url + data.Url, HttpMethod.Post);

            }
            catch
            {
                
            }
            return sonuc;
        }

    }
}
