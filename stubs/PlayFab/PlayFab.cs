// Stand-in for the PlayFab SDK: the code only names its namespaces (PlayFab, PlayFab.ClientModels).
namespace PlayFab
{
    public static class PlayFabSettings {}
}

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Empty here; the SDK's LoginResult carries data such as PlayFabId and SessionTicket.
    /// </summary>
    public class LoginResult {}
}
