/*
 * Same shape as ImageUrlResponse: one image's id, full, thumbnail and mini paths, its action and
 * its sequence number.
 */
namespace Auth.API.Dtos {
    public class ImgUrlResponse
    {
        public string ImgPath { get; set; }
        public string ThumbnailPath { get; set; }
        public string MiniPath { get; set; }
        public int ImageId { get; set; }

        //ADD&UPDATE&DELETE
        public string Action { get; set; }

        public int SeqNo { get; set; }
    }
}
