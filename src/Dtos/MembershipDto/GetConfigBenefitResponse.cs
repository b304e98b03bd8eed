/*
 * Describes a membership level's benefits: the level's name and id plus two nested discount
 * blocks, one for percentage discounts and one for shipping fees. Each block has its own flag
 * saying whether it applies, an amount off, and flags for promotion items and for purchases made
 * with member points.
 */
namespace Auth.API.Dtos.MembershipDto
{
    public class GetConfigBenefitResponse
    {
        public string ConfigLevelName { get; set; }

        public int ConfigLevelId { get; set; }

        public PercentageDiscount PercentageDiscount { get; set; }

        public ShippingFeeDiscount ShippingFeeDiscount { get; set; }
    }

    public class PercentageDiscount
    {
        public bool IsPercentageDiscount { get; set; }

        public int Percentage { get; set; }

        public int AmountOff { get; set; }

        public bool IsAvailableforPromotionItems { get; set; }

        public bool IsAvailableforBuyingItemsWithMemberPoint { get; set; }
    }

    public class ShippingFeeDiscount
    {
        public bool IsShippingFeeDiscount { get; set; }

        public bool IsFreeDelivery { get; set; }

        public int AmountOff { get; set; }

        public bool IsAvailableforPromotionItems { get; set; }

        public bool IsAvailableforBuyingItemsWithMemberPoint { get; set; }
    }
}
