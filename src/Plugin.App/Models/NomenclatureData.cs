/*
 * A saved catalogue snapshot: the product list with the time it was taken.
 */
using System;
using System.Collections.Generic;
using Clients.Bellissimo.Models;

namespace Plugin.App.Models
{
    public class NomenclatureData
    {
        public DateTimeOffset UpdateAt { get; set; }
        public List<ProductDto> Data { get; set; }
    }
}
