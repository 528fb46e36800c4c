/*
 * Holds four read-only, shared sliding-expiration spans: one hour, ten minutes, twenty seconds and
 * twenty-four hours.
 */
namespace Galrinia.Caches
{
    using System;

    public static class SlidingExpirationDefinition
    {
        public static readonly TimeSpan ChannelVideoListSlidingExpiration = TimeSpan.FromHours(1);
        public static readonly TimeSpan MicroVideoListSlidingExpiration = TimeSpan.FromMinutes(10);
        public static readonly TimeSpan MediaListConnectSlidingExpiration = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan MediaDetailSlidingExpiration = TimeSpan.FromHours(24);
    }
}
