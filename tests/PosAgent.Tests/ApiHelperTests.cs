/*
 * Checks how ApiHelper.RequestAsync turns an HTTP status and body into a result. AnswerOnce points
 * it at an HttpListener on a free loopback port that answers one request with a set status and
 * body. The cases are a 200 with a success code or with no code, a 200 carrying an error code, and
 * an empty body under a 404.
 */
using System.Net;
using System.Text;
using PosAgent.Core.Utils;
using Xunit;

namespace PosAgent.Tests;

public class ApiHelperTests
{
    /// <summary>Answers one request on a free loopback port with the given status and body.</summary>
    private static async Task<T> AnswerOnce<T>(int status, string body, Func<string, Task<T>> call)
    {
        var listener = new HttpListener();
        int port = TestPorts.Free();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The serve task handles exactly one GetContextAsync, so each call under test gets a
        // single canned reply.
        var serve = Task.Run(async () =>
        {
            var ctx = await listener.GetContextAsync();
            ctx.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        });
        // The serve task is awaited before Stop, so the reply has been fully written and the
        // listener has ended before the next test takes a port.
        try { return await call($"http://127.0.0.1:{port}/v0/x"); }
        finally { await serve; listener.Stop(); }
    }

    private class Shop { public string ShopCode { get; set; } }

    [Fact]
    public async Task Http200WithCode200OrNoCodeIsSuccessAndReadsData()
    {
        // Both body shapes are expected to parse: a wrapper whose data holds the object, and the
        // bare object when no code is given.
        var withCode = await AnswerOnce(200, "{\"code\":\"200\",\"data\":{\"shopCode\":\"S1\"}}",
            url => ApiHelper.RequestAsync<Shop>(url, "", "GET", "", new Dictionary<string, string>()));
        Assert.True(withCode.IsSuccess);
        Assert.Equal("S1", withCode.Data.ShopCode);

        var noCode = await AnswerOnce(200, "{\"shopCode\":\"S2\"}",
            url => ApiHelper.RequestAsync<Shop>(url, "", "GET", "", new Dictionary<string, string>()));
        Assert.True(noCode.IsSuccess);
        Assert.Equal("S2", noCode.Data.ShopCode);
    }

    [Fact]
    public async Task Http200WithErrorCodeFailsWithTranslatedMessage()
    {
        var result = await AnswerOnce(200, "{\"code\":\"NOT_FOUND_ORDER\",\"message\":\"x\"}",
            url => ApiHelper.RequestAsync<object>(url, "{}", "POST", "json", new Dictionary<string, string>()));
        Assert.False(result.IsSuccess);
        Assert.Equal("NOT_FOUND_ORDER", result.Code);
        Assert.Equal("Order not found.", result.Message);
    }

    [Fact]
    public async Task EmptyBodyGivesTheStatusCode()
    {
        // With no body to read, the test expects the HTTP status to become the code and to fill in
        // the generic message.
        var result = await AnswerOnce(404, "",
            url => ApiHelper.RequestAsync<object>(url, "", "GET", "", new Dictionary<string, string>()));
        Assert.False(result.IsSuccess);
        Assert.Equal("404", result.Code);
        Assert.Equal("An unknown error occurred. (Code: 404)", result.Message);
    }
}
