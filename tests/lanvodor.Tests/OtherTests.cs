/*
 * Drives the app through a Session and checks the text of the last screen printed, covering
 * information pages, user messages, the client list, mobile payment and offline behaviour. Each
 * test starts its own Session as a guest, as Jane (a Client) or as Okello (an Obrovel user). For
 * the two users, the stored preferences exist before the app starts. Some tests also read the
 * server's state or the stored preferences after acting.
 */
using Xunit;

namespace lanvodor.Tests;

/// <summary>J21 to J26: information pages, messages, clients, mobile payment and working offline.</summary>
public class OtherTests
{
    [Fact]
    public void J21_AboutPrivacyAndShare()
    {
        // With no user given, no preferences file is written, so these information pages are
        // reached as a guest.
        using var app = new Session();
        Assert.Contains("(AboutApp)", app.Do("tap About App"));
        Assert.Contains("PRIVACY POLICY", app.Do("back", "tap Privacy Policy"));
        Assert.Contains("[share] Share Mobile Obrovel | Instal the latest version", app.Do("back", "tap Share App"));
        // About App is opened again from My Account to check that this second route leads to the
        // same page.
        Assert.Contains("(AboutApp)", app.Do("tap My Account", "tap About App"));
        Assert.Contains("[share] Share Mobile Obrovel", app.Do("back", "tap Share App"));
    }

    [Fact]
    public void J22_PaymentShowsThePaymentProcedure()
    {
        using var app = new Session(Session.Jane);
        Assert.Contains("lbl_payprocedure: label: PAYMENT PROCEDURE", app.Do("tap Payment"));
    }

    [Fact]
    public void J23_UserMessagesListsThePickedUsersMessages()
    {
        using var app = new Session(Session.Okello);
        var page = app.Do("tap User Messages");
        Assert.Contains("picker [Select User] Jane Doe | John Mukasa", page);
        // Tapping Display Messages before anyone is picked must raise the General Error alert
        // rather than list anything.
        Assert.Contains("[alert] General Error!", app.Do("tap Display Messages"));
        var messages = app.Do("pick txtUserName Jane Doe", "tap Display Messages");
        Assert.Contains("Your plumber arrives at 9am", messages);
        // The list follows the picked user, so this other message must be left out.
        Assert.DoesNotContain("Job 3 is complete", messages);
    }

    [Fact]
    public void J24_ClientListShowsNamesAndPhones()
    {
        using var app = new Session(Session.Okello);
        Assert.Contains("1. Jane Doe | 0701000101", app.Do("open ClientList"));
        Assert.Contains("(NewClient)", app.Do("tap cmdNewClient"));
    }

    [Fact]
    public void J25_MobilePaymentIsLeftPendingAndNeedsAnAmount()
    {
        using var app = new Session(Session.Okello);
        // With every field empty, creating the payment stops at the Data Error alert.
        Assert.Contains("[alert] Data Error!", app.Do("open MobilePayment", "tap cmdCreatePayment"));
        var sent = app.Do("type txtAmount 5000", "type txtSourceAccount 256772000675", "tap cmdCreatePayment");
        // The server's JSON reply is printed as it is, and it shows the payment still PENDING and
        // unpaid.
        Assert.Contains("\"status\": \"PENDING\"", sent);
        Assert.Contains("\"paid\": false", sent);
        // An amount written with a thousands comma is passed on as typed, and the server's 400
        // reply comes back as error text.
        Assert.Contains("Error! The remote server returned an error: (400) Bad Request", app.Do("type txtAmount 5,000", "tap cmdCreatePayment"));
    }

    [Fact]
    public void J26_OfflinePagesWarnAndShowCachedData()
    {
        using var app = new Session(Session.Jane);
        // Opening MY JOBS and HOME while online first loads their data, which the offline visits
        // below then show under the warning.
        app.Do("tab MY JOBS", "tab HOME", "offline");
        var jobs = app.Do("tab MY JOBS");
        Assert.Contains("[alert] Warning: No Internet Connection", jobs);
        Assert.Contains("WARDROBE DOORS", jobs);
        var home = app.Do("tab HOME");
        Assert.Contains("[alert] Warning: No Internet Connection", home);
        Assert.Contains("1. Plumbing", home);
        Assert.Contains("10. SAFETY GOGGLES", home);
    }

    [Fact]
    public void OfflineActionsAreRefused()
    {
        using (var guest = new Session())
        {
            guest.Do("offline", "tap My Account", "type txtusername jane", "type txtpassword jane123");
            Assert.Contains("Internet Connetcion Error!", guest.Do("tap cmdLogin"));
            // A role missing from the stored preferences means the offline login stored no
            // session.
            Assert.Null(guest.Preference("role"));
        }
        using var app = new Session(Session.Jane);
        Assert.Contains("Network Problem Detected", app.Do("item lv_services 1", "offline", "tap Submit Job"));
        // The server still holds 3 jobs, so the offline submit sent nothing.
        Assert.Equal(3, app.Server.jobs.Count);
    }
}
