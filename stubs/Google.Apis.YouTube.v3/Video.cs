// Stand-in written for this project that replaces the unserved Google.Apis.YouTube.v3 package.
// These are only the video fields the upload sends and reads back; all other fields of the
// YouTube video resource are left out.
namespace Google.Apis.YouTube.v3.Data {
    using System.Collections.Generic;
    using Google.Apis.Requests;
    using Newtonsoft.Json;

    public class Video : IDirectResponseSchema {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("snippet")]
        public virtual VideoSnippet Snippet { get; set; }

        [JsonProperty("status")]
        public virtual VideoStatus Status { get; set; }

        [JsonProperty("etag")]
        public virtual string ETag { get; set; }
    }

    public class VideoSnippet {
        [JsonProperty("title")]
        public virtual string Title { get; set; }

        [JsonProperty("description")]
        public virtual string Description { get; set; }

        [JsonProperty("tags")]
        public virtual IList<string> Tags { get; set; }

        [JsonProperty("categoryId")]
        public virtual string CategoryId { get; set; }
    }

    public class VideoStatus {
        [JsonProperty("privacyStatus")]
        public virtual string PrivacyStatus { get; set; }
    }
}
