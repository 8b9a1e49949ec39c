// Stand-in for Clients.Bellissimo, the client of the Bellissimo back office (a server): reads the menu items,
// a JSON array of products, from the address in its settings (a file path here). A missing or unreadable
// file throws, as a dead server would.
using System.Collections.Generic;
using System.IO;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using Newtonsoft.Json;

namespace Clients.Bellissimo
{
    public class MenuItemsClient : IMenuItemsClient
    {
        private readonly string _address;

        public MenuItemsClient(string address) => _address = address;

        public List<ProductDto> GetMenuItems() =>
            JsonConvert.DeserializeObject<List<ProductDto>>(File.ReadAllText(_address));
    }
}

namespace Clients.Bellissimo.Interfaces
{
    public interface IMenuItemsClient
    {
        List<ProductDto> GetMenuItems();
    }
}

namespace Clients.Bellissimo.Models
{
    public class ProductDto
    {
        public System.Guid Id { get; set; }
        public string PackageCode { get; set; }
    }
}
