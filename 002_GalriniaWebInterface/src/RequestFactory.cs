/*
 * Maps a media type string to the matching tag or list request. Channel names produce channel
 * requests and micro-video names produce micro-video requests. Any other string, including null,
 * produces null.
 */
namespace Galrinia.WebInterface
{
    public class RequestFactory
    {
        public class ChannelType
        {
            public const string Movie = "movie";
            public const string TV = "tv";
            public const string Cartoon = "cartoon";
            public const string Variety = "variety";

            /// <summary>
            /// Matching is exact and case-sensitive, and a null type falls through the switch to
            /// false.
            /// </summary>
            public static bool Test(string type)
            {
                switch (type)
                {
                    case Movie:
                    case TV:
                    case Cartoon:
                    case Variety:
                        return true;
                }
                return false;
            }
        }

        public class MicroVideoType
        {
            public const string Entertainments = "entertainments";
            public const string Sport = "sport";

            public static bool Test(string type)
            {
                switch (type)
                {
                    case Entertainments:
                    case Sport:
                        return true;
                }
                return false;
            }
        }

        public static MediaTagRequestArgs CreateMediaTagRequest(string type)
        {
            MediaTagRequestArgs request = null;
            // The two sets of names do not overlap, so checking channel names first does not
            // change the result.
            if (ChannelType.Test(type))
            {
                request = new ChannelTagRequestArgs(type);
            }
            else if (MicroVideoType.Test(type))
            {
                request = new MicroVideoTagRequestArgs(type);
            }
            return request;
        }

        public static MediaListRequestArgs CreateMeidaListRequest(string type)
        {
            MediaListRequestArgs request = null;

            if (ChannelType.Test(type))
            {
                request = new ChannelVideoListRequestArgs();
                // Replaces the constructor's default type with the requested one. For example,
                // "tv" gives a channel list with type=tv.
                request.MediaType = type;
            }
            else if (MicroVideoType.Test(type))
            {
                request = new MicroVideoListRequestArgs();
                request.MediaType = type;
            }
            // Returns null for an unrecognised type.
            return request;
        }
    }
}
