namespace lanvodor.Libraries
{
    /// <summary>
    /// Endpoints used by code in lanvodor.Libraries; same class name as in lanvodor.model, so
    /// the namespace decides which is used.
    /// </summary>
    class MobileConfig
    {
        public static string ApplInk = "https://shop.sampleshop.example/mobile/";
        /// <summary>
        /// The doubled trailing slash is part of every photo address built from it.
        /// </summary>
        public static string PhotolInk = "https://shop.sampleshop.example/assets/images/product//";
        public static string UserPhotolInk = "https://shop.sampleshop.example/img/user-img/";
        public static string ServicePhotolInk = "https://www.sampleshop.example/img/category_img/";
        public static string AppName = "Sample Academy";
        /// <summary>
        /// Returns the current static value, so any reassignment of ApplInk is seen here.
        /// </summary>
        public static string GetWebAddress()
        {
            return ApplInk;
        }
        public static string GetPhotoAddress()
        {
            return PhotolInk;
        }
    }
}
