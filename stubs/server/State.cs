// Stand-in for the app's backend (not part of this project, and not to be had): the records it keeps.
// Field names are the app's model property names, so replies bind as they are.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StandInServer;

public record User
{
    public int ID { get; set; }
    public string full_name { get; set; }
    public string user_phone { get; set; }
    public string user_email { get; set; }
    public string user_speciality { get; set; }
    public string office_address { get; set; }
    public string user_status { get; set; }
    public DateTime account_validity { get; set; }
    public int eng_rating { get; set; }
    public double curr_lat { get; set; }
    public double curr_long { get; set; }
    public string username { get; set; }
    public string photo { get; set; }
    public string profile { get; set; }
    public DateTime last_update { get; set; }
    public string user_password { get; set; }
    public string user_role { get; set; }
    public string eng_qualification { get; set; }
    public List<int> services { get; set; } = new();
    public string firebase_id { get; set; }
    /// <summary>Kilometres from the searcher; only in search replies.</summary>
    public double? dist { get; set; }
}

public record ServiceCategory
{
    public int ID { get; set; }
    public string category_name { get; set; }
    public string img { get; set; }
    public int? ProviderCount { get; set; }
}

public record Job
{
    public int ID { get; set; }
    public string project_name { get; set; }
    public string project_details { get; set; }
    public double project_cost { get; set; }
    public DateTime start_date { get; set; }
    public DateTime end_date { get; set; }
    public int client_id { get; set; }
    public string project_status { get; set; }
    public string project_category { get; set; }
    public string project_location { get; set; }
    public int eng_ID { get; set; }
    public string eng_name { get; set; }
    public string eng_phone { get; set; }
    public string client_name { get; set; }
    public string client_phone { get; set; }
}

public record Payment
{
    public int ID { get; set; }
    public DateTime paydate { get; set; }
    public int amount { get; set; }
    public string eng_id { get; set; }
    public string pay_comments { get; set; }
    public int client_id { get; set; }
    public string EngineerName { get; set; }
    public string clientName { get; set; }
}

public record Product
{
    public int ID { get; set; }
    public int categoryID { get; set; }
    public string product_name { get; set; }
    public double price { get; set; }
    public string description { get; set; }
    public string available_qty { get; set; }
    public string photo { get; set; }
    public string owner { get; set; }
    public bool featured { get; set; }
    public DateTime date_added { get; set; }
}

public record ProductCategory
{
    public int ID { get; set; }
    public string product_typ { get; set; }
    public string category_name { get; set; }
    public string description { get; set; }
    public string photo { get; set; }
}

public record ProductPhoto
{
    public int ID { get; set; }
    public int productID { get; set; }
    public string photo { get; set; }
}

public record Comment
{
    public int ID { get; set; }
    public string comment_text { get; set; }
    public string comment_by { get; set; }
    public int rating { get; set; }
    public string productID { get; set; }
    public DateTime comment_date { get; set; }
}

/// <summary>A cart; once checked out it is an order.</summary>
public record Cart
{
    public int cartNo { get; set; }
    public string username { get; set; }
    public string status { get; set; }
    public DateTime date_added { get; set; }
    public double total_price { get; set; }
    public string payphone { get; set; }
}

public record CartLine
{
    public int ID { get; set; }
    public int cartNo { get; set; }
    public int itemID { get; set; }
    public int qty { get; set; }
}

public record Shipping
{
    public int ID { get; set; }
    public string destination { get; set; }
    public string delivery_type { get; set; }
    public string notes { get; set; }
    public double amount { get; set; }
    public double extra_charge { get; set; }
}

public record Wish
{
    public string username { get; set; }
    public int itemID { get; set; }
}

public record Message
{
    public int ID { get; set; }
    public string messageText { get; set; }
    public string receipients { get; set; }
    public int no_receipients { get; set; }
    public DateTime date_sent { get; set; }
    public double total_cost { get; set; }
    public string sent_status { get; set; }
    public string user_name { get; set; }
}

public class State
{
    public static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true,
    };

    public List<User> users { get; set; } = new();
    public List<ServiceCategory> service_categories { get; set; } = new();
    public List<Job> jobs { get; set; } = new();
    public List<Payment> payments { get; set; } = new();
    public List<Product> products { get; set; } = new();
    public List<ProductCategory> product_categories { get; set; } = new();
    public List<ProductPhoto> photos { get; set; } = new();
    public List<Comment> comments { get; set; } = new();
    public List<Cart> carts { get; set; } = new();
    public List<CartLine> cart_lines { get; set; } = new();
    public List<Shipping> shipping { get; set; } = new();
    public List<Wish> wishlist { get; set; } = new();
    public List<Message> messages { get; set; } = new();

    /// <summary>The state file, seeded from seed.json when it is absent.</summary>
    public static State Load(string path)
    {
        var file = File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "seed.json");
        return JsonSerializer.Deserialize<State>(File.ReadAllText(file), Json);
    }

    public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this, Json));

    public static int NextId<T>(IEnumerable<T> items, Func<T, int> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;
}
