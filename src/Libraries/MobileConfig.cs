namespace lanvodor.Libraries
{
    /// <summary>
    /// Endpoints used by code in lanvodor.Libraries; same class name as in lanvodor.model, so
    /// the namespace decides which is used.
    /// </summary>
    class MobileConfig
    {
        public static string AppLink = "https://shop.sampleshop.example/mobile/";
        /// <summary>
        /// The doubled trailing slash is part of every photo address built from it.
        /// </summary>
        public static string PhotoLink = "https://shop.sampleshop.example/assets/images/product//";
        public static string UserPhotoLink = "https://shop.sampleshop.example/img/user-img/";
        public static string ServicePhotoLink = "https://www.sampleshop.example/img/category_img/";
        public static string AppName = "Sample Academy";
        /// <summary>
        /// Returns the current static value, so any reassignment of AppLink is seen here.
        /// </summary>
        public static string GetWebAddress()
        {
            return AppLink;
        }
        public static string GetPhotoAddress()
        {
            return PhotoLink;
        }
    }
}
