using Google.Apis.Auth.OAuth2;

namespace QuaroTia.Models.MediaInfo
{
    /// <summary>
    /// OAuthの認可コード受信。The package's receiver opens the browser and takes the code on a
    /// loopback redirect.
    /// </summary>
    class AccessCodeReceiver : LocalServerCodeReceiver
    {
    }
}
