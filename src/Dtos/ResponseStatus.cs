/*
 * Base for responses; StatusCode starts at 200 unless a caller sets another value.
 */
namespace Auth.API.Dtos {
    public class ResponseStatus {
        //"OK"
        public string Message { get; set; }

        public int StatusCode { get; set; } = 200;
    }
}
