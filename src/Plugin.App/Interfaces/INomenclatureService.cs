/*
 * Contract for the product catalogue: look up products by id, one or many, reload the catalogue,
 * and start or stop its upkeep.
 */
using System;
using System.Collections.Generic;
using Clients.Bellissimo.Models;

namespace Plugin.App.Interfaces
{
    public interface INomenclatureService
    {
        ProductDto GetProduct(Guid productId);
        List<ProductDto> GetProduct(List<Guid> productIds);
        ProductDto GetProductTest();
        bool UpdateNomenclature();
        void Start();
        void Stop();
    }
}
