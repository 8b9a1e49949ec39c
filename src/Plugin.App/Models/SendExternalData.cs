/*
 * A JSON string to attach to one order as external data, under a key that is fixed and read from
 * GeneralConstantsService.
 */
using System;
using Plugin.App.Services;

namespace Plugin.App.Models
{
    public class SendExternalData
    {
        public Guid Order { get; set; }

        public string Key => GeneralConstantsService.ExternalDataUCKey;

        public string ExternalData { get; set; }
    }
}
