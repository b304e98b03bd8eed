namespace Auth.API.Dtos.DeliveryDtos
{
    /// <summary>
    /// The delivery service's answer: the names of the ids it knows and whether the township lies
    /// in the city.
    /// </summary>
    public class CityTownshipResponse
    {
        public int CityId { get; set; }
        public string CityName { get; set; }
        public int TownshipId { get; set; }
        public string TownshipName { get; set; }
        public bool IsMatch { get; set; }
    }
}
