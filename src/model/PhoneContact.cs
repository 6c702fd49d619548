/*
 * Phone contact whose Name joins the first and last names with a space.
 */
namespace lanvodor.model
{
    public class PhoneContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Null parts concatenate as empty, so two null names give a single space.
        /// </summary>
        public string Name { get { return FirstName + " " + LastName; } }

    }
}
