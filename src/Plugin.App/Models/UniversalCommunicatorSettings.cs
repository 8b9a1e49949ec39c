/*
 * Settings for the Universal Communicator: the address its client is built with, plus the company
 * details, pin-pad and printer options that OrderConverter copies into every SaleRequest.
 */
namespace Plugin.App.Models
{
    public class UniversalCommunicatorSettings
    {
        public string Address { get; set; }
        public string CompanyName { get; set; }
        public string CompanyInn { get; set; }
        public string CompanyAddress { get; set; }
        public string ExtraInfo { get; set; }
        public bool UsePinPad { get; set; }
        public string PinPadType { get; set; }
        public int PrinterSize { get; set; }
    }
}
