/*
 * Drives the app through scripted string steps on a Session (tap, type, answer, check, open,
 * back), then checks the text Do returns and the user records left in app.Server. It covers login,
 * password recovery, new client and obrovel accounts, the account screen and logout. Each test
 * builds its own Session in a using block, so no state carries between tests. As the step order
 * shows, an answer step comes before the tap that asks its question.
 */
using Xunit;

namespace lanvodor.Tests;

/// <summary>J8 to J11: logging in, new accounts and the user's own account.</summary>
public class AccountTests
{
    /// <summary>
    /// The seeded client email and password lead to ClientDashBoard and store role, user number
    /// 101, full name and username as preferences, compared at once as a tuple; saved_ps stays
    /// null, so no password is kept among them.
    /// </summary>
    [Fact]
    public void J8_RightPasswordStoresTheSessionAndReturns()
    {
        using var app = new Session();
        app.Do("tap My Account", "type txtusername jane@client.example", "type txtpassword jane123");
        Assert.Contains("(ClientDashBoard)", app.Do("tap cmdLogin"));
        Assert.Equal(("Client", "101", "Jane Doe", "jane"), (app.Preference("role"), app.Preference("user_no"), app.Preference("full_names"), app.Preference("username")));
        Assert.Null(app.Preference("saved_ps"));
    }

    /// <summary>
    /// Username jane with a wrong password is denied, and an emptied password gives an alert with a
    /// bare "[alert] : " text; in both cases no role is stored.
    /// </summary>
    [Fact]
    public void J8_WrongOrEmptyFieldsAreRefusedAndResetSendsANewPassword()
    {
        using var app = new Session();
        app.Do("tap My Account", "type txtusername jane", "type txtpassword wrong");
        Assert.Contains("Permission Denied", app.Do("tap cmdLogin"));
        Assert.Contains("[alert] : ", app.Do("type txtpassword ", "tap cmdLogin"));
        Assert.Null(app.Preference("role"));
        // Recovery confirmed with Yes texts Jane's phone; the new password's value is unknown to
        // the test, so it only checks that jane123 was replaced.
        Assert.Contains("A new password has been sent by SMS to 0701000101", app.Do("answer Yes", "tap Recover Password"));
        Assert.NotEqual("jane123", app.Server.users.Single(u => u.ID == 101).user_password);
    }

    /// <summary>
    /// Answering New Client on My Account reaches the sign-up form; the new user takes the email as
    /// username, role Client, and the password exactly as typed.
    /// </summary>
    [Fact]
    public void J9_NewClientAccountIsCreated()
    {
        using var app = new Session();
        app.Do("tap My Account", "answer New Client", "tap Create New Account", "type txtClientName Amos Kato", "type txtClientPhone 0701000199",
            "type txtClientEmail amos@client.example", "type txtpassword pw1", "type txtConfirmpassword pw1");
        Assert.Contains("Account Created", app.Do("tap cmdCreateAccount"));
        Assert.Contains(app.Server.users, u => u.username == "amos@client.example" && u.user_role == "Client" && u.user_password == "pw1");
    }

    /// <summary>
    /// The phone typed is Jane's, the one J8's recovery texts; the password mismatch is reported
    /// first, and once the confirm field matches, the taken phone is refused.
    /// </summary>
    [Fact]
    public void J9_UnmatchedPasswordsAndTakenPhoneAreRefused()
    {
        using var app = new Session();
        app.Do("open NewClient", "type txtClientName Amos Kato", "type txtClientPhone 0701000101", "type txtpassword pw1", "type txtConfirmpassword pw2");
        Assert.Contains("Unmatching Passwords", app.Do("tap cmdCreateAccount"));
        Assert.Contains("Account Already Exists", app.Do("type txtConfirmpassword pw1", "tap cmdCreateAccount"));
        // The client count stays at the 2 this test expects from the seed, so neither refused
        // attempt added a user.
        Assert.Equal(2, app.Server.users.Count(u => u.user_role == "Client"));
    }

    /// <summary>
    /// Register is refused until txtAccept is checked; then the obrovel is stored as Available with
    /// services 4 and 5 for the Painting and Welding typed, and the app moves to Login.
    /// </summary>
    [Fact]
    public void J10_NewObrovelNeedsTheTermsThenOpensLogin()
    {
        using var app = new Session();
        app.Do("open NewObrovel", "type txt_fullnames Opio Sam", "type txt_email opio@obrovel.example", "type txt_phone_contact 256772000699",
            "type txt_jobsDone Painting and Welding");
        Assert.Contains("You must accept Terms and Conditions first", app.Do("tap Register"));
        var created = app.Do("check txtAccept", "tap Register");
        Assert.Contains("Account Created", created);
        Assert.Contains("(Login)", created);
        var obrovel = app.Server.users.Single(u => u.user_email == "opio@obrovel.example");
        // string.Join turns the service id list into "4,5" so it can sit in the compared tuple.
        Assert.Equal(("Obrovel", "Available", "4,5"), (obrovel.user_role, obrovel.user_status, string.Join(",", obrovel.services)));
    }

    /// <summary>
    /// back returns to NewObrovel between the two taps, so both about-info screens open from the
    /// same form.
    /// </summary>
    [Fact]
    public void J10_BenefitsAndTermsOpenAboutInfo()
    {
        using var app = new Session();
        Assert.Contains("OBROVEL BENEFITS", app.Do("open NewObrovel", "tap cmdBenefits"));
        Assert.Contains("TERMS AND CONDITIONS", app.Do("back", "tap Terms $ Conditions"));
    }

    /// <summary>
    /// Okello (user 675) sees his name upper-cased in the header; confirming with Yes turns
    /// Available into Unavailable both on screen and on his server record.
    /// </summary>
    [Fact]
    public void J11_ObrovelAccountShowsAndChangesAvailability()
    {
        using var app = new Session(Session.Okello);
        var account = app.Do("tap My Account");
        Assert.Contains("lbl_header: label: WELCOME OKELLO JAMES", account);
        Assert.Contains("txt_profile_status: label: Available", account);
        Assert.Contains("txt_profile_status: label: Unavailable", app.Do("answer Yes", "tap Change Availability"));
        Assert.Equal("Unavailable", app.Server.users.Single(u => u.ID == 675).user_status);
    }

    /// <summary>
    /// Change Password takes two answers, the current password then the new one; a wrong current
    /// one is Denied, the right one stores new1 for user 101.
    /// </summary>
    [Fact]
    public void J11_ChangePasswordNeedsTheCurrentOne()
    {
        using var app = new Session(Session.Jane);
        Assert.Contains("Denied", app.Do("tab MY PROFILE", "answer wrong", "answer new1", "tap Change Password"));
        Assert.Contains("Password Changed", app.Do("answer jane123", "answer new1", "tap Change Password"));
        Assert.Equal("new1", app.Server.users.Single(u => u.ID == 101).user_password);
    }

    /// <summary>
    /// RunHost returns an exit code and the output text. The final show step must not appear in the
    /// output, so the app ended at the second logout, with code 0; logout leaves "-" in role and
    /// username rather than the null J8 expects before any login.
    /// </summary>
    [Fact]
    public void J11_LogoutClearsTheSessionAndEndsTheApp()
    {
        using var app = new Session();
        var (code, output) = app.RunHost("tab MY PROFILE", "tap cmdLogoutNow", "type txtusername jane", "type txtpassword jane123", "tap cmdLogin",
            "answer OK", "tap cmdLogoutNow", "show");
        Assert.Equal(0, code);
        Assert.DoesNotContain("> show", output);
        Assert.Equal(("-", "-"), (app.Preference("role"), app.Preference("username")));
    }
}
