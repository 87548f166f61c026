/*
 * Exercises the site's account pages and the GTPImg.aspx image handler over HTTP through the
 * Browser helper. Browser.Register creates a user and returns its name, and tests then look for
 * that name in later pages to tell that the user is signed in. A new Browser serves as a separate,
 * signed-out client. Redirects are checked through the status code and Location, since Register's
 * response still shows Found.
 */
using System.Net;
using Xunit;

namespace SiteTests;

public class AccountTests
{
    const string Password = "Passw0rd!";

    [Fact]
    public void Register_creates_the_user_signs_in_and_goes_to_ReturnUrl_or_home()
    {
        var browser = new Browser();
        string user = browser.Register(Password, "/About.aspx");
        Assert.Equal(HttpStatusCode.Found, browser.Response.StatusCode);
        Assert.EndsWith("/About.aspx", browser.Location);
        Assert.Contains(user, browser.Get("About.aspx"));

        browser = new Browser();
        browser.Register(Password);
        Assert.EndsWith("/", browser.Location);
    }

    [Fact]
    public void Login_refuses_a_wrong_password_and_signs_in_with_the_right_one()
    {
        string user = new Browser().Register(Password);
        var browser = new Browser();
        browser.Get("Account/Login.aspx?ReturnUrl=%2fAbout.aspx");
        // The login page carries ReturnUrl on to its Register link.
        Assert.Contains("Register.aspx?ReturnUrl=%2fAbout.aspx", browser.Html);

        browser.Post("Account/Login.aspx?ReturnUrl=%2fAbout.aspx", "$UserName", user, "$Password", "wrong", "$LoginButton", "Log In");
        // A wrong password gives 200 with the failure text instead of a redirect.
        Assert.Equal(HttpStatusCode.OK, browser.Response.StatusCode);
        Assert.Contains("not successful", browser.Html);

        browser.Post("Account/Login.aspx?ReturnUrl=%2fAbout.aspx", "$UserName", user, "$Password", Password, "$LoginButton", "Log In");
        Assert.EndsWith("/About.aspx", browser.Location);
        Assert.Contains(user, browser.Get("About.aspx"));
    }

    [Fact]
    public void ChangePassword_is_for_signed_in_users_and_leads_to_its_success_page()
    {
        var browser = new Browser();
        browser.Get("Account/ChangePassword.aspx");
        Assert.Contains("Account/Login.aspx", browser.Location);

        string user = browser.Register(Password);
        browser.Get("Account/ChangePassword.aspx");
        browser.Post("Account/ChangePassword.aspx", "$CurrentPassword", Password, "$NewPassword", "N3wPassword!",
            "$ConfirmNewPassword", "N3wPassword!", "$ChangePasswordPushButton", "Change Password");
        if (browser.Response.StatusCode == HttpStatusCode.OK) // Mono shows the success view, whose Continue leads on
            browser.Post("Account/ChangePassword.aspx", "$ContinuePushButton", "Continue");
        Assert.EndsWith("ChangePasswordSuccess.aspx", browser.Location);
        Assert.Contains("changed successfully", browser.Get("Account/ChangePasswordSuccess.aspx"));

        // A separate client signing in with the new password shows that the change was stored.
        // Found marks success here, against the OK a failed login gives.
        var other = new Browser();
        other.Get("Account/Login.aspx");
        other.Post("Account/Login.aspx", "$UserName", user, "$Password", "N3wPassword!", "$LoginButton", "Log In");
        Assert.Equal(HttpStatusCode.Found, other.Response.StatusCode);
    }

    [Fact]
    public void Master_page_links_home_and_about_and_shows_who_is_signed_in()
    {
        var browser = new Browser();
        string html = browser.Get("About.aspx");
        Assert.Contains("href=\"Default.aspx\">Home</a>", html);
        Assert.Contains("href=\"About.aspx\">About</a>", html);
        Assert.Contains(">Log In</a>", html);

        string user = browser.Register(Password);
        html = browser.Get("About.aspx");
        Assert.Contains(user, html);
        Assert.Contains("Log Out", html);
        Assert.DoesNotContain(">Log In</a>", html);
    }

    [Fact]
    public void About_page_is_served()
    {
        Assert.Contains("<h2>About</h2>", new Browser().Get("About.aspx"));
    }
}

public class ImageTests
{
    [Fact]
    public void GTPImg_draws_a_cache_miss_serves_a_file_once_and_lists_the_cache()
    {
        var browser = new Browser();
        // A key that is not in the cache still gets a PNG instead of an error.
        browser.Get("GTPImg.aspx?filename=nothing-here");
        Assert.Equal("image/png", browser.Response.Content.Headers.ContentType!.MediaType);

        byte[] miss = browser.Response.Content.ReadAsByteArrayAsync().Result;
        // Bytes 16 to 23 of a PNG are the width and height in its IHDR header, so this pins the
        // size of the miss image.
        Assert.Equal(new byte[] { 0, 0, 1, 44, 0, 0, 0, 50 }, miss[16..24]);

        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        File.WriteAllBytes(file, miss);
        browser.Get("GTPImg.aspx?filename=" + file);
        Assert.Equal("image/png", browser.Response.Content.Headers.ContentType!.MediaType);
        // The test expects a file in the system temp folder to be served once and then deleted.
        Assert.False(File.Exists(file));

        string outside = Path.Combine(Directory.CreateTempSubdirectory().FullName, "kept.png"); // outside the temp folder itself
        File.WriteAllBytes(outside, miss);
        browser.Get("GTPImg.aspx?filename=" + outside);
        // The test expects a file in a subfolder of temp to be served but kept.
        Assert.True(File.Exists(outside));

        // log=1 renders the cache as an HTML table headed Key and Value.
        Assert.Contains("<table border=1><tr><td>Key</td><td>Value</td></tr>", browser.Get("GTPImg.aspx?log=1"));
    }
}
