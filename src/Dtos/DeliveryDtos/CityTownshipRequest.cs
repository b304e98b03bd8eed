namespace Auth.API.Dtos.DeliveryDtos
{
    /// <summary>
    /// Body of every delivery-service lookup; a lookup of one name leaves the other id 0.
    /// </summary>
    public class CityTownshipRequest
    {
        public int CityId { get; set; }
        public int TownshipId { get; set; }
    }
}
