/*
 * Carries one instrument error condition and its detail, together with the customer and instrument
 * it concerns, as plain strings that nothing here computes or checks.
 */
namespace Brimerel.ICSCommon.Model.Signatures
{
    public class SignatureBroadcast
    {
        public string InstrumentSerialNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerCompanyName { get; set; }
        public string CustomerLocation { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public string InstrumentModel { get; set; }
        public string ErrorCondition { get; set; }
        public string ErrorDetail { get; set; }
    }
}
