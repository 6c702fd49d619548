namespace lanvodor.model
{
    /// <summary>
    /// Shop endpoints; a second MobileConfig with other values exists in namespace
    /// lanvodor.Libraries.
    /// </summary>
    public class MobileConfig
    {
        public static string ApplInk = "https://www.sampleshop.example/API/";
        public static string AppName = "Sample Shop";
        public static string PhotolInk = "https://www.sampleshop.example/img/category_img/";
        public static string EngineerPhotolInk = "https://www.sampleshop.example/COOPERP/EngineerPhotos/";
        public static string PaymentLink = "https://sandbox.momodeveloper.mtn.com/collection/v1_0/requesttopay";
    }
}
