using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

public class WebSocketHelper
{
    private readonly string _uri;
    private ConcurrentDictionary<string, ClientWebSocket> _sockets = new ConcurrentDictionary<string, ClientWebSocket>();

    public WebSocketHelper(string uri)
    {
        _uri = uri;
    }

    /// <summary>
    /// A serial is added to the map only after connect and the first send succeed, so a failed
    /// attempt leaves nothing behind and can be retried.
    /// </summary>
    public async Task ConnectAsync(string serialNumber)
    {
        // This check and the later store are not atomic; two concurrent calls for one serial can
        // both connect, and the later one keeps the first socket and disposes its own.
        if (_sockets.ContainsKey(serialNumber))
            return;  // zaten bağlıysa tekrar bağlanma

        var ws = new ClientWebSocket();
        try
        {
            await ws.ConnectAsync(new Uri(_uri), CancellationToken.None);

            byte[] data = Encoding.UTF8.GetBytes(serialNumber);
            await ws.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch
        {
            ws.Dispose();
            throw;
        }

        if (!_sockets.TryAdd(serialNumber, ws))
            ws.Dispose();
    }

    public void Disconnect(string serialNumber)
    {
        if (_sockets.TryRemove(serialNumber, out var ws))
        {
            ws.Abort();
            ws.Dispose();
        }
    }

    public void DisconnectAll()
    {
        // Enumerating a ConcurrentDictionary while removing from it is allowed and does not throw.
        foreach (var kvp in _sockets)
        {
            Disconnect(kvp.Key);
        }
    }

    public bool IsConnected(string serialNumber)
    {
        return _sockets.ContainsKey(serialNumber);
    }
}
