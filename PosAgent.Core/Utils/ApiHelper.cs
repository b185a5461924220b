/*
 * Sends an HTTP request and folds the reply into an ApiResponse<T> with Code, Message and Data.
 * RequestAsync writes the User-Agent into the caller's header dictionary and hands transport to
 * RequestApi. It then reads the body as a JSON object: "code" and "message" set Code and Message,
 * and "data", or the whole body when that field is absent, becomes Data. RequestApi does not throw
 * for transport failures; it returns the exception text with status 500, which RequestAsync then
 * parses like any body. Only Code "SUCCESS" with a 2xx status keeps the server message; every
 * other outcome takes its message from ErrorMessageTranslator.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PosAgent.Models.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace PosAgent.Core.Utils
{
    public static class ApiHelper
    {
        /// <summary>
        /// ApiResponse<T> 형태로 JSON 데이터를 반환하는 메서드
        /// </summary>
        /// <typeparam name="T">응답 데이터 타입</typeparam>
        /// <param name="url">요청 URL</param>
        /// <param name="requestJson">요청 JSON 문자열</param>
        /// <param name="type">HTTP 메서드 타입 (GET, POST, PUT)</param>
        /// <param name="formType">form 또는 json</param>
        /// <param name="headerKvps">헤더 Key-Value</param>
        /// <param name="timeout">요청 타임아웃 (초 단위)</param>
        /// <returns>ApiResponse<T></returns>
        public static async Task<ApiResponse<T>> RequestAsync<T>(
            string url,
            string requestJson,
            string type,
            string formType,
            Dictionary<string, string> headerKvps,
            int timeout = 10)
        {
            var wrapperResponse = new ApiResponse<T>();

            try
            {
                string osVersion = Environment.OSVersion.VersionString;
                string platform = Environment.OSVersion.Platform.ToString();
                string userAgent = $"NorvovexPosAgent | {platform}; {osVersion}";

                // 헤더에 User-Agent 추가
                if (!headerKvps.ContainsKey("User-Agent"))
                {
                    // The caller's dictionary is changed in place, so it still holds this header
                    // after the call.
                    headerKvps.Add("User-Agent", userAgent);
                }
                else
                {
                    headerKvps["User-Agent"] = userAgent;
                }

                // API 응답 호출
                var (responseContent, httpStatusCode) = await RequestApi(url, requestJson, type, formType, headerKvps, timeout);

                // JSON 파싱
                if (!string.IsNullOrWhiteSpace(responseContent))
                {
                    try
                    {
                        var jObject = JObject.Parse(responseContent);
                        var innerCode = jObject["code"]?.ToString();
                        var innerMessage = jObject["message"]?.ToString() ?? "OK";

                        wrapperResponse.Message = innerMessage;

                        // HTTP 상태코드가 200이고 code가 "200"이면 SUCCESS 처리
                        if (httpStatusCode == HttpStatusCode.OK &&
                            (string.IsNullOrEmpty(innerCode) || innerCode.Equals("200")))
                        {
                            // Success needs exactly HTTP 200 and an inner code that is missing,
                            // empty or "200"; e.g. 201 with no code gives Code "201", and 200 with
                            // code "NOT_FOUND_ORDER" gives that code.
                            wrapperResponse.Code = "SUCCESS";
                        }
                        else
                        {
                            // HTTP 상태코드나 innerCode로 처리
                            wrapperResponse.Code = string.IsNullOrEmpty(innerCode)
                                                   ? ((int)httpStatusCode).ToString()
                                                   : innerCode;
                        }

                        // data 필드가 있으면 ToObject<T>(), 없으면 전체 JSON을 T로 역직렬화
                        if (jObject.TryGetValue("data", out var dataToken))
                        {
                            // Any exception thrown while converting to T, other than a
                            // JsonReaderException, skips the catch below and lands in the outer
                            // catch, giving Code "500".
                            wrapperResponse.Data = dataToken.ToObject<T>();
                        }
                        else
                        {
                            wrapperResponse.Data = JsonConvert.DeserializeObject<T>(responseContent);
                        }
                    }
                    catch (JsonReaderException)
                    {
                        // JSON 파싱 실패 시 원본 텍스트를 사용자에게 보여줌
                        wrapperResponse.Code = ((int)httpStatusCode).ToString();
                        wrapperResponse.Message = $"응답 데이터 파싱 오류 또는 비표준 응답: {responseContent}";
                    }
                }
                else
                {
                    // 본문이 비어 있는 경우
                    wrapperResponse.Code = ((int)httpStatusCode).ToString();
                    // An empty body never counts as success, even under status 200: Code becomes
                    // the status number and Message the enum name, such as "NoContent" for 204.
                    wrapperResponse.Message = httpStatusCode.ToString();
                }

                // 성공이 아니면 Code에 해당하는 영문 메시지로 교체
                var isSuccessHttpCode = (int)httpStatusCode >= 200 && (int)httpStatusCode < 300;

                if (wrapperResponse.Code.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase)
                    && isSuccessHttpCode)
                {
                    return wrapperResponse;
                }
                else
                {
                    // Every path that reaches this line has a code other than SUCCESS or a status
                    // outside 2xx, so the message is replaced. For example, a server code
                    // "USED_COUPON" yields "This coupon has already been used.", while "404"
                    // yields "An unknown error occurred. (Code: 404)".
                    wrapperResponse.Message = ErrorMessageTranslator.GetEnglishMessage(wrapperResponse.Code);
                }

            }
            catch (Exception ex)
            {
                // Reached for failures outside JSON reading, such as a null header dictionary or a
                // failed conversion to T; this message is returned as is, without translation.
                wrapperResponse.Code = "500";
                wrapperResponse.Message = $"API 호출 중 예외가 발생했습니다: {ex.Message}";
                wrapperResponse.Data = default; // Default value for generic type T
            }

            return wrapperResponse;
        }

        /// <summary>
        /// 실제 HTTP 요청을 수행하는 메서드
        /// </summary>
        public static async Task<(string, HttpStatusCode)> RequestApi(
            string url,
            string requestJson,
            string type,
            string formType,
            Dictionary<string, string> headerKvps,
            int timeout)
        {
            try
            {
                // A new client is created and disposed for each call, so the headers and timeout
                // below apply to this request only.
                using var httpClient = new HttpClient();
                // The timeout is in seconds; when it runs out, the cancellation exception is
                // caught below and reported as status 500.
                httpClient.Timeout = TimeSpan.FromSeconds(timeout);

                // This is only a starting value: every branch that sends a request replaces it,
                // and every other branch throws.
                var httpResponseMessage = new HttpResponseMessage();

                // 헤더 설정
                foreach (var kvp in headerKvps)
                {
                    // TryAddWithoutValidation returns false for a header that cannot go on request
                    // headers, such as Content-Type, and that header is then dropped without an
                    // error.
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation(kvp.Key, kvp.Value);
                }

                // 메서드 타입별 분기
                if (type == "GET")
                {
                    // GET 요청
                    var apiUrl = url;

                    // requestJson이 있는 경우 쿼리 파라미터로 변환
                    if (!string.IsNullOrEmpty(requestJson))
                    {
                        // requestJson must be a JSON object, and each of its top-level properties
                        // becomes one encoded pair; e.g. {"page":1,"q":"a b"} turns into
                        // url?page=1&q=a+b, and nested values are sent as their JSON text.
                        var jsonObject = JObject.Parse(requestJson);
                        var queryParams = new List<string>();

                        foreach (var prop in jsonObject.Properties())
                        {
                            queryParams.Add($"{WebUtility.UrlEncode(prop.Name)}={WebUtility.UrlEncode(prop.Value.ToString())}");
                        }

                        var queryString = string.Join("&", queryParams);
                        apiUrl = $"{url}?{queryString}";
                    }

                    httpResponseMessage = await httpClient.GetAsync(apiUrl);
                }
                else if (type == "POST" && formType == "json")
                {
                    // POST + JSON
                    var httpContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
                    httpResponseMessage = await httpClient.PostAsync(url, httpContent);
                }
                else if (type == "PUT" && formType == "json")
                {
                    // PUT + JSON
                    var httpContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
                    httpResponseMessage = await httpClient.PutAsync(url, httpContent);
                }
                else if (type == "POST" && formType == "form")
                {
                    // POST + Form-urlencoded
                    var formDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(requestJson);
                    // The JSON literal "null" deserializes to null and takes the else branch;
                    // object or array values fail deserialization and are reported through the
                    // catch.
                    if (formDict != null)
                    {
                        var formUrlEncodedContent = new FormUrlEncodedContent(formDict);
                        httpResponseMessage = await httpClient.PostAsync(url, formUrlEncodedContent);
                    }
                    else
                    {
                        throw new Exception("Invalid JSON data for form-urlencoded request");
                    }
                }
                else
                {
                    // Any other type/formType pair, such as DELETE or PUT with form, is not sent:
                    // the caller sees 500 as above.
                    throw new NotSupportedException($"Unsupported request: {type} {formType}");
                }

                // 응답 내용 읽기
                string httpContentResponse = await httpResponseMessage.Content.ReadAsStringAsync();

                var httpStatusCode = httpResponseMessage.StatusCode;

                // Replies outside 2xx are logged with both the request and the response text but
                // are still returned, so RequestAsync decides the Code.
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    Logger.WriteLog("API request is failed", nameof(RequestApi));
                    Logger.WriteLog($"Request : {requestJson}", nameof(RequestApi));
                    Logger.WriteLog($"Response : {httpContentResponse}", nameof(RequestApi));
                }

                // Return (json content, status code)
                return (httpContentResponse, httpStatusCode);
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message ?? "", nameof(RequestApi));
                // The exception text takes the place of the body, and RequestAsync then parses it
                // like any body, with status 500.
                return (ex.Message, HttpStatusCode.InternalServerError);
            }
        }
    }
}
