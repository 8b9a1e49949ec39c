/*
 * Contract of the fiscal service: keep and read an order's fiscal receipt data, build printable
 * documents from it, refund an order, and open or close the fiscal shift.
 */
using System;
using Plugin.App.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;

namespace Plugin.App.Interfaces
{
    public interface IFiscalizationService
    {
        SaleResponseInfo GetFiscalInfo(Guid orderId);
        void AddFiscalInfo(SendExternalData info);
        Document GetFiscalData(SaleResponseInfo fiscalData, string cashNumber);
        Document GetFeedbackQR(string orderId, string organizationId);
        bool TryRefundOrder(ref IOrder order);
        bool CloseFiscalSession();
        bool OpenFiscalSession();
    }
}
