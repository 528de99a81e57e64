/*
 * Plain model pairing an ERP code string with an integer version number.
 */
using System;

namespace VELTEVIK.WsErp.Models
{
    public class HubConnectionModel
    {
        public string ErpCode { get; set; }

        public int Version { get; set; }
    }
}
