/*
 * Runs Discord's OAuth authorization-code flow through a local HTTP listener. CheckAuth stores the
 * client ID, makes a fresh random state and a new result task, starts an HttpListener on localhost
 * port 54321 with a background thread, and opens the authorize URL in the browser. The browser's
 * redirect lands in HandleRequest, which checks the state, then an error, then the code. A success
 * or refusal settles the task that AwaitAuthCode returns and stops the listener. AwaitAuthCode
 * must be called after CheckAuth, since CheckAuth replaces the task.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Application = UnityEngine.Application;

namespace Diomedes.Client.Networking.Discord;

public class DiscordAuthenticator
{
    private ILogger _logger = DiomedesPlugin.SetupLogging<DiscordAuthenticator>();
    private HttpListener? _listener;
    private Thread? _listenerThread;
    private string? _clientID;
    private string _state = string.Empty;
    private TaskCompletionSource<string> _authCode = new();

    public DiscordAuthenticator()
    {
        _logger.Information("Discord auth is waiting!");
    }
    
    public void CheckAuth(string clientID)
    {
        if (string.IsNullOrEmpty(clientID))
        {
            // An empty client ID makes this return without starting a listener, so the task from a
            // later AwaitAuthCode never completes from this call.
            _logger.Error("clientID is null or empty, the server probably doesn't support discord auth, but it got ran anyway!?");
            return;
        }
        _clientID = clientID;
        // A new 32-hex-digit state per call means a redirect from an earlier attempt fails the
        // state check.
        _state = Guid.NewGuid().ToString("N");
        _authCode = new TaskCompletionSource<string>();
        StartListener();
    }
    
    private string GetDiscordOAuthUrl(string clientID)
    {
        // The redirect must match the listener prefix below exactly, and it is escaped to sit
        // inside the query string.
        var redirectUri = Uri.EscapeDataString("http://localhost:54321/discordAuth");
        var scope = "identify";

        // Discord returns the state unchanged on the redirect, which HandleRequest compares
        // against _state.
        return $"https://discord.com/api/oauth2/authorize?client_id={clientID}&redirect_uri={redirectUri}&response_type=code&scope={scope}&state={_state}";
    }
    
    private void StartListener()
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add("http://localhost:54321/");
        _listener.Start();

        // A background thread does not keep the process alive, and GetContext blocks it until a
        // request arrives.
        _listenerThread = new Thread(ListenLoop) { IsBackground = true };
        _listenerThread.Start();
        
        _logger.Information("Opening OAuth URL, waiting for auth code...");
        var url = GetDiscordOAuthUrl(_clientID);
        _logger.Information(url);
        Application.OpenURL(url);
    }

    private void ListenLoop()
    {
        while (_listener!.IsListening)
        {
            try
            {
                var context = _listener.GetContext();
                HandleRequest(context);
            }
            catch (ThreadAbortException)
            {
                break;
            }
            catch (Exception e)
            {
                _logger.Error("An exception occured while handling a http response! \n{Exception}\n", e);
                PrintErrorDebugInfo();
            }
        }
    }

    private void PrintErrorDebugInfo()
    {
        _logger.Error("Additional Discord Auth Debug Info:\n ClientID: {ClientID}\n Full URL: {FullURL}", _clientID, GetDiscordOAuthUrl(_clientID!));
    }

    private string FormatHTTPResponse(string title, string body)
    {
        return $"<html><body><h2>{title}</h2><p>{body}</p></body></html>";
    }

    private void SendHTTPResponse(HttpListenerContext context, string response)
    {
        var buffer = Encoding.UTF8.GetBytes(response);
        // The content length is set before writing, and closing the output stream completes the
        // response.
        context.Response.ContentLength64 = buffer.Length;
        context.Response.OutputStream.Write(buffer, 0, buffer.Length);
        context.Response.OutputStream.Close();
    }

    private void HandleRequest(HttpListenerContext context)
    {
        // the state we sent along proves that the redirect comes from our own authorization request
        if (context.Request.QueryString["state"] != _state)
        {
            SendHTTPResponse(context, FormatHTTPResponse("fail!", "this request doesn't belong to the game's discord login!"));
            _logger.Error("HTTP Response didn't have the expected 'state' in the query string!");
            return;
        }

        var error = context.Request.QueryString["error"];
        if (!string.IsNullOrEmpty(error))
        {
            SendHTTPResponse(context, FormatHTTPResponse("fail!", $"discord didn't authorize the login: {error}"));
            _logger.Error("Discord refused the authorization: {Error}", error);
            // A refusal faults the task, so the awaiting login code gets an exception instead of a
            // code.
            _authCode.TrySetException(new InvalidOperationException($"Discord refused the authorization: {error}"));
            StopListener();
            return;
        }

        var code = context.Request.QueryString["code"];
        if (string.IsNullOrEmpty(code))
        {
            // A missing code leaves the listener running and the task pending, so a later redirect
            // can still succeed.
            SendHTTPResponse(context, FormatHTTPResponse("fail!", "http request didn't contain 'code' in the query string! unable to authenticate with discord because of this, try restart the game?"));
            _logger.Error("HTTP Response didn't have 'code' in the query string!");
            PrintErrorDebugInfo();
            return;
        }

        SendHTTPResponse(context, FormatHTTPResponse("success", "you can close this tab now"));
        
        _logger.Information("Got discord auth code!");
        // TrySetResult makes a second redirect with a code harmless once the first has completed
        // the task.
        _authCode.TrySetResult(code);

        StopListener();
    }

    public Task<string> AwaitAuthCode()
    {
        return _authCode.Task;
    }

    private void StopListener()
    {
        _logger.Debug("Stopping http listener");
        _listener!.Stop();
        _listenerThread!.Abort();
    }
}
