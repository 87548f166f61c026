using System.Net;
using System.Text.RegularExpressions;

namespace SiteTests;

/// <summary>A visitor of the site started by scripts/start: keeps its cookies and the last page.</summary>
public class Browser
{
    readonly HttpClient _client = new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri("http://127.0.0.1:8080/")
    };

    public HttpResponseMessage Response = null!;
    public string Html = "";

    public string Location => Response.Headers.Location!.OriginalString;

    public string Get(string path)
    {
        Response = _client.GetAsync(path).Result;
        return Html = Response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Posts the last page's form with its hidden fields and the given pairs, each field named by the end of its name.</summary>
    public string Post(string path, params string[] fields)
    {
        var form = Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        for (int i = 0; i < fields.Length; i += 2)
            form[Regex.Match(Html, "name=\"([^\"]*" + Regex.Escape(fields[i]) + ")\"").Groups[1].Value] = fields[i + 1];
        Response = _client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        return Html = Response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Registers a new user, which signs this browser in.</summary>
    public string Register(string password, string returnUrl = "")
    {
        string user = "user" + Guid.NewGuid().ToString("N")[..8];
        Get("Account/Register.aspx?ReturnUrl=" + WebUtility.UrlEncode(returnUrl));
        Post("Account/Register.aspx?ReturnUrl=" + WebUtility.UrlEncode(returnUrl), "$UserName", user, "$Email", user + "@example.org",
            "$Password", password, "$ConfirmPassword", password, "$Question", "Color?", "$Answer", "Blue", "StepNextButtonButton", "Create User");
        return user;
    }
}
