// Stand-in for UniversalCommunicatorClientLibrary, the client of the Universal Communicator that drives
// the fiscal module (a device): the interface and models as called, and a plain client that keeps the
// fiscal shift itself: open and close fail when the shift is already so, a refund needs an open shift.
using System.Collections.Generic;
using UniversalCommunicatorClientLibrary.Models;

namespace UniversalCommunicatorClientLibrary
{
    public interface IUniversalCommunicatorClient
    {
        bool Refund(RefundSaleRequest request);
        bool OpenZReport();
        bool CloseZReport();
    }

    public class UniversalCommunicatorClient : IUniversalCommunicatorClient
    {
        private bool _shiftOpen;

        public UniversalCommunicatorClient(string address) => Address = address;

        public string Address { get; }

        public bool Refund(RefundSaleRequest request) => _shiftOpen;

        public bool OpenZReport() => !_shiftOpen && (_shiftOpen = true);

        public bool CloseZReport() => _shiftOpen && !(_shiftOpen = false);
    }
}

namespace UniversalCommunicatorClientLibrary.Models
{
    public class SaleRequest
    {
        public string CompanyName { get; set; }
        public string CompanyInn { get; set; }
        public string CompanyAddress { get; set; }
        public string ExtraInfo { get; set; }
        public string StaffName { get; set; }
        public bool UsePinPad { get; set; }
        public string PinPadType { get; set; }
        public int PrinterSize { get; set; }
        public SaleParams SaleParams { get; set; }
    }

    public class RefundSaleRequest : SaleRequest
    {
        public RefundInformation Information { get; set; }
    }

    public class RefundInformation
    {
        public string TerminalId { get; set; }
        public string ReceiptSeq { get; set; }
        public string FiscalSign { get; set; }
        public string DateTime { get; set; }
    }

    public class SaleParams
    {
        public List<SaleItem> Items { get; set; }
        public decimal ReceivedCard { get; set; }
        public decimal ReceivedCash { get; set; }
    }

    public class SaleItem
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public string PackageCode { get; set; }
    }
}
