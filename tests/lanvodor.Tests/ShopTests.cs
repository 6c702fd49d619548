/*
 * Follows a shopper, usually Jane, from the shop through product details, the cart, checkout and
 * ordering, and then the shopping profile, by typing commands into a Session. The open cart's
 * number is kept in the "cartno" preference. Tests compare it with what screens show and with the
 * server's carts, which Session.Server reads again from the state file on each access. Answers to
 * confirm dialogs are typed just before the tap that raises them. Totals are checked as the labels
 * print them, such as 30,000 for two taps at 15,000.
 */
using Xunit;

namespace lanvodor.Tests;

/// <summary>J12 to J16: the shop, products, the cart, checking out and orders.</summary>
public class ShopTests
{
    /// <summary>
    /// Counts Jane's carts still marked Open on the server. Tests expect 1 after a first visit,
    /// after ordering and after cancelling.
    /// </summary>
    static int Carts(Session app) => app.Server.carts.Count(c => c.username == "jane" && c.status == "Open");

    [Fact]
    public void J12_ShopShowsProductsCreatesOneCartAndBrowsesCategories()
    {
        using var app = new Session(Session.Jane);
        var shop = app.Do("tap View Shop");
        // The first visit creates a cart, and the toast must quote the same number the app stored
        // under "cartno".
        Assert.Contains("[toast] New Cart Created. No: " + app.Preference("cartno"), shop);
        Assert.Contains("1. WATER TAP | UGX 15,000", shop);
        Assert.Contains("1. LIGHT BULB | UGX 3,000", shop);
        // A second visit reuses the stored cart, shown by "Your Cart has" and by the count of Open
        // carts staying at 1.
        Assert.Contains("Your Cart has", app.Do("back", "tap View Shop"));
        Assert.Equal(1, Carts(app));
        // Item 2 of the category menu keeps only that category's products, so the water tap must
        // not appear.
        var category = app.Do("tap cmdCategoryIcon", "item lv_menuList 2");
        Assert.Contains("SHOPPING CENTRE :: ELECTRICAL SUPPLIES", category);
        Assert.Contains("SWITCH SOCKET", category);
        Assert.DoesNotContain("WATER TAP", category);
        // The menu icon brings back the full list, where the light bulb is item 12.
        Assert.Contains("12. LIGHT BULB", app.Do("tap cmdMenuIcon"));
        Assert.Contains("(Cart)", app.Do("tap cmdCartIcon"));
    }

    [Fact]
    public void J13_ProductDetailsAddsToCartAndWishlistAndTakesAReview()
    {
        using var app = new Session(Session.Jane);
        // Visiting the shop and going back first creates the cart that ADD TO CART then fills.
        app.Do("tap View Shop", "back");
        var details = app.Do("item lv_fundishop 1");
        Assert.Contains("carousel: [https://shop.sampleshop.example/img/product-img/p1a.jpg] | https://shop.sampleshop.example/img/product-img/p1b.jpg", details);
        Assert.Contains("1. John Mukasa | Solid tap, no leaks", details);
        Assert.Contains("[toast] Item Added. Cart has 1 Items", app.Do("answer Yes", "tap ADD TO CART"));
        Assert.Contains("[toast] Added to your wishlist", app.Do("answer Yes", "tap ADD TO WISHLIST"));
        // Tapping txtRating sets the rating that the server later stores as 4 with this review.
        app.Do("tap cmdComment", "type txtComments Works well", "tap txtRating");
        Assert.Contains("[toast] Thank you for your review", app.Do("tap cmdSubmit"));
        Assert.Contains(app.Server.comments, c => c.productID == "1" && c.comment_by == "Jane Doe" && c.rating == 4);
        // Tapping the image moves on to the second photo.
        Assert.Contains("Photo 2", app.Do("tap img_photo"));
    }

    [Fact]
    public void J13_ASecondReviewBySameUserIsRefused()
    {
        using var app = new Session(Session.Jane);
        // Submits a first review, then tries a second one as the same user.
        app.Do("item lv_fundishop 1", "tap cmdComment", "type txtComments Good", "tap cmdSubmit", "tap cmdComment", "type txtComments Again");
        Assert.Contains("already posted a comment", app.Do("tap cmdSubmit"));
        Assert.Single(app.Server.comments, c => c.comment_by == "Jane Doe");
    }

    [Fact]
    public void J14_CartShowsTotalsShippingAndChangesLines()
    {
        using var app = new Session(Session.Jane);
        // Product 1 is added twice to the same cart, giving quantity 2.
        app.Do("tap View Shop", "back", "item lv_fundishop 1", "answer Yes", "tap ADD TO CART", "answer Yes", "tap ADD TO CART");
        var cart = app.Do("tap cmdViewCart", "pick txtDestination Entebbe", "pick txtDeliveryType Express");
        // The line total is the quantity times the unit price: 2 × 15,000 = 30,000.
        Assert.Contains("1. Water Tap | Quantity: 2 | Unit Price: 15,000 | 30,000", cart);
        Assert.Contains("lbl_shipping: label: 13,000", cart);
        Assert.Contains("lbl_finaltotal: label: 44,000", cart);
        // Setting the quantity to 3 gives a subtotal of 3 × 15,000 = 45,000, and the server's line
        // for the stored cart must also hold 3.
        Assert.Contains("lbl_subtotal: label: 45,000", app.Do("answer Change Quantity", "answer 3", "item lv_menuList 1"));
        Assert.Equal(3, app.Server.cart_lines.Single(l => l.cartNo.ToString() == app.Preference("cartno")).qty);
        // Deleting the only line needs a YES, after which the subtotal label prints "00".
        var emptied = app.Do("answer Delete Item", "answer YES", "item lv_menuList 1");
        Assert.Contains("[toast] Item Deleted", emptied);
        Assert.Contains("lbl_subtotal: label: 00", emptied);
    }

    [Fact]
    public void J14_CheckoutNeedsLoginAndAShippingChoice()
    {
        // A guest who taps CHECKOUT is sent to Login instead.
        using (var guest = new Session())
            Assert.Contains("(Login)", guest.Do("tap View Shop", "tap cmdCartIcon", "tap CHECKOUT"));
        using var app = new Session(Session.Jane);
        app.Do("tap View Shop", "back", "item lv_fundishop 1", "answer Yes", "tap ADD TO CART", "tap cmdViewCart");
        // Checkout is refused until a destination is picked. Only the destination is then picked,
        // with no delivery type.
        Assert.Contains("You MUST select a shipping option first", app.Do("tap CHECKOUT"));
        Assert.Contains("AMOUNT PAYABLE:/ UGX 21,000", app.Do("pick txtDestination Kampala", "tap CHECKOUT"));
        // Going back to the cart shows a final total of 16,000 for the Kampala choice.
        Assert.Contains("lbl_finaltotal: label: 16,000", app.Do("back"));
    }

    [Fact]
    public void J15_ConfirmOrderCompletesTheOrderAndOpensANewCart()
    {
        using var app = new Session(Session.Jane);
        app.Do("tap View Shop", "back", "item lv_fundishop 3", "answer Yes", "tap ADD TO CART", "tap cmdViewCart", "pick txtDestination Kampala", "tap CHECKOUT");
        // The order number is read before confirming, because completing the order switches the
        // app to a new cart.
        var order = int.Parse(app.Preference("cartno"));
        // The first CONFIRM ORDER opens the confirmation page, and the second one completes the
        // order.
        var confirmed = app.Do("tap CONFIRM ORDER", "tap CONFIRM ORDER");
        Assert.Contains($"Order {order} completed. Pay UGX 11,000", confirmed);
        Assert.Contains("<Back to Home>", confirmed);
        Assert.Equal("Ordered", app.Server.carts.Single(c => c.cartNo == order).status);
        Assert.Contains("(ClientDashBoard)", app.Do("tap Back to Home"));
        // After going home, a different cart number is stored, and it is the only Open cart.
        Assert.NotEqual(order.ToString(), app.Preference("cartno"));
        Assert.Equal(1, Carts(app));
    }

    [Fact]
    public void J15_CancelOrderCancelsAndOpensANewCart()
    {
        using var app = new Session(Session.Jane);
        app.Do("tap View Shop", "back", "item lv_fundishop 3", "answer Yes", "tap ADD TO CART", "tap cmdViewCart", "pick txtDestination Kampala", "tap CHECKOUT", "tap CONFIRM ORDER");
        var order = int.Parse(app.Preference("cartno"));
        // Cancelling offline stays on the confirmation page and keeps the same stored cart number.
        Assert.Contains("(PayConfirmation)", app.Do("offline", "tap CANCEL ORDER"));
        Assert.Equal(order.ToString(), app.Preference("cartno"));
        // Back online, the same cancel goes through and names the order.
        Assert.Contains($"Order {order} cancelled", app.Do("online", "tap CANCEL ORDER"));
        Assert.Equal("Cancelled", app.Server.carts.Single(c => c.cartNo == order).status);
        Assert.Equal(1, Carts(app));
    }

    [Fact]
    public void J16_ShoppingProfileListsOrdersAndTheirLines()
    {
        using var app = new Session(Session.Jane);
        // Item 1 of the shopping profile opens the orders list, which must show order 20001.
        var orders = app.Do("tab MY PROFILE", "tap My Shopping Profile", "item lv_menuList 1");
        Assert.Contains("(MyOrders)", orders);
        Assert.Contains("20001", orders);
        var details = app.Do("answer Yes", "item lv_menuList 1");
        Assert.Contains("ORDER NO :: 20001", details);
        Assert.Contains("Light Bulb", details);
        Assert.Contains("lbl_subtotal: label: 33,000", details);
        Assert.Contains("lbl_finaltotal: label: 34,000", details);
        // Item 3 of the profile menu opens the privacy policy page.
        Assert.Contains("PRIVACY POLICY", app.Do("back", "back", "item lv_menuList 3"));
    }
}
