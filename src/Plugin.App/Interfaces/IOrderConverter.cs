using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;

namespace Plugin.App.Interfaces
{
    public interface IOrderConverter
    {
        /// <param name="reloadOrder">Read the order anew from iikoFront first; <paramref name="order"/> is then the fresh one.</param>
        SaleRequest GetSaleRequest(ref IOrder order, bool reloadOrder);
    }
}
