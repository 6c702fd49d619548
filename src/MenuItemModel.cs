namespace lanvodor
{
    /// <summary>
    /// A dashboard or menu tile: icon, caption and the value shown under it.
    /// </summary>
    public class MenuItemModel
    {
        public MenuItemModel(string menu_image, string menu_label, string menu_details)
        {
            this.menu_image = menu_image;
            this.menu_label = menu_label;
            this.menu_details = menu_details;
        }

        public string menu_image { get; set; }
        public string menu_label { get; set; }
        public string menu_details { get; set; }
    }
}
