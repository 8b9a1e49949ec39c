/*
 * Receipt data for one sale: the fiscal terminal, receipt number and sign, its time, the receipt's
 * QR link, and the amounts paid by card and cash.
 */
namespace Plugin.App.Models
{
    public class SaleResponseInfo
    {
        public string TerminalId { get; set; }
        public string ReceiptSeq { get; set; }
        public string FiscalSign { get; set; }

        /// <summary>yyyyMMddHHmmss</summary>
        public string DateTime { get; set; }

        public string QrCodeURL { get; set; }
        public decimal ReceivedCard { get; set; }
        public decimal ReceivedCash { get; set; }
    }
}
