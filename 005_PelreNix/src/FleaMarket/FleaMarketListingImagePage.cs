/*
 * Listing image pages are numbered from 1, so the default value 0 matches no page.
 */
using PelreNix.Assessment;
using PelreNix.Assessment.ExternalApi;
using PelreNix.Battery;

namespace PelreNix.FleaMarket;

internal enum FleaMarketListingImagePage
{
    SpecOverview = 1,
    StorageBattery = 2,
    SingleCombined = 3,
}
