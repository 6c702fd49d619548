/*
 * Extra product photo whose link prefixes the file name with the product image URL.
 */
namespace lanvodor.model
{
    public class ProductPhotoModel
    {
        public int ID { get; set; }
        public int productID { get; set; }
        public string photo { get; set; }
        public string photoLink { get { return "https://shop.sampleshop.example/img/product-img/" + this.photo; } }

    }
}
