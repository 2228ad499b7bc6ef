/*
 * Holds one pending request, filled per JSON array item by
 * SignRequestService.GetPendingRequestsAsync.
 */
namespace RemoteSignClient.Models
{
    public class SignRequestViewModel
    {
        public string VknTckn { get; set; }
        public string kayit_id { get; set; }
        public string musteri_sign_xml { get; set; }
    }
}
