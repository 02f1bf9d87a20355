// Stand-in for the vendor's vxInventory library, which no registry serves.
// It builds the rest of the usage-report query; the report server itself is not reachable here.
using System;

namespace vxInventory
{
    public class Inventory_Standard
    {
        private readonly string _note;

        public Inventory_Standard(string note)
        {
            _note = note;
        }

        /// <summary>The query parameters that follow "eventCode=...", starting with '&amp;'.</summary>
        public string getAdditionalParamsForGetMethod()
        {
            return "&eventNote=" + Uri.EscapeDataString(_note ?? "");
        }
    }
}
