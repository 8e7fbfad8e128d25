/*
 * Sends JSON requests to the game server through the shared HttpClient held in GlobalCache, using
 * web-style JSON options for both request bodies and responses. Failures are passed to Mrezna,
 * which turns them into ExceptionJamb. Network-type failures are logged and given a localized
 * no-connection message, while other failures keep their own message. PostaviToken sets the Bearer
 * header on the client's default headers, so the token goes out with every later request on that
 * instance. Methods that return HttpResponseMessage leave the status check to the caller, while
 * the typed ones call EnsureSuccessStatusCode before reading JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Businnes;
using Common;
using Common.Exceptions;

namespace Businnes.Service;

internal static class Api
{
    /// <summary>
    /// Read anew on every use, so whichever client GlobalCache holds at call time is the one used
    /// and the one PostaviToken changes.
    /// </summary>
    static HttpClient Http => GlobalCache.Instance.httpClient;
    /// <summary>
    /// Only network-type errors are logged here and get the localized text; the literal is the
    /// fallback when localization returns null.
    /// </summary>
    static ExceptionJamb Mrezna(Exception ex)
    {
        if(JeMrezna(ex))
        {
            Dnevnik.Greska(ex, nameof(Mrezna));
            return new ExceptionJamb(Lokalizacija.GetString("MsgNemaVeze") ?? "Nema veze sa serverom. Pokušaj ponovo.");
        }

        return new ExceptionJamb(ex.Message);
    }

    static bool JeMrezna(Exception ex)
    {
        // Walks the whole InnerException chain, so a wrapper exception around a SocketException
        // still counts as a network error; TaskCanceledException also covers HttpClient timeouts.
        for(Exception? e = ex; e != null; e = e.InnerException)
        {
            if(e is HttpRequestException or SocketException or TaskCanceledException or OperationCanceledException or System.IO.IOException)
            {
                return true;
            }
        }
        return false;
    }

    // Pristupna oznaka prebacena s prijavom, salje se uz svaki zahtjev
    internal static string? Token { get; private set; }

    /// <summary>
    /// Web defaults give camelCase names, case-insensitive property matching and numbers read from
    /// JSON strings.
    /// </summary>
    static readonly JsonSerializerOptions jsonOptions = new(JsonSerializerDefaults.Web);

    internal static void PostaviToken(string token)
    {
        Token = token;
        // With no client yet only Token is stored, and this code does not apply the header later.
        if(Http != null)
        {
            // A null or empty token removes the Authorization header rather than sending an empty
            // Bearer value.
            Http.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue("Bearer", token);
        }
    }

    internal static void PokupiTokenIzOdgovora(HttpResponseMessage? response)
    {
        if(response != null && response.Headers.TryGetValues("X-Yamb-Token", out var vrijednosti))
        {
            foreach(var t in vrijednosti)
            {
                PostaviToken(t);
                // Only the first header value is used.
                break;
            }
        }
    }

    internal static async Task<T?> GetJson<T>(string path)
    {
        try
        {
            var response = await Http.GetAsync(path).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await ReadJson<T>(response).ConfigureAwait(false);
        }
        catch(ExceptionJamb)
        {
            // Passed through as is so Mrezna does not wrap it again. A non-success status throws
            // HttpRequestException, which JeMrezna counts as network, so for example a 404 reaches
            // the user as the no-connection message.
            throw;
        }
        catch(Exception ex)
        {
            throw Mrezna(ex);
        }
    }

    internal static async Task<HttpResponseMessage> GetResponse(string path)
    {
        try
        {
            // The response comes back whatever its status, and only transport failures are
            // converted.
            return await Http.GetAsync(path).ConfigureAwait(false);
        }
        catch(Exception ex)
        {
            throw Mrezna(ex);
        }
    }

    internal static async Task<HttpResponseMessage> PostJson(string path, object body)
    {
        try
        {
            return await Http.PostAsync(path, ToContent(body)).ConfigureAwait(false);
        }
        catch(Exception ex)
        {
            throw Mrezna(ex);
        }
    }

    internal static async Task<T?> PostJson<T>(string path, object body)
    {
        var response = await PostJson(path, body).ConfigureAwait(false);
        // This exception is thrown outside PostJson's try, so it reaches the caller as a plain
        // HttpRequestException.
        response.EnsureSuccessStatusCode();
        return await ReadJson<T>(response).ConfigureAwait(false);
    }

    internal static async Task<T?> PutJson<T>(string path, object body)
    {
        try
        {
            var response = await Http.PutAsync(path, ToContent(body)).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await ReadJson<T>(response).ConfigureAwait(false);
        }
        catch(ExceptionJamb)
        {
            throw;
        }
        catch(Exception ex)
        {
            throw Mrezna(ex);
        }
    }

    internal static async Task<HttpResponseMessage> PutJsonRaw(string path, object body)
    {
        try
        {
            return await Http.PutAsync(path, ToContent(body)).ConfigureAwait(false);
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(PutJsonRaw));
            // Logs the error and returns null instead of throwing, so callers must check for null.
            return null;
        }
    }

    internal static async Task Delete(string path)
    {
        // There is no wrapping here, so any failure reaches the caller unchanged.
        var response = await Http.DeleteAsync(path).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }

    internal static async Task<T?> ReadJson<T>(HttpResponseMessage response)
    {
        // Reads the whole body as a string first. An empty body makes the deserializer throw, and
        // a literal "null" body yields the default value.
        return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), jsonOptions);
    }

    static StringContent ToContent(object body)
    {
        // Uses the same options as reading, so request bodies go out with camelCase property
        // names.
        return new StringContent(JsonSerializer.Serialize(body, jsonOptions), Encoding.UTF8, "application/json");
    }
}

internal record MyDataDto(int Tokens, DateTime? PremiumTo, System.Collections.Generic.List<int> LicniRezultat, string Email);
internal record CreatedGameDto(int GameId);
