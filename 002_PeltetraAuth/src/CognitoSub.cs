/*
 * Looks up the signed-in user's subject identifier by POSTing the access token as a Bearer header
 * to the userinfo endpoint stored by PeltetraAuth.InitializeOauth, then reading the sub property
 * from the JSON reply.
 */
using System.Text;
using System.Text.Json;

namespace Peltetra.Auth;

public static class CognitoSub
{
    public static async Task<string> GetCognitoSubAsync(HttpClient client, string accessToken)
    {
        var userinfoEndpoint = PeltetraAuth.GetUserInfoEndpoint();

        var request = new HttpRequestMessage(HttpMethod.Post, userinfoEndpoint);
        request.Headers.Add("Authorization", $"Bearer {accessToken}");
        var response = await client.SendAsync(request);

        // A non-success status throws HttpRequestException.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"認証APIの取得に失敗しました: {response.StatusCode}");
        }

        var responseBodyJson = await response.Content.ReadAsStringAsync();

        using var doc = JsonDocument.Parse(responseBodyJson);
        var root = doc.RootElement;

        if (root.TryGetProperty("sub", out var subElement))
        {
            var sub = subElement.GetString();
            return sub!;
        }

        // Reached when a successful reply has no sub property, so the caller gets null.
        return null!;
    }
}
