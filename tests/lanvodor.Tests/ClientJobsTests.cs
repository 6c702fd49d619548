/*
 * Follows client and obrovel journeys from start-up to finished jobs: the start tabs and the
 * firebase id sent at launch, the home lists, shop search, booking, job lists, costing, payments
 * and job status changes. Each test drives a Session with Do and reads either the screen text or
 * the app.Server records its actions changed. The tests lean on seeded data, with Jane as user
 * 101, Okello as user 675 and three jobs, so a new job's id is 4.
 */
using Xunit;

namespace lanvodor.Tests;

/// <summary>J1 to J7: the start, the home screen, services and jobs.</summary>
public class ClientJobsTests
{
    /// <summary>
    /// A client starts on the HOME tab and an obrovel on DASHBOARD; start-up alone leaves "000" as
    /// the firebase_id on each user's server record. The client session is disposed before the
    /// obrovel one is made.
    /// </summary>
    [Fact]
    public void J1_StartOpensClientTabsOrObrovelCentreAndSendsFirebaseId()
    {
        using (var client = new Session(Session.Jane))
        {
            Assert.Contains("tabs: [HOME] | MY JOBS | MY PROFILE", client.Screen);
            Assert.Equal("000", client.Server.users.Single(u => u.ID == 101).firebase_id);
        }
        using var obrovel = new Session(Session.Okello);
        Assert.Contains("tabs: [DASHBOARD] | JOBS | PAYMENTS", obrovel.Screen);
        Assert.Equal("000", obrovel.Server.users.Single(u => u.ID == 675).firebase_id);
    }

    /// <summary>
    /// The location string passed to Session reaches the server, as curr_lat 0.3 shows. Home lists
    /// only the first three service categories, with Carpentry third and Painting absent, and
    /// exactly ten products, each with a UGX price shown with a thousands separator.
    /// </summary>
    [Fact]
    public void J2_HomeShowsThreeServicesTenProductsAndSendsLocation()
    {
        using var app = new Session(Session.Jane, "0.3000,32.6000");
        Assert.Contains("3. Carpentry", app.Screen);
        Assert.DoesNotContain("Painting", app.Screen);
        Assert.Contains("10. SAFETY GOGGLES | UGX 9,000", app.Screen);
        Assert.DoesNotContain("11.", app.Screen);
        Assert.Equal(0.3, app.Server.users.Single(u => u.ID == 101).curr_lat);
    }

    /// <summary>
    /// Lower-case "tap" finds products shown as WATER TAP and TAP WASHER PACK on FullMenu, while
    /// CLAW HAMMER is left out.
    /// </summary>
    [Fact]
    public void J3_ShopSearchListsOnlyMatchingProducts()
    {
        using var app = new Session();
        var found = app.Do("type txtSearch tap", "search txtSearch");
        Assert.Contains("(FullMenu)", found);
        Assert.Contains("WATER TAP", found);
        Assert.Contains("TAP WASHER PACK", found);
        Assert.DoesNotContain("CLAW HAMMER", found);
    }

    /// <summary>
    /// Searching with nothing typed raises an alert and stays on ClientDashBoard.
    /// </summary>
    [Fact]
    public void J3_EmptySearchGivesSearchError()
    {
        using var app = new Session();
        var refused = app.Do("search txtSearch");
        Assert.Contains("[alert] Search Error!", refused);
        Assert.Contains("(ClientDashBoard)", refused);
    }

    /// <summary>
    /// View All opens SearchResults with every category, including Welding at 5, beyond the three
    /// shown on home.
    /// </summary>
    [Fact]
    public void J4_ViewAllListsEveryServiceCategory()
    {
        using var app = new Session();
        var services = app.Do("tap View All");
        Assert.Contains("(SearchResults)", services);
        Assert.Contains("5. Welding", services);
    }

    /// <summary>
    /// Tapping the first service, Plumbing, with a title and location books job card 4 for client
    /// 101, assigned to 675, Pending at cost 0, and moves to ClientProjects with the new job listed
    /// first.
    /// </summary>
    [Fact]
    public void J5_ClientBooksAJobAndSeesItInMyJobs()
    {
        using var app = new Session(Session.Jane);
        app.Do("item lv_services 1", "type txt_projectTitle Leaking pipe & tap", "type txtLocation Ntinda");
        var booked = app.Do("tap Submit Job");
        Assert.Contains("[alert] Sample Shop: Job Card No. 4 Created", booked);
        Assert.Contains("(ClientProjects)", booked);
        Assert.Contains("1. JOB:  LEAKING PIPE", booked);
        var job = app.Server.jobs.Single(j => j.ID == 4);
        Assert.Equal((101, 675, "Plumbing", "Pending", 0d), (job.client_id, job.eng_ID, job.project_category, job.project_status, job.project_cost));
        // The stored name keeps the "& tap" part, so the ampersand reaches the server intact.
        Assert.Equal("Leaking pipe & tap", job.project_name);
    }

    /// <summary>
    /// A guest is sent to Login, and no job beyond the seeded ids 1 to 3 appears.
    /// </summary>
    [Fact]
    public void J5_GuestTappingAServiceIsSentToLogin()
    {
        using var app = new Session();
        Assert.Contains("(Login)", app.Do("item lv_services 1"));
        Assert.DoesNotContain(app.Server.jobs, j => j.ID > 3);
    }

    /// <summary>
    /// Each user's jobs list holds only their own jobs: Jane sees WARDROBE DOORS but not REWIRE,
    /// Okello the reverse. Opening Jane's first job shows its name, a cost of 150,000 and the
    /// status Accepted.
    /// </summary>
    [Fact]
    public void J6_MyJobsListsTheUsersJobsAndOpensOne()
    {
        using (var client = new Session(Session.Jane))
        {
            var jobs = client.Do("tab MY JOBS");
            Assert.Contains("WARDROBE DOORS", jobs);
            Assert.DoesNotContain("REWIRE", jobs);
            var profile = client.Do("item projectsList 1");
            Assert.Contains("txtProjName: label: WARDROBE DOORS", profile);
            Assert.Contains("txtProjCost: label: 150,000", profile);
            Assert.Contains("txtProjStatus: label: Accepted", profile);
        }
        using var obrovel = new Session(Session.Okello);
        var own = obrovel.Do("tab JOBS");
        Assert.Contains("REWIRE SITTING ROOM", own);
        Assert.DoesNotContain("WARDROBE", own);
    }

    /// <summary>
    /// Okello's second list item is job 1; a cost of 120000 is stored as typed and shown as
    /// 120,000. The payment records client 101 and eng_id "675" as text, since Payment.eng_id is a
    /// string while Job.eng_ID is an int.
    /// </summary>
    [Fact]
    public void J7_ObrovelCostsAJobAndAddsAPayment()
    {
        using var app = new Session(Session.Okello);
        app.Do("tab JOBS", "item projectsList 2", "tap Update Cost", "type txt_cost 120000");
        Assert.Contains("[alert] Sample Shop: Job 1 costed at 120,000", app.Do("tap cmdSubmit"));
        Assert.Equal(120000, app.Server.jobs.Single(j => j.ID == 1).project_cost);
        app.Do("answer Add Payment", "tap Add Payments", "type txtAmount 40000");
        Assert.Contains("Payment of 40,000 recorded", app.Do("tap cmdCreatePayment"));
        Assert.Contains(app.Server.payments, p => p.amount == 40000 && p.client_id == 101 && p.eng_id == "675");
    }

    /// <summary>
    /// Jane's first item is job 2, costed and Accepted. Cancel Approval makes it Pending, approving
    /// brings it back to Accepted since it has a cost, and Indicate Completed stores Completed and
    /// opens NewRating. Call Obrovel then dials the number without a plus.
    /// </summary>
    [Fact]
    public void J7_ClientApprovesACostedJobCompletesItAndCalls()
    {
        using var app = new Session(Session.Jane);
        app.Do("tab MY JOBS", "item projectsList 1", "answer Cancel Approval");
        Assert.Contains("Job 2 is now Pending", app.Do("tap Update Status"));
        app.Do("item projectsList 1", "answer Approve Project");
        Assert.Contains("Job 2 is now Accepted", app.Do("tap Update Status"));
        app.Do("item projectsList 1", "answer Indicate Completed");
        Assert.Contains("(NewRating)", app.Do("tap Update Status"));
        Assert.Equal("Completed", app.Server.jobs.Single(j => j.ID == 2).project_status);
        app.Do("tap CLOSE", "answer Call Obrovel");
        Assert.Contains("[dial] tel:256772000676", app.Do("tap Make Call"));
    }

    /// <summary>
    /// Jane's second item is job 1, Pending at cost 0: approval gives Cost Error, a client may not
    /// cost it, and only an Accepted job can be completed, so it stays Pending.
    /// </summary>
    [Fact]
    public void JobRules_ApprovalNeedsACostAndOnlyObrovelsCost()
    {
        using var app = new Session(Session.Jane);
        app.Do("tab MY JOBS", "item projectsList 2", "answer Approve Project");
        Assert.Contains("[alert] Cost Error!", app.Do("tap Update Status"));
        Assert.Contains("Only Obrovel Update Costs", app.Do("tap Update Cost"));
        Assert.Contains("You can only indicate Accepted Project as Completed", app.Do("answer Indicate Completed", "tap Update Status"));
        Assert.Equal("Pending", app.Server.jobs.Single(j => j.ID == 1).project_status);
    }

    /// <summary>
    /// Non-numeric "abc" is refused for both amount and cost; the app stays on NewPayment, the
    /// payment count stays at the seeded 2 and job 1's cost stays 0.
    /// </summary>
    [Fact]
    public void JobRules_AmountsThatAreNotNumbersAreRefused()
    {
        using var app = new Session(Session.Okello);
        app.Do("tab JOBS", "item projectsList 2", "answer Add Payment", "tap Add Payments", "type txtAmount abc");
        var refused = app.Do("tap cmdCreatePayment");
        Assert.Contains("Error: the amount must be a positive whole number", refused);
        Assert.Contains("(NewPayment)", refused);
        Assert.Equal(2, app.Server.payments.Count);
        Assert.Contains("Error: the cost must be a positive number", app.Do("back", "tap Update Cost", "type txt_cost abc", "tap cmdSubmit"));
        Assert.Equal(0, app.Server.jobs.Single(j => j.ID == 1).project_cost);
    }
}
