namespace lanvodor.model
{
    /// <summary>
    /// Shop endpoints; a second MobileConfig with other values exists in namespace
    /// lanvodor.Libraries.
    /// </summary>
    public class MobileConfig
    {
        public static string AppLink = "https://www.sampleshop.example/API/";
        public static string AppName = "Sample Shop";
        public static string PhotoLink = "https://www.sampleshop.example/img/category_img/";
        public static string EngineerPhotoLink = "https://www.sampleshop.example/COOPERP/EngineerPhotos/";
        public static string PaymentLink = "https://sandbox.momodeveloper.mtn.com/collection/v1_0/requesttopay";
    }
}
