// Stand-in for the app's backend (auth.aspx, datamanager.aspx, mobile_api.aspx, user_sms_api.aspx,
// user_admin.aspx) and for the mobile-money service, which are not part of this project and cannot be
// had. Written from the app's callers (../../shared/backend.md): every reply is computed from the kept
// state and the request. Passwords (password, newpassword, u_pass, pass) are read only from the form body of
// a POST, never from the URL; every other value from the query. Settings: --urls (default
// http://127.0.0.1:5080), --state (the JSON state file).
using System.Globalization;
using System.Text.Json;
using StandInServer;

Backend.Build(args).Run();

namespace StandInServer
{
    public static class Backend
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var app = builder.Build();
            var path = app.Configuration["state"] ?? "state.json";
            var api = new Api(State.Load(path), path, app.Logger);
            app.MapMethods("/{page}", ["GET", "POST"], (string page, HttpRequest request) => api.Handle(page, request));
            // The public collection API at this path also requires an Authorization bearer token,
            // an X-Target-Environment header and a subscription-key header, and it rejects a
            // request that lacks them. This stub checks none of these, and none of the currency
            // and externalId fields of the body. It also serves no status query, which the public
            // API answers with a GET on this path followed by the reference id.
            app.MapPost("/collection/v1_0/requesttopay", (HttpRequest request) => Api.RequestToPay(request));
            return app;
        }
    }

    public class Api
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Secrets = ["password", "newpassword", "u_pass", "pass"];
        readonly State s;
        readonly string path;
        readonly ILogger log;

        public Api(State state, string path, ILogger log)
        {
            s = state;
            this.path = path;
            this.log = log;
        }

        static IResult Text(string text) => Results.Text(text);
        static IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, State.Json), "application/json");
        static IResult Fail(int status, string text) => Results.Text(text, statusCode: status);
        static int Int(string text) => int.Parse(text, Inv);
        static double Num(string text) => double.Parse(text, Inv);

        public IResult Handle(string page, HttpRequest request)
        {
            string Q(string key) => !Secrets.Contains(key) ? request.Query[key].FirstOrDefault()
                : request.HasFormContentType ? request.Form[key].FirstOrDefault() : null;
            var op = (Q("data") ?? Q("act") ?? "").ToLowerInvariant();
            lock (s)
            {
                try
                {
                    var reply = page.ToLowerInvariant() switch
                    {
                        "auth.aspx" => Auth(op, Q),
                        "datamanager.aspx" => DataManager(op, Q),
                        "mobile_api.aspx" => Shop(op, Q),
                        "user_sms_api.aspx" or "user_admin.aspx" => Admin(op, Q),
                        _ => null,
                    };
                    s.Save(path);
                    return reply ?? Fail(404, "Error: unknown request");
                }
                catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
                {
                    return Fail(400, "Error: " + e.Message);
                }
            }
        }

        User UserById(int id) => s.users.FirstOrDefault(u => u.ID == id);

        User UserByName(string name) => s.users.FirstOrDefault(u =>
            string.Equals(u.username, name, StringComparison.OrdinalIgnoreCase) || string.Equals(u.user_email, name, StringComparison.OrdinalIgnoreCase));

        static User Public(User u) => u with { user_password = null, services = null, firebase_id = null };

        void Sms(string phone, string text) => log.LogInformation("SMS to {Phone}: {Text}", phone, text);

        static string NewPassword() => Random.Shared.Next(100000, 999999).ToString(Inv);

        bool Taken(string email, string phone) => s.users.Any(u =>
            (!string.IsNullOrEmpty(email) && string.Equals(u.user_email, email, StringComparison.OrdinalIgnoreCase))
            || (!string.IsNullOrEmpty(phone) && u.user_phone == phone));

        IResult Auth(string op, Func<string, string> q)
        {
            switch (op)
            {
                case "login":
                    var user = UserByName(q("username"));
                    return Json(user != null && user.user_password == q("password") ? new[] { Public(user) } : Array.Empty<User>());
                case "reset":
                    var forgot = UserByName(q("username"));
                    if (forgot == null)
                        return Text("Error: no account for " + q("username"));
                    forgot.user_password = NewPassword();
                    Sms(forgot.user_phone, "Your new password is " + forgot.user_password);
                    return Text("A new password has been sent by SMS to " + forgot.user_phone);
                case "changepassword":
                    var changing = UserByName(q("username"));
                    if (changing == null || changing.user_password != q("password"))
                        return Text("Access Denied. The current password is wrong");
                    if (string.IsNullOrEmpty(q("newpassword")))
                        return Text("Error: the new password is empty");
                    changing.user_password = q("newpassword");
                    return Text("Password Changed");
                case "new client":
                    string name = q("u_name"), phone = q("u_phone"), email = q("u_email"), login = q("login_name");
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(q("u_pass")))
                        return Fail(400, "Error: name, phone and password are required");
                    if (Taken(email, phone) || (!string.IsNullOrEmpty(login) && UserByName(login) != null))
                        return Fail(409, "Error: the email or phone is already registered");
                    var client = new User
                    {
                        ID = State.NextId(s.users, u => u.ID), full_name = name, user_phone = phone, user_email = email,
                        username = string.IsNullOrEmpty(login) ? phone : login, user_password = q("u_pass"),
                        office_address = q("u_address"), user_role = "Client", user_status = "Active", last_update = DateTime.Now,
                    };
                    s.users.Add(client);
                    return Text("Account Created. Log in as " + client.username);
            }
            return null;
        }

        Job Listed(Job j)
        {
            User eng = UserById(j.eng_ID), client = UserById(j.client_id);
            return j with { eng_name = eng?.full_name, eng_phone = eng?.user_phone, client_name = client?.full_name, client_phone = client?.user_phone };
        }

        Payment Listed(Payment p) => p with { EngineerName = UserById(Int(p.eng_id))?.full_name, clientName = UserById(p.client_id)?.full_name };

        static double Km(double lat1, double lon1, double lat2, double lon2)
        {
            static double Rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2)
                    + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }

        static DateTime Day(string text) => DateTime.ParseExact(text, "MM-dd-yyyy", Inv);

        IResult DataManager(string op, Func<string, string> q)
        {
            var obrovels = s.users.Where(u => u.user_role == "Obrovel");
            switch (op)
            {
                case "updatefirebaseid":
                    var device = UserById(Int(q("EngID")));
                    if (device == null)
                        return Text("No account to update");
                    device.firebase_id = q("FirebaseID");
                    return Text("Updated");
                case "updatelocation":
                    var mover = UserById(Int(q("engID")));
                    if (mover == null)
                        return Text("No account to update");
                    mover.curr_lat = Num(q("latitude"));
                    mover.curr_long = Num(q("longitude"));
                    mover.last_update = DateTime.Now;
                    return Text("Location Updated");
                case "engineerdashboard":
                    var engId = Int(q("engID"));
                    if (!obrovels.Any(u => u.ID == engId))
                        return Json(Array.Empty<object>());
                    var jobs = s.jobs.Where(j => j.eng_ID == engId).ToList();
                    double paid = s.payments.Where(p => p.eng_id == engId.ToString(Inv)).Sum(p => p.amount);
                    double owed = jobs.Where(j => j.project_status is "Accepted" or "Completed").Sum(j => j.project_cost);
                    return Json(new[]
                    {
                        new
                        {
                            TotalPaid = paid, TotalUnpaid = Math.Max(0, owed - paid),
                            TotalJobs = jobs.Count(j => j.project_status == "Completed"),
                            TotalPendingJobs = jobs.Count(j => j.project_status is "Pending" or "Accepted"),
                            TotalClients = jobs.Select(j => j.client_id).Distinct().Count(),
                        },
                    });
                case "servicecategories":
                    var txt = q("txt") ?? "";
                    return Json(s.service_categories.Where(c => c.category_name.Contains(txt, StringComparison.OrdinalIgnoreCase))
                        .Select(c => c with { ProviderCount = obrovels.Count(u => u.services.Contains(c.ID)) }));
                case "addproject":
                    int clientId = Int(q("client_id")), engineer = Int(q("eng_ID"));
                    if (UserById(clientId)?.user_role != "Client")
                        return Text("Error: only a client can book a job");
                    if (!obrovels.Any(u => u.ID == engineer))
                        return Text("Error: no such obrovel");
                    var job = new Job
                    {
                        ID = State.NextId(s.jobs, j => j.ID), project_name = q("proj_name"), project_details = q("proj_details"),
                        start_date = Day(q("start_date")), end_date = Day(q("end_date")), client_id = clientId, eng_ID = engineer,
                        project_category = q("proj_category"), project_location = q("proj_location"), project_status = "Pending",
                    };
                    s.jobs.Add(job);
                    return Text("Job Card No. " + job.ID + " Created. The obrovel will cost it and contact you");
                case "myprojects":
                    var mine = Int(q("client_id"));
                    return Json(s.jobs.Where(j => j.client_id == mine).OrderByDescending(j => j.ID).Select(Listed));
                case "engineerprojects":
                    var who = q("engineerID");
                    var id = int.TryParse(who, out var number) ? number : UserByName(who)?.ID ?? 0;
                    return Json(s.jobs.Where(j => j.eng_ID == id).OrderByDescending(j => j.ID).Select(Listed));
                case "engineersearch":
                case "engineersearchlist":
                    int service = Int(q("service"));
                    double lat = Num(q("lg")), lon = Num(q("lt"));
                    return Json(obrovels.Where(u => u.services.Contains(service))
                        .Select(u => Public(u) with { dist = Km(lat, lon, u.curr_lat, u.curr_long) }).OrderBy(u => u.dist));
                case "newobrovel":
                    string name = q("obrovel_name"), phone = q("phone"), email = q("email");
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(email))
                        return Text("Registration failed: name, phone and email are required");
                    if (Taken(email, phone))
                        return Text("Registration failed: the email or phone is already registered");
                    var offered = q("services") ?? "";
                    var obrovel = new User
                    {
                        ID = State.NextId(s.users, u => u.ID), full_name = name, user_phone = phone, user_email = email, username = email,
                        eng_qualification = q("qualif"), user_speciality = offered, user_role = "Obrovel", user_status = "Available",
                        user_password = NewPassword(), last_update = DateTime.Now,
                        services = s.service_categories.Where(c => offered.Contains(c.category_name, StringComparison.OrdinalIgnoreCase)).Select(c => c.ID).ToList(),
                    };
                    s.users.Add(obrovel);
                    Sms(phone, "Log in as " + email + " with password " + obrovel.user_password);
                    return Text("Account Created. Your login details have been sent by SMS to " + phone);
                case "checkstatus":
                    return Text(UserById(Int(q("engID")))?.user_status ?? "Unknown");
                case "updatestatus":
                    var worker = obrovels.FirstOrDefault(u => u.ID == Int(q("engID")));
                    if (worker == null)
                        return Text("Error: no such obrovel");
                    worker.user_status = worker.user_status == "Available" ? "Unavailable" : "Available";
                    return Text("Status changed to " + worker.user_status);
                case "newpayment":
                    if (!int.TryParse(q("amount"), NumberStyles.None, Inv, out var amount) || amount <= 0)
                        return Text("Error: the amount must be a positive whole number");
                    var payer = Int(q("client_id"));
                    if (UserById(payer) == null)
                        return Text("Error: no such client");
                    var payment = new Payment
                    {
                        ID = State.NextId(s.payments, p => p.ID), paydate = DateTime.Now, amount = amount, client_id = payer,
                        eng_id = q("eng_id"), pay_comments = q("comments"),
                    };
                    s.payments.Add(payment);
                    return Text("Payment of " + amount.ToString("N0", Inv) + " recorded. Receipt No. " + payment.ID);
                case "clientreceipts":
                    var from = Int(q("client_id"));
                    return Json(s.payments.Where(p => p.client_id == from).OrderByDescending(p => p.ID).Select(Listed));
                case "obrovelreceipts":
                    var to = q("obrovel_id");
                    return Json(s.payments.Where(p => p.eng_id == to).OrderByDescending(p => p.ID).Select(Listed));
                case "editproject":
                    var edited = s.jobs.FirstOrDefault(j => j.ID == Int(q("ID")));
                    if (edited == null)
                        return Text("Error: no such job");
                    if (!double.TryParse(q("proj_cost"), NumberStyles.Float, Inv, out var cost) || cost <= 0)
                        return Text("Error: the cost must be a positive number");
                    edited.project_cost = cost;
                    edited.start_date = Day(q("start_date"));
                    edited.end_date = Day(q("end_date"));
                    return Text("Job " + edited.ID + " costed at " + cost.ToString("N0", Inv));
                case "projectstatus":
                    var moved = s.jobs.FirstOrDefault(j => j.ID == Int(q("projID")));
                    if (moved == null)
                        return Text("Error: no such job");
                    moved.project_status = q("project_status");
                    return Text("Job " + moved.ID + " is now " + moved.project_status);
            }
            return null;
        }

        IResult Admin(string op, Func<string, string> q) => op switch
        {
            "clientlist" => Json(s.users.Where(u => u.user_role == "Client").Select(Public)),
            "mymessages" => Json(s.messages.Where(m => m.user_name == q("username"))),
            _ => null,
        };

        Cart OpenCart(string number) => s.carts.FirstOrDefault(c => c.cartNo == Int(number) && c.status == "Open");

        IEnumerable<object> Lines(int cartNo) =>
            from line in s.cart_lines
            where line.cartNo == cartNo
            join p in s.products on line.itemID equals p.ID
            select new
            {
                line.ID, cartID = cartNo, item_id = p.ID.ToString(Inv), itemID = p.ID, p.product_name, p.price, p.photo,
                p.description, line.qty, total = p.price * line.qty, total_amount = p.price * line.qty,
            };

        IResult Shop(string op, Func<string, string> q)
        {
            switch (op)
            {
                case "fullmenu":
                    return Json(s.products);
                case "featured":
                    return Json(s.products.Where(p => p.featured));
                case "latest":
                    return Json(s.products.OrderByDescending(p => p.date_added));
                case "categories":
                    return Json(s.product_categories);
                case "createcart":
                    var wanted = int.TryParse(q("cartNo"), out var n) ? n : 0;
                    var cartNo = wanted > 0 && s.carts.All(c => c.cartNo != wanted) ? wanted : State.NextId(s.carts, c => c.cartNo);
                    s.carts.Add(new Cart { cartNo = cartNo, username = q("username"), status = "Open", date_added = DateTime.Now });
                    return Text(cartNo.ToString(Inv));
                case "additem":
                    var cart = OpenCart(q("cartNo"));
                    var product = s.products.FirstOrDefault(p => p.ID == Int(q("itemID")));
                    if (cart == null || product == null)
                        return Fail(404, "Error: no such cart or product");
                    var line = s.cart_lines.FirstOrDefault(l => l.cartNo == cart.cartNo && l.itemID == product.ID);
                    if (line != null)
                        line.qty++;
                    else
                        s.cart_lines.Add(new CartLine { ID = State.NextId(s.cart_lines, l => l.ID), cartNo = cart.cartNo, itemID = product.ID, qty = 1 });
                    return Text(s.cart_lines.Count(l => l.cartNo == cart.cartNo).ToString(Inv));
                case "getcart":
                    return Json(Lines(Int(q("cartNo"))));
                case "deleteitem":
                    return Text(s.cart_lines.RemoveAll(l => l.ID == Int(q("cid"))) > 0 ? "Item Deleted" : "Error: no such item");
                case "changeqty":
                    var changed = s.cart_lines.FirstOrDefault(l => l.ID == Int(q("cid")));
                    if (changed == null)
                        return Text("Error: no such item");
                    if (!int.TryParse(q("qty"), NumberStyles.None, Inv, out var qty) || qty <= 0)
                        return Text("Error: the quantity must be a positive whole number");
                    changed.qty = qty;
                    return Text("Quantity changed to " + qty);
                case "shippinginfo":
                    return Json(s.shipping);
                case "addwishlist":
                    var fan = UserByName(q("username"));
                    var wish = Int(q("itemID"));
                    if (fan == null)
                        return Text("Please log in to keep a wishlist");
                    if (s.wishlist.Any(w => w.username == fan.username && w.itemID == wish))
                        return Text("Already in your wishlist");
                    s.wishlist.Add(new Wish { username = fan.username, itemID = wish });
                    return Text("Added to your wishlist");
                case "productimages":
                    var shown = Int(q("prodImg"));
                    return Json(s.photos.Where(p => p.productID == shown));
                case "productcomments":
                    return Json(s.comments.Where(c => c.productID == q("prodID")).OrderByDescending(c => c.comment_date));
                case "addcomment":
                    string prodId = q("prodID"), by = q("username");
                    if (!s.products.Any(p => p.ID.ToString(Inv) == prodId))
                        return Text("Error: no such product");
                    if (s.comments.Any(c => c.productID == prodId && c.comment_by == by))
                        return Text("Error: you have already reviewed this product");
                    var rating = Int(q("rating"));
                    if (rating < 1 || rating > 5)
                        return Text("Error: the rating must be from 1 to 5");
                    s.comments.Add(new Comment
                    {
                        ID = State.NextId(s.comments, c => c.ID), productID = prodId, comment_by = by, comment_text = q("comments"),
                        rating = rating, comment_date = DateTime.Now,
                    });
                    return Text("Thank you for your review");
                case "orderhistory":
                    return Json(s.carts.Where(c => c.username == q("username") && c.status == "Ordered").Select(c => new
                    {
                        ID = c.cartNo, c.date_added, added_by = c.username, c.total_price, shipping = "Cash on delivery", cart_checkout = "Yes",
                    }));
                case "confirmpay":
                    var order = OpenCart(q("cartNo"));
                    if (order == null || !s.cart_lines.Any(l => l.cartNo == order.cartNo))
                        return Text("Order not confirmed: the cart is empty or already closed");
                    order.status = "Ordered";
                    order.payphone = q("payphone");
                    order.total_price = Num(q("totalamount"));
                    return Text("Order " + order.cartNo + " completed. Pay UGX " + order.total_price.ToString("N0", Inv) + " cash on delivery");
                case "cancelorder":
                    var cancelled = OpenCart(q("cartNo"));
                    if (cancelled == null)
                        return Text("Error: no open order " + q("cartNo"));
                    cancelled.status = "Cancelled";
                    return Text("Order " + cancelled.cartNo + " cancelled");
                case "clientprofile":
                    var profile = UserByName(q("username"));
                    return Json(profile == null ? Array.Empty<User>() : new[] { Public(profile) });
                case "passwordcheck":
                    return Text(UserByName(q("username"))?.user_password == q("pass") ? "OK" : "Denied");
                case "passwordchange":
                    var owner = UserByName(q("username"));
                    if (owner == null || string.IsNullOrEmpty(q("pass")))
                        return Text("Error: password not changed");
                    owner.user_password = q("pass");
                    return Text("Password Changed");
            }
            return null;
        }

        /// <summary>The mobile-money stand-in: a valid request is left pending; nothing is ever paid.</summary>
        public static async Task<IResult> RequestToPay(HttpRequest request)
        {
            try
            {
                using var body = await JsonDocument.ParseAsync(request.Body);
                var amount = body.RootElement.GetProperty("amount").GetDecimal();
                var payer = body.RootElement.GetProperty("payer").GetProperty("partyId").GetString();
                // The public API answers an accepted request with 202 Accepted and an empty body,
                // and the caller fetches the status later. This stub instead answers 200 with a
                // JSON body that already holds the reference id, amount, payer and a PENDING
                // status. It also takes whatever X-Reference-Id it is given, while the public API
                // wants a UUID it has not seen before.
                return Json(new { referenceId = request.Headers["X-Reference-Id"].ToString(), amount, payer, status = "PENDING", paid = false });
            }
            catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
            {
                return Fail(400, "Error: " + e.Message);
            }
        }
    }
}
