// Stand-in written for this project that replaces the unserved Google.Apis.YouTube.v3 package.
// It names only the video insert (resumable upload) on top of Google.Apis, which runs the real
// upload protocol; no other YouTube resource or method is provided.
namespace Google.Apis.YouTube.v3 {
    using System.Collections.Generic;
    using System.IO;
    using Google.Apis.Services;
    using Google.Apis.Upload;
    using Google.Apis.Util;
    using Google.Apis.YouTube.v3.Data;

    public class YouTubeService : BaseClientService {
        public YouTubeService(Initializer initializer) : base(initializer) {
            Videos = new VideosResource(this);
        }

        public override string Name => "youtube";
        public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://www.googleapis.com/youtube/v3/");
        public override string BasePath => "youtube/v3/";
        public override IList<string> Features => new string[0];

        public virtual VideosResource Videos { get; }

        /// <summary>
        /// Only the upload scope is declared, unlike the library's Scope, which lists others too.
        /// </summary>
        public static class Scope {
            public const string YoutubeUpload = "https://www.googleapis.com/auth/youtube.upload";
        }
    }

    public class VideosResource {
        private readonly IClientService service;

        public VideosResource(IClientService service) {
            this.service = service;
        }

        public virtual InsertMediaUpload Insert(Video body, string part, Stream stream, string contentType) {
            return new InsertMediaUpload(service, body, part, stream, contentType);
        }

        public class InsertMediaUpload : ResumableUpload<Video, Video> {
            public InsertMediaUpload(IClientService service, Video body, string part, Stream stream, string contentType)
                : base(service, "/upload/youtube/v3/videos", "POST", stream, contentType) {
                Body = body;
                Part = part;
            }

            /// <summary>
            /// The library's insert also has optional query parameters, such as NotifySubscribers;
            /// here only Part is sent.
            /// </summary>
            [RequestParameter("part", RequestParameterType.Query)]
            public virtual string Part { get; private set; }
        }
    }
}
