/*
 * Drives the Gantt page over HTTP through the Browser helper and checks the JSON object that the
 * page passes to $create for JalleLin.Gantt_AjaxBehavior. Rows and Bars pull row paths and bar
 * placements out of that object's string properties with regular expressions. Tests that need a
 * known start empty the tables through psql, then press the page's buttons as postbacks.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests;

/// <summary>The Gantt page, read from the data the page hands to the extender's $create call.</summary>
public class GanttTests
{
    static void EmptyDatabase()
    {
        // Needs psql on the path and the gantt login on 127.0.0.1. A nonzero exit code fails the
        // test before any page is visited.
        var psql = Process.Start(new ProcessStartInfo("psql", "-h 127.0.0.1 -U gantt -d database1 -c \"TRUNCATE Activity, WorkItem\"")
        {
            Environment = { ["PGPASSWORD"] = "gantt" }
        })!;
        psql.WaitForExit();
        Assert.Equal(0, psql.ExitCode);
    }

    static JsonElement Extender(Browser browser) =>
        JsonDocument.Parse(Regex.Match(browser.Html, @"\$create\(JalleLin.Gantt_AjaxBehavior, (\{.*?\}), null").Groups[1].Value).RootElement;

    static string[] Rows(Browser browser) =>
        Regex.Matches(Extender(browser).GetProperty("ClientGanttRows").GetString()!, "Rid:'([^']*)'").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>Each bar as "Rid IX", with its Tid and image address.</summary>
    static (string Place, string Tid, string Img)[] Bars(Browser browser) =>
        Regex.Matches(Extender(browser).GetProperty("ClientTimeItems").GetString()!, "Img:'([^']*)', IX:(\\d+), IY:\\d+, Rid:'([^']*)', Tid:'([^']*)'")
            .Select(m => (m.Groups[3].Value + " " + m.Groups[2].Value, m.Groups[4].Value, m.Groups[1].Value)).ToArray();

    static Browser Click(Browser browser, params string[] buttons)
    {
        foreach (string button in buttons)
            browser.Post("Default.aspx", button, "x");
        return browser;
    }

    static Browser Visit()
    {
        var browser = new Browser();
        browser.Get("");
        return browser;
    }

    [Fact]
    public void Fresh_visit_shows_stored_activities_sub_activities_and_their_work_items()
    {
        EmptyDatabase();
        Click(Visit(), "ButtonAddRoot", "ButtonAddSub", "ButtonAddWork", "ButtonSave");
        var browser = Visit();
        Assert.Equal(new[] { "/0", "/0/0" }, Rows(browser));
        // 240 is the bar's left pixel in Gantt_ASP: a 200-pixel tree width plus 2 days × 20
        // pixels, for a work item starting two days after the date scaler's start.
        Assert.Equal("/0/0 240", Assert.Single(Bars(browser)).Place);
    }

    [Fact]
    public void Add_root_appends_an_activity_and_the_session_keeps_it_over_postbacks()
    {
        var browser = Visit();
        int before = Rows(browser).Length;
        Assert.Equal(before + 1, Rows(Click(browser, "ButtonAddRoot")).Length);
        Assert.Equal(before + 2, Rows(Click(browser, "ButtonAddRoot")).Length);
    }

    [Fact]
    public void Add_sub_activity_goes_under_the_first_activity_and_needs_one()
    {
        EmptyDatabase();
        var browser = Click(Visit(), "ButtonAddSub");
        Assert.Empty(Rows(browser));
        Assert.Equal(new[] { "/0", "/0/0" }, Rows(Click(browser, "ButtonAddRoot", "ButtonAddRoot", "ButtonAddSub")).Take(2));
    }

    [Fact]
    public void Add_work_item_puts_a_ten_day_bar_from_start_plus_two_on_the_first_sub_activity()
    {
        EmptyDatabase();
        var browser = Click(Visit(), "ButtonAddWork", "ButtonAddRoot", "ButtonAddWork");
        // Work items need a sub-activity, so both ButtonAddWork clicks before ButtonAddSub leave
        // no bar.
        Assert.Empty(Bars(browser));
        var bar = Assert.Single(Bars(Click(browser, "ButtonAddSub", "ButtonAddWork")));
        Assert.Equal("/0/0 240", bar.Place);

        var images = new Browser();
        images.Get(bar.Img.TrimStart('/'));
        byte[] png = images.Response.Content.ReadAsByteArrayAsync().Result;
        // Bytes 16 to 19 of a PNG hold its width, big-endian. The lower two are read here, so 200
        // means 10 days × 20 pixels.
        Assert.Equal(200, png[18] * 256 + png[19]);
        Assert.Contains(bar.Img.Split('=')[1], images.Get("GTPImg.aspx?log=1"));
    }

    [Fact]
    public void Dragging_a_bar_moves_the_work_item_in_time_and_Save_stores_it()
    {
        EmptyDatabase();
        var browser = Click(Visit(), "ButtonAddRoot", "ButtonAddSub", "ButtonAddWork", "ButtonSave");
        // Sends the behavior's postback by hand, with target Gantt_ASP1 and argument Tid:IX:IY. It
        // asks for the bar's left edge at 280, which is 40 pixels, or two days, later.
        browser.Post("Default.aspx", "__EVENTTARGET", "Gantt_ASP1", "__EVENTARGUMENT", Bars(browser)[0].Tid + ":280:34");
        Assert.Equal("/0/0 280", Bars(browser)[0].Place);
        // A fresh visit still shows 240, so the move lives only in this browser's session until
        // Save.
        Assert.Equal("/0/0 240", Bars(Visit())[0].Place);

        Click(browser, "ButtonSave");
        Assert.Equal("/0/0 280", Bars(Visit())[0].Place);
    }

    [Fact]
    public void Extender_creates_the_behavior_with_rows_bars_date_scaler_and_its_script()
    {
        var browser = Click(Visit(), "ButtonAddRoot");
        var extender = Extender(browser);
        Assert.Contains("Tid:'DS'", extender.GetProperty("DateScalerDetails").GetString());
        Assert.Equal("Gantt_ASP1", extender.GetProperty("TargetControlIDForScript").GetString());
        Assert.True(extender.GetProperty("RaiseChangeOnlyOnMouseUp").GetBoolean());
        Assert.NotEmpty(Rows(browser));
        // Fetches every ScriptResource.axd script the page references and expects one of them to
        // register the behavior class.
        Assert.Contains(Regex.Matches(browser.Html, "src=\"/(ScriptResource.axd[^\"]*)\"").Select(m => m.Groups[1].Value),
            script => new Browser().Get(System.Net.WebUtility.HtmlDecode(script)).Contains("registerClass('JalleLin.Gantt_AjaxBehavior'"));
    }
}
