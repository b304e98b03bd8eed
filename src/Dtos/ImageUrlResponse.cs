/*
 * Describes one image by id: its full, thumbnail and mini paths, a sequence number and the change
 * action to apply.
 */
namespace Auth.API.Dtos {
    public class ImageUrlResponse {
        public string ImgPath { get; set; }
        public string ThumbnailPath { get; set; }
        public string MiniPath { get; set; }
        public int ImageId { get; set; }

        //ADD&UPDATE&DELETE
        public string Action { get; set; }

        public int SeqNo { get; set; }
    }
}
