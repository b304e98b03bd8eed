/*
 * Point balance and level details for one user, with the level's benefits nested in ConfigBenefit;
 * inheriting ResponseStatus adds Message and a StatusCode that starts at 200.
 */
using System;

namespace Auth.API.Dtos.MembershipDto {
    public class GetMyOwnPointResponse : ResponseStatus {
        public int UserId { get; set; }

        public int TotalPoint { get; set; }

        public int LevelId { get; set; }
        public string LevelName { get; set; }

        public string LevelUrl { get; set; }

        public int MaxPoint { get; set; }

        public int NeededPointsforNextLevel { get; set; }

        public DateTime ExpiredDate { get; set; }

        public string Unit { get; set; }

        public int UnitQty { get; set; }

        public GetConfigBenefitResponse ConfigBenefit { get; set; }
    }
}
