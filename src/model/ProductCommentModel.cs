/*
 * Product comment with its rating, its reply and a star image chosen from the rating.
 */
using System;

namespace lanvodor.model
{
    public class ProductCommentModel
    {
        public string ID { get; set; }
        public string comment_text { get; set; }
        public string comment_by { get; set; }
        public int rating { get; set; }
        public string reply { get; set; }
        public string productID { get; set; }
        public DateTime comment_date { get; set; }
        /// <summary>
        /// Ratings 1 to 4 map to their own images. Every other value, including 0, negative values
        /// and values above 5, falls through to star5.png.
        /// </summary>
        public string ratingImage
        {
            get
            {
                if (this.rating == 1)
                {
                    return "star1.png";
                }
                else if (this.rating == 2)
                {
                    return "star2.png";
                }
                else if (this.rating == 3)
                {
                    return "star3.png";
                }
                else if (this.rating == 4)
                {
                    return "star4.png";
                }
                else
                {
                    return "star5.png";
                }
            }
        }

    }
}
