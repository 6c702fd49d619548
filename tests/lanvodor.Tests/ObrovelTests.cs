/*
 * Covers what an obrovel sees and how clients find providers: dashboard totals from Okello's jobs
 * and payments, each role's payments list, the category map finder with its 30 km question, and
 * the distance-sorted members list. Tests drive a Session with Do and check screen text, including
 * the map pins the app prints. The last test runs under a comma-decimal culture to show that
 * coordinates still reach the server as the same numbers, while the shown distance takes the
 * culture's comma.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace lanvodor.Tests;

/// <summary>J17 to J20: the obrovel's dashboard and payments, finding and allocating providers.</summary>
public class ObrovelTests
{
    /// <summary>
    /// Earnings match the 50,000 instalment J18 lists for Okello; the job and client counts are
    /// padded to two digits, as 01 and 02.
    /// </summary>
    [Fact]
    public void J17_DashboardTilesComeFromTheObrovelsJobsAndPayments()
    {
        using var app = new Session(Session.Okello);
        Assert.Contains("1. Total Earnings [UGX] | 50,000", app.Screen);
        Assert.Contains("2. Pending Payments | 30,000", app.Screen);
        Assert.Contains("4. Pending Jobs | 01", app.Screen);
        Assert.Contains("5. Clients Served | 02", app.Screen);
    }

    /// <summary>
    /// Okello's preferences are copied with user_no set to Jane's 101; that mismatched number alone
    /// is enough for the dashboard to refuse and show no tiles.
    /// </summary>
    [Fact]
    public void J17_NonObrovelGetsPermissionDenied()
    {
        using var app = new Session(new Dictionary<string, string>(Session.Okello) { ["user_no"] = "101" });
        Assert.Contains("Permission Denied", app.Screen);
        Assert.DoesNotContain("Total Earnings", app.Screen);
    }

    /// <summary>
    /// Each list shows payer and payee names and only that user's own payments; Okello uses the
    /// PAYMENTS tab, Jane the Payments tap.
    /// </summary>
    [Fact]
    public void J18_PaymentsListShowsTheUsersReceipts()
    {
        using (var obrovel = new Session(Session.Okello))
        {
            var receipts = obrovel.Do("tab PAYMENTS");
            Assert.Contains("First instalment | 50,000 | Paid By: John Mukasa | Paid To: Okello James", receipts);
            Assert.DoesNotContain("Deposit for doors", receipts);
        }
        using var client = new Session(Session.Jane);
        var own = client.Do("tap Payments");
        Assert.Contains("Deposit for doors | 100,000 | Paid By: Jane Doe | Paid To: Nakato Grace", own);
        Assert.DoesNotContain("First instalment", own);
    }

    /// <summary>
    /// The label shows the nearest plumber's name upper-cased, the address and the distance to two
    /// decimals, and the pin shows four-decimal coordinates. Assert.Single checks that returning
    /// from View Profile leaves one Okello pin, not two. Back from a freshly opened map leads to
    /// MembersList.
    /// </summary>
    [Fact]
    public void J19_FinderShowsTheNearestProviderAndItsActions()
    {
        using var app = new Session(Session.Jane);
        var found = app.Do("open EngineerMap 1 Plumbing");
        Assert.Contains("txt_eng_name: label: OKELLO JAMES/Plot 5 Kampala Road, Kampala/ Distance:3.57 km", found);
        Assert.Contains("pin Okello James, Plot 5 Kampala Road, Kampala at (0.3476, 32.5825)", found);
        Assert.Contains("txt_profile_email: label: okello@obrovel.example", app.Do("tap View Profile"));
        Assert.Single(Regex.Matches(app.Do("back"), "pin Okello James"));
        Assert.Contains("(NewJob)", app.Do("tap Assign Job"));
        Assert.Contains("PLUMBING FUNDIS", app.Do("back", "tap Other Fundis"));
        Assert.Contains("(MembersList)", app.Do("open EngineerMap 1 Plumbing", "back"));
    }

    /// <summary>
    /// When the nearest welder is over 30 km away, the client is asked and stays on
    /// ClientDashBoard; answering Yes before reopening shows Wafula Peter's pin. An obrovel who
    /// taps Assign Job is refused.
    /// </summary>
    [Fact]
    public void J19_ProviderOver30KmIsAskedForAndOnlyClientsAssign()
    {
        using (var client = new Session(Session.Jane))
        {
            var asked = client.Do("open EngineerMap 5 Welding");
            Assert.Contains("[alert] Confirmation: The nearest Obrovel is more than 30km away", asked);
            Assert.Contains("(ClientDashBoard)", asked);
            Assert.Contains("pin Wafula Peter", client.Do("answer Yes", "open EngineerMap 5 Welding"));
        }
        using var obrovel = new Session(Session.Okello);
        Assert.Contains("Only Clients can create Job Cards", obrovel.Do("open EngineerMap 1 Plumbing", "tap Assign Job"));
    }

    /// <summary>
    /// Providers are ordered by distance, 3.6 before 6.7 KM, shown to one decimal with their
    /// service names joined. Picking the second opens EngineerJobAllocation for Nakato Grace.
    /// </summary>
    [Fact]
    public void J20_MembersListIsSortedByDistanceAndAllocates()
    {
        using var app = new Session(Session.Jane);
        var list = app.Do("open MembersList Plumbing 1");
        Assert.Contains("1. Okello James | Plumbing, Electrical | 3.6 KM", list);
        Assert.Contains("2. Nakato Grace | Carpentry | 6.7 KM", list);
        var chosen = app.Do("item membersList 2");
        Assert.Contains("(EngineerJobAllocation)", chosen);
        Assert.Contains("pin Nakato Grace, Kabalagala, Kampala", chosen);
        // Instant Call dials with a leading plus, the same digits J7 in ClientJobsTests dials
        // without one.
        Assert.Contains("[dial] tel:+256772000676", app.Do("tap Instant Call"));
        Assert.Contains("[mail] to nakato@obrovel.example", app.Do("tap Instant Email"));
        Assert.Contains("Nakato Grace", app.Do("tap View Profile"));
        Assert.Contains("(NewJob)", app.Do("back", "tap Assign Job"));
        // Answering No to Logout keeps the user on EngineerJobAllocation.
        Assert.Contains("(EngineerJobAllocation)", app.Do("back", "answer No", "tap Logout"));
        Assert.Contains("(MembersList)", app.Do("back"));
    }

    /// <summary>
    /// The default culture applies beyond this test, so it is saved first and restored in finally
    /// even if an assertion fails.
    /// </summary>
    [Fact]
    public void Locations_AreSentTheSameUnderACommaDecimalLocale()
    {
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Under de-DE both start-up locations still reach the server as 0.354, and the finder
            // sees Okello within 30 km, so the coordinates were not misread with the comma
            // culture.
            using (var obrovel = new Session(Session.Okello))
                Assert.Equal(0.354, obrovel.Server.users.Single(u => u.ID == 675).curr_lat);
            using var app = new Session(Session.Jane);
            Assert.Equal(0.354, app.Server.users.Single(u => u.ID == 101).curr_lat);
            var found = app.Do("open EngineerMap 1 Plumbing");
            Assert.Contains("pin Okello James", found);
            Assert.DoesNotContain("more than 30km", found);
            // Only the shown distance follows the culture, as "3,6 KM" against "3.6 KM" in J20.
            Assert.Contains("1. Okello James | Plumbing, Electrical | 3,6 KM", app.Do("open MembersList Plumbing 1"));
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }
}
