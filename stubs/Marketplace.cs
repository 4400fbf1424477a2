// Stand-ins for the phone's store: the licence (Microsoft.Phone.Marketplace) and the store page
// (Microsoft.Phone.Tasks). No store is reachable from the desktop, so the licence answers unpaid
// (trial) unless a test's own call sets it to purchased, and the store page only says on
// standard output that it was asked for.
using System;

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        static bool purchased;

        /// <summary>
        /// For tests only: nothing in the game or its start calls this.
        /// </summary>
        public static void SetPurchasedForTest(bool value)
        {
            purchased = value;
        }

        public bool IsTrial()
        {
            return !purchased;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("Store page: the store page for this game was asked for.");
        }
    }
}
