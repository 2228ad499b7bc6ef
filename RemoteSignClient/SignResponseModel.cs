/*
 * Body that SignRequestService.SendSignResponseAsync serializes to JSON and posts to
 * /signresponse.
 */
namespace RemoteSignClient
{
    class SignResponseModel
    {
        public object Vkntckn { get; set; }
        public int KayitId { get; set; }
        public string SignedXml { get; set; }
    }
}
